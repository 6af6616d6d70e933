//------------------------------------------------------------------------------
// Strongly typed access to MessageResource.resx (the form ResXFileCodeGenerator writes, kept short).
//------------------------------------------------------------------------------
namespace VALDADEX.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class MessageResource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("VALDADEX.Resources.MessageResource", typeof(MessageResource).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string msgRuntimeNotFound => ResourceManager.GetString("msgRuntimeNotFound", Culture);

        public static string msgCloseComfirm => ResourceManager.GetString("msgCloseComfirm", Culture);

        public static string dlgLogoutComfirm => ResourceManager.GetString("dlgLogoutComfirm", Culture);

        public static string msgDeleteComfirm => ResourceManager.GetString("msgDeleteComfirm", Culture);
    }
}
