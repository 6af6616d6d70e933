/*
 * Empty message type with no members, so its type alone is its content.
 */
namespace OneGateLoginView.View
{
    public class Webview2DiposeMessage
    {
        public Webview2DiposeMessage() { }
    }
}
