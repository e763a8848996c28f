/*
 * Reports a hero unlock for a token, though check always returns true with an empty hero and
 * ignores its arguments.
 */
using System.Linq;

public static class GachaRewardUnlockHero {
	public static bool check(string tokenName, PlayerProfile profile, out string hero ) {
		hero = string.Empty;
		return true;
	}

	private static string getParentUnit( string tokenName ) {
		// Chooses the matching unit with the lowest order; First throws if no unit matches.
		var units = Lanes.Content.Parser.unitsData.Where(o => o.Value.token_name == tokenName).OrderBy(o => o.Value.order).ToList();
		return units.First().Value.id;
	}
}
