/*
 * Data record for a box sold in tiers: an integer id, image names, a token string, an active flag
 * and a list of tiers, each with integer amounts and a cost.
 */
using System.Collections.Generic;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}({box_name})")]
	public class GuaranteedBox
	{
		public class Tier 
		{
			public int guaranteed;
			public int guaranteed_r;
			public int tokens;
			public int tokens_slots;
			public int tokens_r;
			public int materials;
			public int materials_slots;
			public int materials_r;
			public int cost;
		}

		public int id;

		public List<string> images;
		public string box_name;
		public string token;

		public bool isActive;

		public List<Tier> tiers;
	}
} //Lanes
