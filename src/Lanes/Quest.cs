/*
 * Data record for a quest: display fields, timing floats, a slot, a chain string, an Obtain mode
 * and a list of stages, each with conditions, a reward Bundle and text.
 */
using System.Collections.Generic;
using ServiceMessages;
using Common;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}({name})")]
    public class Quest
    {
        public class Stage
        {
            [System.Diagnostics.DebuggerDisplay("{text}")]
            public List<Condition> conditions;
            public Bundle reward;
            public string text;
            public List<string> textArgs;
        }

        /// <summary>
        /// Default is member 0, so an unset obtain field reads Default.
        /// </summary>
        public enum Obtain
        {
            Default, Once, Never, First
        }

        public string id;
        public string name;
        public string icon;
        public string filter;
        public float timeNext;
        public float timePass;
        public int slot;
        public List<Stage> stages;
        public string chain;
        public Obtain obtain;
    }
} //Lanes
