/*
 * Static helpers that build localized NGUI text for hero stats. One formats a value with an
 * optional green bonus and a per-second or seconds suffix, one formats an upgrade difference, and
 * two map range and speed values to word buckets.
 */
using UnityEngine;
using InGame.Utils;

public static class HeroStatsTexts
{
	public static string statsText(string statKey, string value, float modifier)
	{
		string str = value;
		// A modifier of zero or less adds nothing. For example, value "10", modifier 2 and key
		// "hp_regen" give "10[B5FF49FF]+2[FFFFFFFF]" followed by the localized per-second text.
		if (modifier > 0)
			str += "[B5FF49FF]+" + modifier;
		if (statKey == "hp_regen" || statKey == "magicdps")
		{
			str += "[FFFFFFFF]" + LocUtils.Localize("TID_SLASH_SEC");
		}
		if (statKey=="stun_time" || statKey=="attack_speed" || statKey == "mvt_speed")
		{
			str += "[FFFFFFFF]" + LocUtils.Localize("TID_GEN_TIME_SECONDS_ABR");
		}
		return str;
	}

    public static string upgradeStatsText(int value, int valueMod, bool dps)
	{
		string mod = "";
		// The bonus is the difference between the two values; 40 and 45 give "40[B5FF49FF]+5".
		if (value != valueMod)
			mod = "[B5FF49FF]+" + (valueMod - value);
		string str = value.ToString() + mod;
		if (dps)
			str += "[FFFFFFFF]" + LocUtils.Localize("TID_SLASH_SEC");
		return str;
	}

    public static string rangeStatsText(float stat){
		string rangeTxt;
		// Range buckets: up to 8 is melee, up to 15 is medium, anything above is long.
		if (stat <= 8) {
			rangeTxt = LocUtils.Localize ("TID_RANGE_MELEE");
		} else if (stat <= 15) {
			rangeTxt = LocUtils.Localize ("TID_RANGE_MEDIUM");
		} else {
			rangeTxt = LocUtils.Localize ("TID_RANGE_LONG");
		}
		return rangeTxt;
	}
    
    public static string speedStatsText(float stat)
	{
		string speedTxt;
        // Speed buckets: up to 5 is very slow, below 6 is slow, exactly 6 is average, up to 6.25
        // is fast, and above that is very fast.
        if (stat <= 5){
			speedTxt = LocUtils.Localize ("TID_SPEED_VERYSLOW");
		} else if (stat < 6){
			speedTxt = LocUtils.Localize ("TID_SPEED_SLOW");
		} else if (stat == 6){
			speedTxt = LocUtils.Localize ("TID_SPEED_AVERAGE");
		} else if (stat <= 6.25f){
			speedTxt = LocUtils.Localize ("TID_SPEED_FAST");
		} else {
			speedTxt = LocUtils.Localize ("TID_SPEED_VERYFAST");
		}
		return speedTxt;
	}
}
