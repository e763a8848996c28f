/*
 * Data record for a box: display strings, resource types, an amount kept as a string, an unlock
 * flag and a list of slots.
 */
using System.Collections.Generic;
using Common;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}({box_name})")]
    public class Box
    {
        /// <summary>
        /// One entry of slots; every field is a plain number starting at zero.
        /// </summary>
        public class Slot
        {
            public int gems;
            public int tokens;
			public int materials;
			public float gems_p;
			public float tokens_p;
			public float materials_p;
			public int tokens_r;
			public int gems_r;
			public int materials_r;
			public float commonTok_p;
			public float rareTok_p;
			public float epicTok_p;
        }

        public string id;
        public string image;
        public string box_name;
        public string description;
		public List<string> resource_types;
		public string amount;

        public List<Slot> slots;

        public bool unlock;
    }
} //Lanes
