/*
 * Data record for a purchasable SKU: text ids, gem amounts, a tier, per-store product ids and a
 * decimal USD_equiv value.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class SKU
    {
        public string id;
        public string name_TID;
        public string desc_TID;
        public string icon;
        public int gems;
        public int extra_gems;
        public string items;
        public int tier;
        public decimal USD_equiv;
		public bool sparks;
        public string google_sku_id;
        public string ios_sku_id;
    }
} //Lanes
