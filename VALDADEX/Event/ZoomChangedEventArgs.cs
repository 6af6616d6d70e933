/*
 * Carries a view Uid and its zoom ratio as a double.
 */
using System;

namespace VALDADEX.Event
{
    public class ZoomChangedEventArgs : EventArgs
    {
        public string? Uid { get; set; }
        public double ZoomRatio { get; set; }

        public ZoomChangedEventArgs()
        {
        }
    }
}
