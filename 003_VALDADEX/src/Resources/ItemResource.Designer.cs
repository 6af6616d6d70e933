//------------------------------------------------------------------------------
// Strongly typed access to ItemResource.resx (the form ResXFileCodeGenerator writes, kept short).
//------------------------------------------------------------------------------
namespace VALDADEX.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class ItemResource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("VALDADEX.Resources.ItemResource", typeof(ItemResource).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Open => ResourceManager.GetString("Open", Culture);

        public static string OpenInNewTab => ResourceManager.GetString("OpenInNewTab", Culture);

        public static string OpenInNewWindow => ResourceManager.GetString("OpenInNewWindow", Culture);

        public static string Setting => ResourceManager.GetString("Setting", Culture);

        public static string UpdateAvailable => ResourceManager.GetString("UpdateAvailable", Culture);
    }
}
