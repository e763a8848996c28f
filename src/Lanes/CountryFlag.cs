/*
 * Data record tying an id to a name, a country string and an icon.
 */
namespace Lanes {
    [System.Diagnostics.DebuggerDisplay("{id}({name})")]
    public class CountryFlag {
        public string id;
        public string name;
        public string country;
        public string icon;
    }
} //Lanes
