/*
 * Carries one key press from a browser view: the key, the Ctrl, Shift and Alt states, a Handled
 * flag, a FromOther flag and the view Uid.
 */
using System;
using System.Windows.Input;

namespace VALDADEX.Event
{
    public class BrowserKeyDownEventArgs : EventArgs
    {
        public string? Uid { get; set; }

        public Key DownKey{ get; set; }
        public bool IsCtrlDown { get; set; }
        public bool IsShiftDown { get; set; }
        public bool IsAltDown { get; set; }
        public bool Handled { get; set; }
        public bool FromOther { get; set; }

        public BrowserKeyDownEventArgs()
        {
            FromOther = false;
        }
    
    }
}
