//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx (the form ResXFileCodeGenerator writes, kept short).
//------------------------------------------------------------------------------
namespace VALDADEX.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("VALDADEX.Properties.Resources", typeof(Resources).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string dlgComTitle => ResourceManager.GetString("dlgComTitle", Culture);

        public static string dlgProxyAuthInput => ResourceManager.GetString("dlgProxyAuthInput", Culture);

        public static string lblNewtab => ResourceManager.GetString("lblNewtab", Culture);
    }
}
