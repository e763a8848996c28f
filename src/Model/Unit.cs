using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using ServiceMessages;

namespace Model
{
	/// <summary>
	/// Rules on the profile's units: hero level-ups that run on a timer (one at a time), power-up
	/// and totem minion level-ups paid at once, with costs from the content's unit upgrade table.
	/// </summary>
	public class Unit
	{
		public const string PAY_GEMS_TO_UPGRADE = "UnitPayGemsToUpgrade";

		/// <summary>
		/// The kind of army slot a unit fills: the leader, a hero or the titan.
		/// </summary>
		public enum Tier
		{
			Invoker, Champion, Titan
		}

		public static Tier GetTier(string name, MetaContentParser content)
		{
			Category category = content.unitsData[name].category;
			return category == Category.Invoker ? Tier.Invoker : category.IsTitan() ? Tier.Titan : Tier.Champion;
		}

		/// <summary>
		/// With totem set the unit is looked up among the totem units (towers and minions); null
		/// when the profile does not hold it.
		/// </summary>
		public static ServiceMessages.Unit FindUnit(string name, PlayerProfileData profile, bool totem = false)
		{
			return (totem ? profile.totem_units : profile.units).FirstOrDefault(u => u.name == name);
		}

		/// <summary>
		/// The next steps of a unit: its next level (cost and time), its next power-up level and,
		/// for a leader, its minions' next level, each paid in the unit's tokens plus materials.
		/// Levels past the table cost as its last row. Null when the profile lacks the unit.
		/// </summary>
		public static Upgrade FindUpgrade(string name, PlayerProfileData profile, MetaContentParser content)
		{
			ServiceMessages.Unit unit = FindUnit(name, profile);
			if (unit == null || !content.unitsData.ContainsKey(name))
				return null;

			UnitData data = content.unitsData[name];
			MetaContentParser.UnitUpgradeRow row = Row(content, data.rarity, unit.level + 1);
			MetaContentParser.UnitUpgradeRow powerRow = Row(content, data.rarity, unit.power_level + 1);
			Upgrade upgrade = new Upgrade();
			upgrade.level = unit.level + 1;
			if (row != null)
			{
				upgrade.time = row.time;
				upgrade.cost = Cost(data.token_name, row.tokens, row.materials);
			}
			if (powerRow != null)
			{
				upgrade.powerup_cost = Cost(data.token_name, powerRow.powerup_tokens, powerRow.powerup_materials);
			}
			if (content.totems.ContainsKey(name))
			{
				ServiceMessages.Unit minion = FindUnit(content.totems[name].minion, profile, true);
				MetaContentParser.UnitUpgradeRow autoRow = Row(content, data.rarity, (minion == null ? 0 : minion.level) + 1);
				if (autoRow != null)
					upgrade.auto_cost = Cost(data.token_name, autoRow.auto_tokens, autoRow.auto_materials);
			}
			return upgrade;
		}

		static MetaContentParser.UnitUpgradeRow Row(MetaContentParser content, Rarity rarity, int level)
		{
			return content.unitUpgrades.Where(r => r.rarity == rarity && r.level <= level).OrderBy(r => r.level).LastOrDefault();
		}

		static Bundle Cost(string token, int tokens, List<ServiceMessages.Material> materials)
		{
			Bundle cost = new Bundle();
			cost.tokens.Add(new ServiceMessages.Token { id = token, quantity = tokens });
			materials.ForEach(m => cost.materials.Add(m.Copy()));
			return cost;
		}

		/// <summary>
		/// An unlocked unit below MAX_UNIT_LEVEL whose next level the profile can pay; a running
		/// upgrade does not count here (Upgrade refuses it).
		/// </summary>
		public static bool CanUpgrade(string name, PlayerProfileData profile, MetaContentParser content)
		{
			ServiceMessages.Unit unit = FindUnit(name, profile);
			if (unit == null || unit.level < 1 || unit.level >= content.Globals.GetInt("MAX_UNIT_LEVEL"))
				return false;

			Upgrade upgrade = FindUpgrade(name, profile, content);
			return upgrade != null && Profile.Have(upgrade.cost, profile);
		}

		static bool CanLevelUpPowerup(ServiceMessages.Unit unit, Upgrade upgrade, PlayerProfileData profile)
		{
			// The power-up level stays below the hero level.
			return unit.level > unit.power_level && Profile.Have(upgrade.powerup_cost, profile);
		}

