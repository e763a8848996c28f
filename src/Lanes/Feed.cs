using System;
using ServiceMessages;

namespace Lanes
{
    /// <summary>
    /// A news feed entry shown between its dates; a once entry is marked read (and pays its
    /// reward) the first time, others keep showing. Entries of a type show one at a time, lowest
    /// order first.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{id}({type})")]
    public class Feed
    {
        public string id;
        public string type;
        public int order;
        public DateTime start_date;
        public DateTime end_date;
        public bool once;
        public Bundle reward;
    }
} //Lanes
