/*
 * Data record for a shop entry that names a box by box_id, with a type, cost, timer, date window
 * and active flag.
 */
using System;

namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class ShopItem
    {
        /// <summary>
        /// free is 0, so an unset type reads free.
        /// </summary>
        public enum Type
        {
            free = 0,
            premium = 1,
            temporal_offer = 2,
            guaranteed = 3
        }
        public string id;
        public string box_id;
        public Type type;
        public int cost;
        public int timer;
        public DateTime start_date;
        public DateTime end_date;
        public bool isActive;
		public bool sparks;
    }
} //Lanes
