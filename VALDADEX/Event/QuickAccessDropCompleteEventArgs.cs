/*
 * Carries a drag-and-drop move in the quick access list as a start index and an end index, plus
 * the view Uid.
 */
using System;

namespace VALDADEX.Event
{
    public class QuickAccessDropCompleteEventArgs : EventArgs
    {
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public string? Uid { get; set; }

        public QuickAccessDropCompleteEventArgs()
        {
            StartIndex = 0;
            EndIndex = 0;
        }

        /// <summary>
        /// Stores both indices exactly as given, with no range check, and leaves Uid null.
        /// </summary>
        public QuickAccessDropCompleteEventArgs(int st, int ed)
        {
            StartIndex = st;
            EndIndex = ed;
        }
    }
}
