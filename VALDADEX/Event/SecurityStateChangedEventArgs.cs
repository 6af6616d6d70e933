/*
 * Carries certificate security info for a URL and a view Uid. Each stays null until the sender
 * sets it.
 */
using System;

namespace VALDADEX.Event
{
    public class SecurityStateChangedEventArgs : EventArgs
    {
        public SecurityStateChangedEventArgs()
        {
        }

        public SecurityInfo? SecurityCertInfo { get; set; }
        public string? Url { get; set; }
        public string? Uid { get; set; }
    }
}
