/*
 * Builds the game's content tables from one JSON document: units, powers, passives, influences,
 * tiers, unit levels, bonuses and globals. MiniJSON turns the text into a dictionary of tables,
 * where each table is a list of rows and each row is a list of cells read by enum column index.
 * The constructor runs the table parsers in dependency order. Powers look up influences, and units
 * and bonuses look up powers and passives. References from powers to units and chained powers are
 * stored as links and resolved only after every table is parsed. ApplyLevelModifiers is called
 * later, per unit, to apply level rows from the UnitsLevels table and to fill the {L} placeholders
 * in power parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;

using Lanes;
using Lanes.MiniJSON;
using Messages;
using UnityEngine;
using InGame.Utils;

namespace Common {
	public class ContentParser {
		/// <summary>
		/// Column positions in an Influences row; the member order must match the table's column
		/// order, because each member is cast to int to index the row.
		/// </summary>
		private enum InfluenceRow {
			Id, Type, Params, Side, Units, SortFormula, Block
		};

		/// <summary>
		/// Level1 is the first of ten consecutive level-multiplier columns, so ParsePower reads
		/// indices 13 through 22.
		/// </summary>
		private enum PowerAttr {
			Id, Influence, Action, ProjectileInfluence, Trigger, Cost, Charge, Recover, Cooldown, Parameters, UnitParameter, ChainedPower, Tags, Level1
		};

		/// <summary>
		/// Members ending in _UNUSED are never read here, but they still hold their column
		/// positions; removing one would shift every later index, for example Name from 1 to 0.
		/// </summary>
		private enum UnitAttribute {
			HeroCode_UNUSED, Name, Range, Hysteresis, DPS, MagicDPS, MagicResistance, Speed, AttackSpeed, Charge, Recover,
			Size, Hp, HpRegen, ManaSkill, ManaReloadRate, Shield, ShieldRegen, ShieldRegenTime, Multiplicity, Damage_UNUSED,
			Area, Continuous, Projectile, Category, Element, HitParams, TierCooldowns, Powerup, Automatic, Passive,
		};

		private enum TierColumn {
			tier,
			time,
			spawn_minion_cooldown,
			mana_reload_multiplier,
			spawn_modifier,
		};

		/// <summary>
		/// Column positions in a Bonuses row, read by ParseBonuses and ParseBonus.
		/// </summary>
		private enum BonusColumns {
			id,
			effect,
			type,
			hp,
			range,
			multiplicity,
			size,
			anticipation
		};

		/// <summary>
		/// References that can't be resolved during parsing: a power's unit name and chained power
		/// name. ParsePower adds links that point at the template powers. ParseUnit and ParseBonus
		/// add copies that point at each unit's own power objects. LinkPowerParameters resolves
		/// them all and then empties the list.
		/// </summary>
		private List<PowerParamLink> powerParamLinks = new List<PowerParamLink>();
		/// <summary>
		/// Template powers keyed by id; units and bonuses store the result of Copy() rather than
		/// the entry itself.
		/// </summary>
		public Dictionary<string, UnitPower> powers = new Dictionary<string, UnitPower>();
		public Dictionary<string, UnitDescription> units = new Dictionary<string, UnitDescription>();
		public Dictionary<string, PassivePower> passives = new Dictionary<string, PassivePower>();
		public List<Tier> tiers = new List<Tier>();
		/// <summary>
		/// UnitsLevels rows; ApplyLevelModifiers finds one by name and level with SingleOrDefault,
		/// so a duplicated name and level pair makes that lookup throw.
		/// </summary>
		List<UnitLevel> levels = new List<UnitLevel>();
		/// <summary>
		/// Global values that float.TryParse accepts; any other value goes to globalStrings under
		/// the same key.
		/// </summary>
		public Dictionary<string, float> globals = new Dictionary<string, float>();
		public Dictionary<string, string> globalStrings = new Dictionary<string, string>();
		public Dictionary<string, Influence> influences = new Dictionary<string, Influence>();

		/// <summary>
		/// Pairs a power with the upgrade level used for it; ApplyLevelModifiers builds one for the
		/// active power and one for the automatic power.
		/// </summary>
		struct PowerLevel {
			public UnitPower power;
			public int level;

			public PowerLevel(UnitPower power, int level) {
				this.power = power;
				this.level = level;
			}
		};

		/// <summary>
		/// If the top-level JSON value is not an object, dict is null, every parser fails and is
		/// logged, and the instance keeps empty tables.
		/// </summary>
		public ContentParser(string json) {
			Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;

			// The order matters: influences before powers, powers and passives before units and
			// bonuses, because each later step looks up entries made by the earlier ones.
			Action<Dictionary<string, object>>[] actions = new Action<Dictionary<string, object>>[] {
				ParseInfluences,
				ParsePowers,
				ParsePassives,
				ParseUnits,
				ParseUnitLevels,
				ParseBonuses,
				ParseTiers,
				ParseGlobals,
			};

			// A failing table parser is logged and the next one still runs; rows it added before
			// the failure stay in place.
			foreach (Action<Dictionary<string, object>> action in actions) {
				try {
					action(dict);
				} catch (Exception) {
					Logger.LogError("Error parsing content " + action.Method.Name);
				}
			}

			// This must come after all parsers, because links name units that ParseUnits and
			// ParseBonuses add only after the powers exist.
			LinkPowerParameters();
		}

		/// <summary>
		/// Looks for Content/content.json starting in the application base directory, appending
		/// "../" up to 16 times; if the file is still not found, File.ReadAllText throws on the
		/// last path tried.
		/// </summary>
		public static ContentParser Create() {
			string localPath = "/Content/content.json.gz";
			// With the literal above, this always strips the suffix, so the plain .json file is
			// the one read.
			if (localPath.EndsWith(".gz")) {
				localPath = localPath.Substring(0, localPath.Length - 3);
			}

			int back = 0;
			string basePath = AppDomain.CurrentDomain.BaseDirectory;

			while (!File.Exists(basePath + localPath) && back < 16) {
				basePath += "../";
				back++;
			}

			string json = File.ReadAllText(basePath + localPath);
			return new ContentParser(json);
		}

		/// <summary>
		/// Rows with an empty name are skipped; a row that throws is logged and left out of units.
		/// </summary>
		void ParseUnits(Dictionary<string, object> dict) {
			List<object> units = (List<object>)dict["Units"];

			foreach (List<object> unit in units) {
				if (string.IsNullOrEmpty(unit[(int)UnitAttribute.Name].ToString())) {
					continue;
				}

				try {
					ParseUnit(unit);
				} catch (Exception exception) {
					Logger.LogError("Unit: " + unit[(int)UnitAttribute.Name].ToString() + ": " + exception.Message + "\n" + exception.StackTrace);
				}
			}
		}

		/// <summary>
		/// A trailing '%' divides by 100 using the invariant culture, for example "25%" gives 0.25;
		/// any other text, including a lone "%", goes to float.Parse with the current culture.
		/// </summary>
		public static float ParseFactor(string value) {
			if (value.Length > 1 && value[value.Length - 1] == '%') {
				return float.Parse(value.Substring(0, value.Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 100.0f;
			} else {
				return float.Parse(value);
			}
		}

		/// <summary>
		/// Numeric columns must hold parsable numbers, because an empty or bad cell throws and
		/// ParseUnits then drops the whole unit.
		/// </summary>
		void ParseUnit(List<object> unit) {
			UnitDescription description = new UnitDescription();

			description.stats = new UnitStats();

			description.stats.name = unit[(int)UnitAttribute.Name].ToString();

			description.stats.range = float.Parse(unit[(int)UnitAttribute.Range].ToString());
			description.stats.hysteresis = float.Parse(unit[(int)UnitAttribute.Hysteresis].ToString());
			description.stats.dps = int.Parse(unit[(int)UnitAttribute.DPS].ToString());
			description.stats.magic_dps = int.Parse(unit[(int)UnitAttribute.MagicDPS].ToString());
			description.stats.magic_resistance = ParseFactor(unit[(int)UnitAttribute.MagicResistance].ToString());
			description.stats.speed = float.Parse(unit[(int)UnitAttribute.Speed].ToString());
			description.stats.attack_speed = float.Parse(unit[(int)UnitAttribute.AttackSpeed].ToString());
			description.stats.charge = float.Parse(unit[(int)UnitAttribute.Charge].ToString());
			description.stats.recover = float.Parse(unit[(int)UnitAttribute.Recover].ToString());
			description.stats.size = float.Parse(unit[(int)UnitAttribute.Size].ToString());
			description.stats.hp = int.Parse(unit[(int)UnitAttribute.Hp].ToString());
			description.stats.hp_regen = int.Parse(unit[(int)UnitAttribute.HpRegen].ToString());
			description.stats.mana_reload_rate = float.Parse(unit[(int)UnitAttribute.ManaReloadRate].ToString());
			description.stats.shield = float.Parse(unit[(int)UnitAttribute.Shield].ToString());
			description.stats.shield_regen = float.Parse(unit[(int)UnitAttribute.ShieldRegen].ToString());
			description.stats.shield_regen_time = float.Parse(unit[(int)UnitAttribute.ShieldRegenTime].ToString());
			description.stats.multiplicity = int.Parse(unit[(int)UnitAttribute.Multiplicity].ToString());
			// The raw HitParams list is kept as statModifiers, and the same list is also parsed
			// into hitParams.
			description.stats.statModifiers = Parameter.Split(unit[(int)UnitAttribute.HitParams].ToString());
			description.stats.hitParams = ParseHitParams(description.stats.statModifiers);

			// An empty TierCooldowns cell leaves the list as it is; otherwise each split entry
			// must parse as a float.
			if (unit[(int)UnitAttribute.TierCooldowns].ToString().Length > 0) {
				Parameter.Split(unit[(int)UnitAttribute.TierCooldowns].ToString()).ForEach(x => {
					description.stats.tier_cooldowns.Add(float.Parse(x));
				});
			}

			// The Powerup cell names a power template; an unknown id throws from the dictionary
			// lookup. The unit keeps the returned Copy() with its type set to Active.
			if (unit[(int)UnitAttribute.Powerup].ToString().Trim().Length > 0) {
				UnitPower templatePower = powers[unit[(int)UnitAttribute.Powerup].ToString()];
				UnitPower powerup = templatePower.Copy();
				powerup.type = PowerType.Active;
				description.active = powerup;
			}
			if (unit[(int)UnitAttribute.Passive].ToString().Trim().Length > 0) {
				PassivePower templatePassive = passives[unit[(int)UnitAttribute.Passive].ToString()];
				description.passive = templatePassive.Copy();
			}

			// An automatic power must have a trigger; without one the exception makes ParseUnits
			// log and skip this unit.
			if (unit[(int)UnitAttribute.Automatic].ToString().Trim().Length > 0) {
				UnitPower templatePower = powers[unit[(int)UnitAttribute.Automatic].ToString()];
				UnitPower powerup = templatePower.Copy();
				powerup.type = PowerType.Automatic;
				if (string.IsNullOrEmpty(powerup.trigger)) {
					throw new Exception("Automatic powerup without trigger");
				}
				description.automatic = powerup;
			}

			// An area attack is created only when the cell is non-empty; a missing radius, first
			// or others value defaults to 0.
			if (unit[(int)UnitAttribute.Area].ToString().Length > 0) {
				description.stats.areaAttack = new AreaAttack();
				List<string> p = Parameter.Split(unit[(int)UnitAttribute.Area].ToString());
				description.stats.areaAttack.radius = Parameter.ParseFloat(p, "radius", 0f);
				description.stats.areaAttack.first = Parameter.ParseFloat(p, "first", 0f);
				description.stats.areaAttack.others = Parameter.ParseFloat(p, "others", 0f);
			}

			// Only the exact text "YES" turns continuous on.
			description.stats.continuous = (unit[(int)UnitAttribute.Continuous].ToString() == "YES");

			if (unit[(int)UnitAttribute.Projectile].ToString().Length > 0) {
				List<string> p = Parameter.Split(unit[(int)UnitAttribute.Projectile].ToString());
				description.stats.projectile_params = ParseProjectileParams(p);
			}

			description.name = unit[(int)UnitAttribute.Name].ToString();

			// Enum.Parse throws for an unknown category name; any parsed category other than
			// Invoker, Tower or Minion becomes GameObjectType.Unit.
			Category category = (Category)Enum.Parse(typeof(Category), unit[(int)UnitAttribute.Category].ToString());
			switch (category) {
			case Category.Invoker: description.type = GameObjectType.Invoker; break;
			case Category.Tower: description.type = GameObjectType.Tower; break;
			case Category.Minion: description.type = GameObjectType.Minion; break;
			default: description.type = GameObjectType.Unit; break;
			}

			description.stats.element = (Element)Enum.Parse(typeof(Element), unit[(int)UnitAttribute.Element].ToString());
			description.unitType = UnitType.None;

			// Link new unit params for powerup link
			List<PowerParamLink> modifiedLinks = new List<PowerParamLink>();
			// The existing links point at template powers, so matching links are duplicated to
			// point at this unit's copies and LinkPowerParameters will fill those copies too. The
			// new links are gathered separately because adding to powerParamLinks while the
			// foreach runs over it would throw.
			foreach (PowerParamLink link in powerParamLinks) {
				if (description.active != null && description.active.id == link.power.id) {
					PowerParamLink newLink = link.Copy();
					newLink.power = description.active;
					modifiedLinks.Add(newLink);
				}
				if (description.automatic != null && description.automatic.id == link.power.id) {
					PowerParamLink newLink = link.Copy();
					newLink.power = description.automatic;
					modifiedLinks.Add(newLink);
				}
			}
			powerParamLinks.AddRange(modifiedLinks);

			// A duplicate unit name throws here and is logged, but the links added just above
			// remain.
			units.Add(description.name, description);
		}

		/// <summary>
		/// Defaults: speed 20, shootGround true, all else off or 0; chain is forced off whenever
		/// ride is on.
		/// </summary>
		public static ProjectileParams ParseProjectileParams(List<string> parameters) {
			ProjectileParams res = new ProjectileParams();

			res.speed = Parameter.ParseFloat(parameters, "proj_speed", 20);
			res.miss = Parameter.ParseFloat(parameters, "miss", 0f);
			res.follow = Parameter.ParseBool(parameters, "follow", false);
			res.ride = Parameter.ParseBool(parameters, "ride", false);
			res.shootGround = Parameter.ParseBool(parameters, "proj_shoot_ground", true);
			res.groundTarget = Parameter.ParseFloat(parameters, "proj_ground", 0f);
			res.chain = (!res.ride) && Parameter.ParseBool(parameters, "chain", false);

			return res;
		}

		/// <summary>
		/// Defaults: 0 hits, 0 cooldown, and launch_now true.
		/// </summary>
		public static PlaceTrapPowerup.Parameters ParsePlaceTrapParams(List<string> parameters) {
			PlaceTrapPowerup.Parameters params_ = new PlaceTrapPowerup.Parameters();
			params_.hits = Parameter.ParseInt(parameters, "hits", 0);
			params_.cooldown= Parameter.ParseFloat(parameters, "hit_cooldown", 0f);
			params_.launch_now = Parameter.ParseBool(parameters, "launch_now", true);
			return params_;
		}
		
		/// <summary>
		/// Defaults leave damage, healing and effects at 0, with fraction and fractionCooldown at
		/// 1.
		/// </summary>
		public static HitParams ParseHitParams(List<string> parameters) {
			HitParams hit = new HitParams();

			hit.damage = Parameter.ParseFloat(parameters, "damage", 0f);
			hit.magic_damage = Parameter.ParseFloat(parameters, "magic_damage", 0f);
			hit.fraction = Parameter.ParseInt(parameters, "fraction", 1);
			hit.fractionCooldown = Parameter.ParseFloat(parameters, "fraction_cooldown", 1f);
			hit.heal = Parameter.ParseFloat(parameters, "heal", 0f);
			hit.shield = Parameter.ParseFloat(parameters, "shield", 0);
			hit.stun_time = Parameter.ParseFloat(parameters, "stun_time", 0f);
			// If shove_distance is present, the shove is measured as a distance and its value is
			// used; otherwise shove_time is used, for example 0.5 from "shove_time" with
			// shove_to_distance false.
			hit.shove_to_distance = Parameter.Has(parameters, "shove_distance");
			if (hit.shove_to_distance) {
				hit.shove_amount = Parameter.ParseFloat(parameters, "shove_distance", 0f);
			} else {
				hit.shove_amount = Parameter.ParseFloat(parameters, "shove_time", 0f);
			}
			hit.shove_speed = Parameter.ParseFloat(parameters, "shove_speed", 0f);
			hit.health_leech = Parameter.ParseFactor(parameters, "health_leech", 0f);
			hit.shield_leech = Parameter.ParseFactor(parameters, "shield_leech", 0f);
			hit.shield_piercing = Parameter.ParseBool(parameters, "shield_piercing", false);
			hit.evade = Parameter.ParseFloat(parameters, "evade", 0f);

			return hit;
		}

		public static TeleportPowerup.Parameters ParseTeleportParameters(List<string> parameters) {
			TeleportPowerup.Parameters p = new TeleportPowerup.Parameters();
			p.destination = ParseDestinationParameters(parameters);
			p.spawn = Parameter.ParseBool(parameters, "spawn", false);
			return p;
		}

		/// <summary>
		/// When no lane is given it defaults to Same, with an X offset of 0.
		/// </summary>
		public static DestinationUtils.Parameters ParseDestinationParameters(List<string> parameters) {
			DestinationUtils.Parameters p = new DestinationUtils.Parameters();
			p.lane = Parameter.ParseEnum<DestinationUtils.Lane>(parameters, "lane", DestinationUtils.Lane.Same);
			p.posXDelta = Parameter.ParseFloat(parameters, "delta", 0f);
			return p;
		}

		class UnitLevel {
			public string name;
			public int level;
			public string modifier;
		}

		/// <summary>
		/// A blank name cell carries the previous row's name forward, so rows like "Archer",1 and
		/// "",2 both belong to Archer. There is no per-row catch: a bad level number ends the
		/// table, and rows read before it are kept.
		/// </summary>
		void ParseUnitLevels(Dictionary<string, object> dict) {
			List<object> unitsLevels = (List<object>)dict["UnitsLevels"];
			string name = string.Empty;

			foreach (List<object> unitLevel in unitsLevels) {
				UnitLevel level = new UnitLevel();
				if(unitLevel[0].ToString().Length > 0) {
					name = unitLevel[0].ToString();
				}

				level.name = name;
				level.level = int.Parse(unitLevel[1].ToString());
				level.modifier = unitLevel[2].ToString();
				levels.Add(level);
			}
		}

		/// <summary>
		/// Each row is parsed in its own try block, so a bad row is logged and left out while the
		/// rest continue.
		/// </summary>
		void ParseInfluences(Dictionary<string, object> dict) {
			List<object> influences = (List<object>)dict["Influences"];

			foreach (List<object> item in influences) {
				try {
					Influence influence = new Influence();
					influence.id = item[(int)InfluenceRow.Id].ToString();
					influence.type = (InfluenceType)Enum.Parse(typeof(InfluenceType), item[(int)InfluenceRow.Type].ToString());
					List<string> p = Parameter.Split(item[(int)InfluenceRow.Params].ToString());
					influence.distance = Parameter.ParseFloat(p, "distance", 0);
					influence.radius= Parameter.ParseFloat(p, "radius", 0);
					influence.count= Parameter.ParseInt(p, "count", 0);
					// Each boolean parameter that is set adds its flag; several can be combined.
					if (Parameter.ParseBool(p, "elasticTarget", false)) {
						influence.flags |= InfluenceFlags.ElasticTarget;
					}
					if (Parameter.ParseBool(p, "sort", false)) {
						influence.flags |= InfluenceFlags.Sort;
					}
					if (Parameter.ParseBool(p, "forceSameLane", false)) {
						influence.flags |= InfluenceFlags.ForceSameLane;
					}
					if (Parameter.ParseBool(p, "all", false)) {
						influence.flags |= InfluenceFlags.All;
					}
					// An empty Side cell means InfluenceSide.All.
					string sideAttr = item[(int)InfluenceRow.Side].ToString();
					influence.side = sideAttr.Count() > 0
						? (InfluenceSide)Enum.Parse(typeof(InfluenceSide), sideAttr)
						: InfluenceSide.All;
					influence.units = (GameObjectType)TextUtils.ParseFlags<GameObjectType>(
						item[(int)InfluenceRow.Units].ToString(), TextUtils.FirstCaps);
					influence.block = (GameObjectType)TextUtils.ParseFlags<GameObjectType>(
						item[(int)InfluenceRow.Block].ToString(), TextUtils.FirstCaps);

					influence.sortFormula = item[(int)InfluenceRow.SortFormula].ToString();

					// A duplicate id throws here; the first entry is kept and the duplicate is
					// logged.
					this.influences.Add(influence.id, influence);
				} catch (Exception exception) {
					Logger.LogError("Influence: " + item[(int)InfluenceRow.Id].ToString() + ": " + exception.Message + "\n" + exception.StackTrace);
				}
			}
		}

		void ParsePowers(Dictionary<string, object> dict) {
			List<object> powerups = (List<object>)dict["Powers"];

			foreach (List<object> power in powerups) {
				try {
					ParsePower(power);
				} catch (Exception exception) {
					Logger.LogError("Power: " + power[(int)PowerAttr.Id].ToString() + ": " + exception.Message + "\n" + exception.StackTrace);
				}
			}
		}

		/// <summary>
		/// The influence id is required, since an unknown id throws and the power is dropped;
		/// Charge, Recover and Cooldown must parse as floats.
		/// </summary>
		void ParsePower(List<object> power) {
			UnitPower p = new UnitPower();

			p.id = power[(int)PowerAttr.Id].ToString();
			p.influence = influences[power[(int)PowerAttr.Influence].ToString()];
			p.action = (ActionType)Enum.Parse(typeof(ActionType), power[(int)PowerAttr.Action].ToString());

			// The projectile influence is optional; a Projectile action without one is logged but
			// the power is still stored.
			if (!string.IsNullOrEmpty(power[(int)PowerAttr.ProjectileInfluence].ToString())) {
				p.projectile_influence = influences[power[(int)PowerAttr.ProjectileInfluence].ToString()];
			}
			if (p.action == ActionType.Projectile && p.projectile_influence == null) {
				Logger.LogError("Missing influence in Projectile powerup: " + p.id);
			}

			p.trigger = power[(int)PowerAttr.Trigger].ToString();
			// An empty cost cell means 0.
			p.cost = power[(int)PowerAttr.Cost].ToString().Length > 0 ? int.Parse(power[(int)PowerAttr.Cost].ToString()) : 0;
			p.charge = float.Parse(power[(int)PowerAttr.Charge].ToString());
			p.recover = float.Parse(power[(int)PowerAttr.Recover].ToString());
			p.cooldown = float.Parse(power[(int)PowerAttr.Cooldown].ToString());

			p.parameters = Parameter.Split(power[(int)PowerAttr.Parameters].ToString());
			p.unitParameter = null;

			string unitParameter = power[(int)PowerAttr.UnitParameter].ToString();
			string chainPower = power[(int)PowerAttr.ChainedPower].ToString();

			// The link is stored instead of resolved because the units, and perhaps the chained
			// power, have not been parsed yet.
			if (!string.IsNullOrEmpty(unitParameter) || !string.IsNullOrEmpty(chainPower)) {
				powerParamLinks.Add(new PowerParamLink(p, unitParameter, chainPower));
			}

			// Ten level multipliers are read, with a blank cell giving 1.0; a row shorter than 23
			// cells throws and the power is dropped.
			for (int level = (int)PowerAttr.Level1; level < (int)PowerAttr.Level1 + 10; level++) {
				p.levels.Add(!string.IsNullOrEmpty(power [level].ToString()) ? float.Parse(power[level].ToString()) : 1.0f);
			}

			// A duplicate id throws here, after the link above was already added.
			powers.Add(power[(int)PowerAttr.Id].ToString(), p);
		}

		/// <summary>
		/// Sets unitParameter and chainPower on each linked power, whether it is a template or a
		/// unit's copy. A name that doesn't resolve is logged for that link only, and the others
		/// continue. The list is emptied afterwards.
		/// </summary>
		void LinkPowerParameters() {
			foreach (PowerParamLink param in powerParamLinks) {
				if (param.power != null) {
					try {
						if (!string.IsNullOrEmpty(param.unitParameter)) {
							param.power.unitParameter = units[param.unitParameter];
						}
						if (!string.IsNullOrEmpty(param.chainedPower)) {
							param.power.chainPower = powers[param.chainedPower];
						}
					} catch (Exception exception) {
						Logger.LogError("Linking power parameters: " + param.power.id + ": " + exception.ToString() + "\n" + exception.StackTrace);
					}
				}
			}
			powerParamLinks.Clear();
		}

		/// <summary>
		/// Copy returns a link with the same three fields; callers then point power at a different
		/// object.
		/// </summary>
		struct PowerParamLink {
			internal UnitPower power;
			internal string unitParameter;
			internal string chainedPower;

			internal PowerParamLink(UnitPower p, string unit, string chain) {
				power = p;
				unitParameter = unit;
				chainedPower = chain;
			}

			internal PowerParamLink Copy () {
				return new PowerParamLink(
					power, unitParameter, chainedPower
				);
			}
		}

		/// <summary>
		/// Cells 0 through 5 are id, trigger, attacker tags, enemy tags, effect and parameters.
		/// There is no per-row catch, so a duplicate id ends the table.
		/// </summary>
		void ParsePassives(Dictionary<string, object> dict) {
			List<object> passiveRows = (List<object>)dict["Passives"];

			foreach (List<object> p in passiveRows) {
				PassivePower passive = new PassivePower();
				passive.id = p[0].ToString ();
				passive.trigger = p[1].ToString ();
				passive.attacker_tags = Parameter.Split (p [2].ToString ());
				passive.enemy_tags = Parameter.Split (p [3].ToString ());
				passive.effect = p [4].ToString ();
				passive.parameters = Parameter.Split(p[5].ToString());
				passives.Add (passive.id, passive);
			}
		}

		/// <summary>
		/// Tiers are kept in row order; time and the minion cooldown must be integers, and the tier
		/// column itself is not read.
		/// </summary>
		void ParseTiers(Dictionary<string, object> dict) {
			List<object> items = (List<object>)dict ["Tiers"];

			foreach (List<object> item in items) {
				Tier tier = new Tier ();
				tier.time = int.Parse(item[(int)TierColumn.time].ToString());
				tier.spawnMinionAutoCooldown = int.Parse(item[(int)TierColumn.spawn_minion_cooldown].ToString());
				tier.manaReloadMultiplier = float.Parse(item[(int)TierColumn.mana_reload_multiplier].ToString());
				tier.spawnModifier = item [(int)TierColumn.spawn_modifier].ToString ();
				tiers.Add (tier);
			}
		}

		/// <summary>
		/// A value such as "1.5" that float.TryParse accepts, using the current culture, goes to
		/// globals; other text goes to globalStrings. A duplicate key is logged per row.
		/// </summary>
		void ParseGlobals(Dictionary<string, object> dict) {
			List<object> globals = (List<object>)dict["Globals"];
			foreach (List<object> item in globals) {
				try {
					string key = item[0].ToString();
					string value = item[1].ToString();
					float floatValue;
					if (float.TryParse (value, out floatValue)) {
						this.globals.Add (key, floatValue);
					} else {
						this.globalStrings.Add (key, value);
					}
				} catch (Exception exception) {
					Logger.LogError("Global: " + item[0].ToString() + ": " + exception.ToString() + "\n" + exception.StackTrace);
				}
			}
		}

		/// <summary>
		/// Changes the description in place. It sets the level, applies that level's stat row, then
		/// fills {L} in the active and automatic power chains. A null serviceUnit means level 0 for
		/// all three.
		/// </summary>
		public void ApplyLevelModifiers(ServiceMessages.Unit serviceUnit, UnitDescription description) {
			description.level = (serviceUnit == null) ? 0 : serviceUnit.level;
			int power_level = (serviceUnit == null) ? 0 : serviceUnit.power_level;
			int auto_level = (serviceUnit == null) ? 0 : serviceUnit.auto_level;

			// stat modifiers
			UnitLevel unitLevel = levels.SingleOrDefault(o => (o.name == description.name && o.level == description.level));
			if (unitLevel != null) {
				List<StatModifier> modifier = StatsComponent.ParseModifiers(Parameter.Split(unitLevel.modifier), true);
				StatsComponent.Modify(modifier, ref description.stats, description.stats);
			}
			// upgrades for powerups
			List<PowerLevel> powerups = new List<PowerLevel>();
			// Either power may be null; the while loop below then does nothing for that entry.
			powerups.Add(new PowerLevel(description.active, power_level));
			powerups.Add(new PowerLevel(description.automatic, auto_level));

			foreach (PowerLevel powerLevel in powerups) {
				UnitPower powerup = powerLevel.power;
				while (powerup != null) {
					try {
						// Level n uses levels[n-1], and level 0 or below uses levels[0]; for
						// example, power_level 3 takes levels[2].
						int level = (powerLevel.level <= 0) ? 0 : powerLevel.level - 1;
						powerup.parameters = Parameter.Replace(powerup.parameters, powerup.levels[level], "{L}");
					} catch (Exception) {
						// NOTE: this is a hack
						// when we have more powers than in upgrades, we simply take the first
						powerup.parameters = Parameter.Replace(powerup.parameters, powerup.levels[0], "{L}");
					}

					if (powerup.unitParameter != null) {
						// A "level" parameter overrides which unit level is applied; it falls back
						// to the level of the power (active or automatic) it belongs to.
						int level = Parameter.ParseInt(powerup.parameters, "level", powerLevel.level);
						// unitParameter is the object that LinkPowerParameters took from units, so
						// changes made to its stats here are seen through that shared entry as
						// well.
						UnitLevel unitUpgrade = levels.SingleOrDefault(o => (o.name == powerup.unitParameter.name && o.level == level));
						if(unitUpgrade != null) {
							List<StatModifier> modifier = StatsComponent.ParseModifiers(Parameter.Split(unitUpgrade.modifier), true);
							StatsComponent.Modify(modifier, ref powerup.unitParameter.stats, powerup.unitParameter.stats);
						}
					}
					// Chained powers receive the same level substitution as the power that leads
					// to them.
					powerup = powerup.chainPower;
				}
			}
		}

		/// <summary>
		/// Rows with an empty id are skipped; a row that throws is logged.
		/// </summary>
		private void ParseBonuses(Dictionary<string, object> dict) {
			List<object> units = (List<object>)dict["Bonuses"];

			foreach (List<object> item in units) {
				string name = item[(int)BonusColumns.id].ToString();
				if (string.IsNullOrEmpty(name)) {
					continue;
				}

				try {
					ParseBonus(item);
				} catch (Exception exception) {
					Logger.LogError("Bonus: " + name + ": " + exception.Message + "\n" + exception.StackTrace);
				}
			}
		}

		/// <summary>
		/// ParseBonus casts the parsed member straight to GameObjectType, so these values are read
		/// as GameObjectType values.
		/// </summary>
		enum BonusTypes {
			Pickup = 16,
			Control = 32,
			Break = 64,
		}

		/// <summary>
		/// The description is added to units before its fields are parsed, so if a later cell
		/// throws, a partly filled entry stays in units.
		/// </summary>
		private void ParseBonus(List<object> item) {
			UnitDescription description = new UnitDescription();
			string name = item[(int)BonusColumns.id].ToString();
			this.units.Add(name, description);
			description.name = name;

			description.stats = new UnitStats();
			description.stats.name = name;
			description.stats.hp = int.Parse(item[(int)BonusColumns.hp].ToString());
			description.stats.range = float.Parse(item[(int)BonusColumns.range].ToString());
			description.stats.multiplicity = int.Parse(item[(int)BonusColumns.multiplicity].ToString());
			description.type = (GameObjectType)Enum.Parse(typeof(BonusTypes), item[(int)BonusColumns.type].ToString());
			description.stats.size = float.Parse(item[(int)BonusColumns.size].ToString());
			// The anticipation column is stored as the charge stat.
			description.stats.charge = float.Parse(item[(int)BonusColumns.anticipation].ToString());

			if (item[(int)BonusColumns.effect].ToString().Trim().Length > 0) {
				UnitPower templatePower = powers[item[(int)BonusColumns.effect].ToString()];
				UnitPower powerup = templatePower.Copy();
				powerup.type = PowerType.Active;
				description.active = powerup;
			}

			// Link new unit params for powerup link
			List<PowerParamLink> modifiedLinks = new List<PowerParamLink>();
			// This works as in ParseUnit, but only for the active power, since bonuses have no
			// automatic power.
			foreach (PowerParamLink link in powerParamLinks) {
				if (description.active != null && description.active.id == link.power.id) {
					PowerParamLink newLink = link.Copy();
					newLink.power = description.active;
					modifiedLinks.Add(newLink);
				}
			}
			powerParamLinks.AddRange(modifiedLinks);
		}
	}
}
