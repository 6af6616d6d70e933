/*
 * Carries a Windows Forms WebBrowserEncryptionLevel and a GetState flag, both set by the
 * constructor. Url stays null unless the sender sets it.
 */
using System;
using System.Windows.Forms;

namespace VALDADEX.Event
{
    public class EncryptionLevelChangedEventArgs : EventArgs
    {
        public WebBrowserEncryptionLevel Level { get; set; }
        public bool GetState { get; set; }
        public Uri? Url { get; set; }

        public EncryptionLevelChangedEventArgs(WebBrowserEncryptionLevel lv, bool state)
        {
            Level = lv;
            GetState = state;
        }
    }
}
