/*
 * Data record for one achievement: a condition string, a reward Bundle, display text with its
 * arguments, per-store ids and an order value.
 */
using System.Collections.Generic;
using ServiceMessages;
using Common;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}({name})")]
    public class Achievement
    {
        public string id;
        public string name;
        public string image;

        public string condition;
        public Bundle reward;
        public string text;
        public List<string> textArgs;

        public string idIOSGameCenter;
        public string idGooglePlay;

        public int order;
    }
} //Lanes
