/*
 * Carries the search engine type, which the constructor sets.
 */
using System;

namespace VALDADEX.Event
{
    public class SearchEngineChangedEventArgs : EventArgs
    {
        public SerachEngineType type { get; set; }

        public SearchEngineChangedEventArgs(SerachEngineType type)
        {
            this.type = type;
        }
    }
}
