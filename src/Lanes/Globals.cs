/*
 * Holds fixed file names, paths and connection constants, and wraps the parser's globals table of
 * strings with typed lookups. Every getter reads parser.globals on each call and parses the text
 * there, so values follow whatever table the parser holds at that moment.
 */
using System;
using System.IO.Compression;

namespace Lanes
{
    public class Globals
    {
        /// <summary>
        /// The URL and Local constants below are these same names behind a leading slash or a
        /// /Content/ folder.
        /// </summary>
        public const string MetaContentFile = "metagamecontent.json.gz";
        public const string ContentFile = "content.json.gz";
        public const string LocalizationFile = "localization.json.gz";

        public const string MetaContentURL = "/metagamecontent.json.gz";
        public const string ContentURL = "/content.json.gz";

        public const string MetaContentLocal = "/Content/metagamecontent.json.gz";
        public const string ContentLocal = "/Content/content.json.gz";

        public const string ContentBucket = "dorrinia.lanes.content.prod";
        public const string MasterServerIP = "";
        public const string PhotonMasterAddress = "";
        public const string ServerIP = "a.gameserver.example";
        public const string ServerVersion = "0.7";
        public const int QAVersion = 58;
        public const int DevVersion = 59;

        private MetaContentParser parser;

        public Globals(MetaContentParser parser)
        {
            this.parser = parser;
        }
        /// <summary>
        /// int.Parse throws on text that is not a whole number, e.g. "3.5"; check ContainsKey first
        /// for optional keys.
        /// </summary>
        public int GetInt(string key)
        {
            return int.Parse(parser.globals[key]);
        }
        /// <summary>
        /// A negative value such as "-1" throws rather than wrapping.
        /// </summary>
        public uint GetUint(string key)
        {
            return UInt32.Parse(parser.globals[key]);
        }
        public float GetFloat(string key)
        {
            // The table is written with a dot as the decimal mark, whatever the device's culture.
            return float.Parse(parser.globals[key], System.Globalization.CultureInfo.InvariantCulture);
        }
        public string GetString(string key)
        {
            return parser.globals[key];
        }
        public string Get(string key)
        {
            return parser.globals[key];
        }
		public bool ContainsKey(string key)
		{
			return parser.globals.ContainsKey(key);
		}
    }
} //Lanes
