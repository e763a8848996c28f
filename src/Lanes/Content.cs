using System.Collections.Generic;
using ServiceMessages;

namespace Lanes
{
	/// <summary>
	/// Holds the one parsed metagame content for the whole client in static members, as CoreContent
	/// does for the battle content. Before the first LoadContent the accessors throw a
	/// NullReferenceException.
	/// </summary>
	public static class Content
	{
		public static MetaContentParser Parser { get; private set; }
		public static bool Downloaded { get; private set; }

		public static Globals Globals { get { return Parser.Globals; } }
		public static Dictionary<string, UnitData> UnitsData { get { return Parser.unitsData; } }
		public static Dictionary<string, Token> Tokens { get { return Parser.tokens; } }
		public static Dictionary<string, ServiceMessages.Material> Materials { get { return Parser.materials; } }
		public static Dictionary<string, Bundle> Bundles { get { return Parser.bundles; } }
		public static Dictionary<string, Box> Boxes { get { return Parser.boxes; } }
		public static Dictionary<string, GuaranteedBox> GuaranteedBoxes { get { return Parser.guaranteedboxes; } }
		public static Dictionary<string, Quest> Quests { get { return Parser.quests; } }
		public static Dictionary<string, Achievement> Achievements { get { return Parser.achievements; } }
		public static Dictionary<string, RankStar> RankStars { get { return Parser.rankStars; } }
		public static Dictionary<string, XPEntry> xp { get { return Parser.xp; } }
		public static Dictionary<string, SKU> SKUs { get { return Parser.skus; } }
		public static Dictionary<string, ShopItem> Shop { get { return Parser.shopItems; } }
		public static Dictionary<string, CountryFlag> CountryFlags { get { return Parser.countryFlags; } }
		public static Dictionary<string, BannedIDs> BannedIDs { get { return Parser.bannedIDs; } }

		public static void LoadContent(string text)
		{
			// Parser is assigned before the flag, so Downloaded never reads true while Parser is
			// unset.
			Parser = new MetaContentParser(text);
			Downloaded = true;
		}
	}
}