		static bool CanLevelUpMinions(ServiceMessages.Unit unit, ServiceMessages.Unit minion, Upgrade upgrade, PlayerProfileData profile)
		{
			// The minions' level stays below the leader's level.
			return minion != null && unit.level > minion.level && Profile.Have(upgrade.auto_cost, profile);
		}

		public static bool AnyUpgradeAvailable(string name, PlayerProfileData profile, MetaContentParser content)
		{
			if (CanUpgrade(name, profile, content))
				return true;

			ServiceMessages.Unit unit = FindUnit(name, profile);
			Upgrade upgrade = FindUpgrade(name, profile, content);
			if (upgrade == null || unit.level < 1)
				return false;

			ServiceMessages.Unit minion = content.totems.ContainsKey(name) ? FindUnit(content.totems[name].minion, profile, true) : null;
			return CanLevelUpPowerup(unit, upgrade, profile) || CanLevelUpMinions(unit, minion, upgrade, profile);
		}

		/// <summary>
		/// Starts the next level of a unit at now: the cost is paid at once and the level is gained
		/// when the upgrade time has passed (IsUpgradeReady). Nothing happens while another upgrade
		/// runs or when the unit cannot be upgraded.
		/// </summary>
		public static void Upgrade(string name, PlayerProfileData profile, MetaContentParser content, DateTime now)
		{
			if (profile.unit_upgrade != null || !CanUpgrade(name, profile, content))
				return;

			Profile.Pay(FindUpgrade(name, profile, content).cost, profile);
			profile.unit_upgrade = new UnitUpgrade { unit = name, started = now };
		}

		/// <summary>
		/// True when no upgrade is left running: a running upgrade whose time has passed at now is
		/// finished, giving its unit the level.
		/// </summary>
		public static bool IsUpgradeReady(PlayerProfileData profile, MetaContentParser content, DateTime now)
		{
			if (profile.unit_upgrade == null)
				return true;

			if (now < profile.unit_upgrade.started.AddSeconds(FindUpgrade(profile.unit_upgrade.unit, profile, content).time))
				return false;

			FindUnit(profile.unit_upgrade.unit, profile).level++;
			profile.unit_upgrade = null;
			return true;
		}

		/// <summary>
		/// Gems to finish the running upgrade now, from the seconds left (0 when none runs).
		/// </summary>
		public static int CostToFinishUpgrade(PlayerProfileData profile, MetaContentParser content, DateTime now)
		{
			if (profile.unit_upgrade == null)
				return 0;

			DateTime end = profile.unit_upgrade.started.AddSeconds(FindUpgrade(profile.unit_upgrade.unit, profile, content).time);
			return Economy.Cost((int)(end - now).TotalSeconds, content.Globals.GetFloat("TIME_COST_UPGRADE_MULTIPLIER"), content.Globals.GetFloat("TIME_COST_UPGRADE_EXPONENT"));
		}

		/// <summary>
		/// Pays the gems and finishes the running upgrade at once; nothing happens when the
		/// profile lacks the gems.
		/// </summary>
		public static void PayGemsToUpgrade(PlayerProfileData profile, MetaContentParser content, DateTime now)
		{
			int cost = CostToFinishUpgrade(profile, content, now);
			if (profile.unit_upgrade == null || profile.gems < cost)
				return;

			profile.gems -= cost;
			profile.unit_upgrade.started = DateTime.MinValue;
			IsUpgradeReady(profile, content, now);
		}

		public static void LevelUpPowerup(string name, PlayerProfileData profile, MetaContentParser content)
		{
			ServiceMessages.Unit unit = FindUnit(name, profile);
			Upgrade upgrade = FindUpgrade(name, profile, content);
			if (upgrade == null || !CanLevelUpPowerup(unit, upgrade, profile))
				return;

			Profile.Pay(upgrade.powerup_cost, profile);
			unit.power_level++;
		}

		public static void LevelUpMinions(string name, PlayerProfileData profile, MetaContentParser content)
		{
			ServiceMessages.Unit unit = FindUnit(name, profile);
			Upgrade upgrade = FindUpgrade(name, profile, content);
			if (upgrade == null || !content.totems.ContainsKey(name))
				return;

			ServiceMessages.Unit minion = FindUnit(content.totems[name].minion, profile, true);
			if (!CanLevelUpMinions(unit, minion, upgrade, profile))
				return;

			Profile.Pay(upgrade.auto_cost, profile);
			minion.level++;
		}

		public static void UnitIsNotNew(string name, PlayerProfileData profile)
		{
			ServiceMessages.Unit unit = FindUnit(name, profile);
			if (unit != null)
				unit.isNew = false;
		}
	}
}
