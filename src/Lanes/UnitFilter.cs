/*
 * Data record of filter criteria: by_ strings, team, category, token and element values, and level
 * strings.
 */
namespace Lanes
{
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class UnitFilter
    {
        public string id;

        public string by_team;
        public string by_category;
        public string by_token;
        public string by_element;

        /// <summary>
        /// Starts as an empty array, so it is not null unless assigned null.
        /// </summary>
        public string[] by_tags = new string[0];

        public string team;
        public string category;
        public string token;
        public string element;

        public string name;
        public string level;
        public string auto_level;
        public string power_level;

    }
} //Lanes
