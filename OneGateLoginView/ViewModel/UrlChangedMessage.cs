using CommunityToolkit.Mvvm.Messaging.Messages;

namespace OneGateLoginView.ViewModel
{
    /// <summary>
    /// Broadcast when the web view's Source changes. May carry null.
    /// </summary>
    internal class UrlChangedMessage : ValueChangedMessage<string>
    {
        /// <summary>
        ///Creates a new <see cref="UrlChangedMessage"/> instance.
        /// </summary>
        public UrlChangedMessage(string value)
            : base(value)
        {
        }
    }
}
