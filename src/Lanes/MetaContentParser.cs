/*
 * Turns the metagame content JSON into lookup tables for the client. The constructor deserializes
 * the document into a dictionary of sections and runs one parse method per group of tables in a
 * fixed order. Each method reads its rows through the cell helpers S, I, F, B, E, D, L and Pairs,
 * which use a column enum's ordinal as the cell index. Later tables resolve ids against tables
 * filled earlier (materials, bundles, conditions), so the order of the actions array is a
 * precondition of those lookups. A section that throws stops at that row, keeps the rows it
 * already added and is logged, and the next action still runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Common;
using InGame.Utils;
using Lanes.MiniJSON;
using ServiceMessages;

namespace Lanes
{
	/// <summary>
	/// The metagame content (profile side: units, tokens, boxes, quests, ranks, shop, scenes...).
	/// Same layout as Common.ContentParser: one section per table, each a list of rows whose
	/// columns are named by the enums below. Lists inside a cell are comma separated, and
	/// "id:quantity" pairs name tokens or materials. Rewards are ids of Bundles rows.
	/// </summary>
	public class MetaContentParser
	{
		/// <summary>
		/// Spawn settings of a leader's totem: its tower and minion units and per-tier minion pool.
		/// </summary>
		public class TotemData
		{
			/// <summary>
			/// Filled from the Totems row's startingAutoCooldown (float) and startingPoolAmount
			/// (int) cells; an empty cell gives 0.
			/// </summary>
			public class MinionSpawnInit
			{
				public float startingAutoCooldown;
				public int startingPoolAmount;
			}

			public string tower;
			public string minion;
			public MinionSpawnInit minionSpawnInit = new MinionSpawnInit();
			/// <summary>
			/// poolSize, poolStep and poolCooldown are replaced by lists read from comma-separated
			/// cells in cell order, so "5,10,15" gives [5, 10, 15] and an empty cell gives an empty
			/// list.
			/// </summary>
			public List<int> poolSize = new List<int>();
			public List<int> poolStep = new List<int>();
			public List<float> poolCooldown = new List<float>();
		}

		/// <summary>
		/// A battle scene: its id, the Unity scene it loads, its group ("Battle" for matchmaking)
		/// and the level layout the battle rules read.
		/// </summary>
		public class Scene : Messages.LevelData
		{
			public string id;
			public string scene;
			public string group;
		}

		/// <summary>
		/// Costs of one level of a unit of a rarity: the hero level (time in seconds), the power-up
		/// level and the totem minions' level, each as tokens of the unit plus materials.
		/// </summary>
		public class UnitUpgradeRow
		{
			public Rarity rarity;
			public int level;
			public int tokens;
			public List<ServiceMessages.Material> materials;
			public int time;
			public int powerup_tokens;
			public List<ServiceMessages.Material> powerup_materials;
			public int auto_tokens;
			public List<ServiceMessages.Material> auto_materials;
		}

		/// <summary>
		/// Each enum lists its table's columns in cell order: a member's ordinal is the index S
		/// reads, so inserting or reordering members shifts every later column of that table.
		/// </summary>
		enum UnitCol { id, name, category, element, tags, prefab, rarity, token_name, order, powerup_title, powerup_desc, auto_title, auto_desc, hero_desc, deployText, regular_hit_fx, auto_hit_fx, powerup_hit_fx }
		enum BundleCol { id, gems, xp, tokens, materials, gachas, heroUnlock, avatar }
		enum MaterialCol { id, tid_name, icon, element }
		enum BoxCol { id, box_name, image, description, unlock }
		/// <summary>
		/// Slot and tier rows name their owning box in the first column, which must match an id
		/// already read from Boxes or GuaranteedBoxes.
		/// </summary>
		enum SlotCol { box, gems, gems_r, gems_p, tokens, tokens_r, tokens_p, materials, materials_r, materials_p, commonTok_p, rareTok_p, epicTok_p }
		enum GuaranteedCol { id, box_name, token, isActive, images }
		enum TierCol { box, guaranteed, guaranteed_r, tokens, tokens_r, tokens_slots, materials, materials_r, materials_slots, cost }
		enum ConditionCol { id, trigger, target, with, without, eval_last, repeat, modes, contextExpression }
		enum FilterCol { id, by_team, by_category, by_token, by_element, by_tags, team, category, token, element, name, level, auto_level, power_level }
		enum QuestCol { id, name, icon, filter, timeNext, timePass, slot, chain, obtain }
		enum StageCol { quest, conditions, reward, text, textArgs }
		enum AchievementCol { id, name, image, condition, reward, text, textArgs, order, idIOSGameCenter, idGooglePlay }
		enum RankStarCol { rank, stars, title, instant_reward, season_reward }
		enum SkuCol { id, name_TID, desc_TID, icon, gems, extra_gems, items, tier, USD_equiv, google_sku_id, ios_sku_id }
		enum ShopCol { id, box_id, type, cost, timer, start_date, end_date, isActive }
		enum TotemCol { id, tower, minion, startingAutoCooldown, startingPoolAmount, poolSize, poolStep, poolCooldown }
		enum SceneCol { id, scene, group, laneLength, invokerOffset, commonZone, towers, spawn, bonusPool, bonusParameters, bonusSpawnTimes }
		enum FlagCol { id, name, country, icon }
		enum FeedCol { id, type, order, start_date, end_date, once, reward }
		enum UnlockCol { throws, tokens }
		enum XPCol { level, xp, reward }
		enum SeasonCol { rank, reward }
		enum UpgradeCol { rarity, level, tokens, materials, time, powerup_tokens, powerup_materials, auto_tokens, auto_materials }

		/// <summary>
		/// Globals rows as raw key and value text, read by cell position rather than through an
		/// enum.
		/// </summary>
		public Dictionary<string, string> globals = new Dictionary<string, string>();
		public Dictionary<string, UnitData> unitsData = new Dictionary<string, UnitData>();
		public Dictionary<string, Token> tokens = new Dictionary<string, Token>();
		public Dictionary<string, ServiceMessages.Material> materials = new Dictionary<string, ServiceMessages.Material>();
		public Dictionary<string, Bundle> bundles = new Dictionary<string, Bundle>();
		public Dictionary<string, Box> boxes = new Dictionary<string, Box>();
		public Dictionary<string, GuaranteedBox> guaranteedboxes = new Dictionary<string, GuaranteedBox>();
		/// <summary>
		/// UnlockOrder rows in file order; being a list, it keeps repeated rows.
		/// </summary>
		public List<UnlockOrderRow> unlockOrder = new List<UnlockOrderRow>();
		public Dictionary<string, Condition> conditions = new Dictionary<string, Condition>();
		public Dictionary<string, UnitFilter> unitFilters = new Dictionary<string, UnitFilter>();
		public Dictionary<string, Quest> quests = new Dictionary<string, Quest>();
		public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		public Dictionary<string, RankStar> rankStars = new Dictionary<string, RankStar>();
		public Dictionary<string, XPEntry> xp = new Dictionary<string, XPEntry>();
		public Dictionary<string, SeasonReward> seasonRewards = new Dictionary<string, SeasonReward>();
		public Dictionary<string, SKU> skus = new Dictionary<string, SKU>();
		public Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();
		/// <summary>
		/// Keyed by the Totems id cell, since TotemData itself holds no id.
		/// </summary>
		public Dictionary<string, TotemData> totems = new Dictionary<string, TotemData>();
		public Dictionary<string, Scene> scenes = new Dictionary<string, Scene>();
		public Dictionary<string, CountryFlag> countryFlags = new Dictionary<string, CountryFlag>();
		public Dictionary<string, Feed> feeds = new Dictionary<string, Feed>();
		public Dictionary<string, BannedIDs> bannedIDs = new Dictionary<string, BannedIDs>();
		/// <summary>
		/// One entry per UnitUpgrades row in file order and not keyed, so the same rarity and level
		/// may appear more than once.
		/// </summary>
		public List<UnitUpgradeRow> unitUpgrades = new List<UnitUpgradeRow>();

		public Globals Globals { get; private set; }

		/// <summary>
		/// Sections parse in order: bundles before the tables that name them as rewards. A section
		/// that throws is logged and skipped.
		/// </summary>
		public MetaContentParser(string json)
		{
			// Made first and given this parser, before any table is filled.
			Globals = new Globals(this);
			// If the text is not a JSON object, dict is null, every section fails inside Rows and
			// is logged, and every table stays empty.
			Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;

			// The order is required: Materials before Bundles and UnitUpgrades (MaterialList),
			// Bundles before every Reward cell, and Conditions before Quests. Moving a parser
			// earlier makes its lookups throw KeyNotFoundException and drops the rest of that
			// section.
			Action<Dictionary<string, object>>[] actions = new Action<Dictionary<string, object>>[] {
				ParseGlobals,
				ParseMaterials,
				ParseBundles,
				ParseUnits,
				ParseBoxes,
				ParseGuaranteedBoxes,
				ParseUnlockOrder,
				ParseConditions,
				ParseUnitFilters,
				ParseQuests,
				ParseAchievements,
				ParseRanks,
				ParseShop,
				ParseTotems,
				ParseScenes,
				ParseMisc,
				ParseUnitUpgrades,
			};

			foreach (Action<Dictionary<string, object>> action in actions) {
				try {
					// An action that reads several tables stops at the first failure, so an error
					// in CountryFlags also leaves Feeds and BannedIDs unread; rows already added
					// stay.
					action(dict);
				} catch (Exception e) {
					// The message names the method, as in "Error parsing metacontent ParseShop:
					// ..."; the exception is not rethrown, so parsing goes on with the next
					// action.
					Logger.LogError("Error parsing metacontent " + action.Method.Name + ": " + e.Message);
				}
			}
		}

		/// <summary>
		/// Reads Content/metagamecontent.json (the uncompressed file beside the .gz name), walking
		/// up from the binary at most 16 directories.
		/// </summary>
		public static MetaContentParser Create()
		{
			string localPath = Globals.MetaContentLocal;
			// A name ending in ".gz" loses those three characters, so "x.json.gz" is looked up as
			// "x.json".
			if (localPath.EndsWith(".gz")) {
				localPath = localPath.Substring(0, localPath.Length - 3);
			}

			int back = 0;
			string basePath = AppDomain.CurrentDomain.BaseDirectory;
			// Tries the base directory and then up to 16 parents, joining by plain string
			// concatenation; if no candidate exists the loop ends after the 16th step and
			// ReadAllText throws.
			while (!File.Exists(basePath + localPath) && back < 16) {
				basePath += "../";
				back++;
			}

			return new MetaContentParser(File.ReadAllText(basePath + localPath));
		}

		#region cells
		static IEnumerable<List<object>> Rows(Dictionary<string, object> dict, string section)
		{
			// A missing section throws KeyNotFoundException, and a row that is not a list throws
			// InvalidCastException; the cast runs lazily, while the caller's loop enumerates.
			return ((List<object>)dict[section]).Cast<List<object>>();
		}

		static string S(List<object> row, Enum col)
		{
			// A short row or a null cell reads as an empty string, and invariant culture writes
			// numbers such as 1.5 with a point, which the parsers below expect.
			int i = Convert.ToInt32(col);
			return i < row.Count && row[i] != null ? Convert.ToString(row[i], CultureInfo.InvariantCulture) : string.Empty;
		}

		static int I(List<object> row, Enum col)
		{
			string s = S(row, col);
			// An empty cell means 0; text that is not an integer, such as "2.5", throws
			// FormatException.
			return s.Length == 0 ? 0 : int.Parse(s, CultureInfo.InvariantCulture);
		}

		static float F(List<object> row, Enum col)
		{
			string s = S(row, col);
			// An empty cell means 0; the text is parsed with '.' as the decimal point whatever the
			// device locale.
			return s.Length == 0 ? 0f : float.Parse(s, CultureInfo.InvariantCulture);
		}

		static bool B(List<object> row, Enum col)
		{
			string s = S(row, col).ToLowerInvariant();
			// Only "true", "yes" and "1", in any case, are true; anything else, including an empty
			// cell or " yes" with a leading space, is false.
			return s == "true" || s == "yes" || s == "1";
		}

		static T E<T>(List<object> row, Enum col) where T : struct
		{
			string s = S(row, col);
			// An empty cell gives the enum's zero value. Enum.Parse here is case-sensitive, an
			// unknown name throws ArgumentException, and a numeric text such as "2" is taken as
			// that value.
			return s.Length == 0 ? default(T) : (T)Enum.Parse(typeof(T), s);
		}

		static DateTime D(List<object> row, Enum col)
		{
			string s = S(row, col);
			// An empty cell gives DateTime.MinValue; any other text goes to StringDate.DateTime.
			return s.Length == 0 ? DateTime.MinValue : StringDate.DateTime(s);
		}

		static List<string> L(List<object> row, Enum col)
		{
			// "a, b,,c" gives ["a", "b", "c"]. Empty pieces are dropped before trimming, so a
			// piece of only spaces, as in "a, ,b", becomes an empty string and stays in the list.
			return S(row, col).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
		}

		/// <summary>
		/// "id:quantity,id:quantity" pairs.
		/// </summary>
		static IEnumerable<KeyValuePair<string, int>> Pairs(List<object> row, Enum col)
		{
			// "m1:5,m2:2" gives (m1, 5) and (m2, 2). A piece without ':' throws
			// IndexOutOfRangeException, and anything after a second ':' is ignored. The sequence
			// is lazy, so errors surface only when the caller enumerates it.
			return L(row, col).Select(p => p.Split(':')).Select(p => new KeyValuePair<string, int>(p[0], int.Parse(p[1], CultureInfo.InvariantCulture)));
		}

		List<ServiceMessages.Material> MaterialList(List<object> row, Enum col)
		{
			// Every id must already be in materials, else KeyNotFoundException; each entry is the
			// Copy of that Materials row with its quantity set from the pair.
			return Pairs(row, col).Select(p => { var m = materials[p.Key].Copy(); m.quantity = p.Value; return m; }).ToList();
		}

		/// <summary>
		/// An empty reward cell gives null.
		/// </summary>
		Bundle Reward(List<object> row, Enum col)
		{
			string id = S(row, col);
			// A non-empty id missing from bundles throws KeyNotFoundException, which ends the
			// calling section at that row.
			return id.Length == 0 ? null : bundles[id];
		}
		#endregion

		void ParseGlobals(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Globals")) {
				// A repeated key throws in Add and drops the remaining globals.
				globals.Add(row[0].ToString(), Convert.ToString(row[1], CultureInfo.InvariantCulture));
			}
		}

		void ParseMaterials(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Materials")) {
				var m = new ServiceMessages.Material { id = S(row, MaterialCol.id), tid_name = S(row, MaterialCol.tid_name), icon = S(row, MaterialCol.icon), element = S(row, MaterialCol.element) };
				// Dictionary.Add is used for every keyed table, so a repeated id throws
				// ArgumentException and ends that section at the repeated row.
				materials.Add(m.id, m);
			}
			foreach (var row in Rows(dict, "Tokens")) {
				// Tokens rows are read by position, id then name, and need at least two cells.
				tokens.Add(row[0].ToString(), new Token { id = row[0].ToString(), name = row[1].ToString() });
			}
		}

		void ParseBundles(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Bundles")) {
				Bundle b = new Bundle {
					id = S(row, BundleCol.id),
					gems = I(row, BundleCol.gems),
					xp = I(row, BundleCol.xp),
					heroUnlock = S(row, BundleCol.heroUnlock),
					avatar = S(row, BundleCol.avatar),
				};
				// Bundle tokens are not checked against the Tokens table; only materials are
				// resolved by id.
				b.tokens = Pairs(row, BundleCol.tokens).Select(p => new ServiceMessages.Token { id = p.Key, quantity = p.Value }).ToList();
				b.materials = MaterialList(row, BundleCol.materials);
				// Each gachas entry becomes a Gacha holding only its type text.
				b.gachas = L(row, BundleCol.gachas).Select(g => new ServiceMessages.Gacha { type = g }).ToList();
				bundles.Add(b.id, b);
			}
		}

		void ParseUnits(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Units")) {
				// An unknown category, element or rarity name throws and ends the Units section,
				// leaving the later units out.
				UnitData u = new UnitData {
					id = S(row, UnitCol.id),
					name = S(row, UnitCol.name),
					category = E<Category>(row, UnitCol.category),
					element = E<Element>(row, UnitCol.element),
					tags = L(row, UnitCol.tags).ToArray(),
					prefab = S(row, UnitCol.prefab),
					rarity = E<Rarity>(row, UnitCol.rarity),
					token_name = S(row, UnitCol.token_name),
					order = I(row, UnitCol.order),
					powerup_title = S(row, UnitCol.powerup_title),
					powerup_desc = S(row, UnitCol.powerup_desc),
					auto_title = S(row, UnitCol.auto_title),
					auto_desc = S(row, UnitCol.auto_desc),
					hero_desc = S(row, UnitCol.hero_desc),
					deployText = S(row, UnitCol.deployText),
					regular_hit_fx = S(row, UnitCol.regular_hit_fx),
					auto_hit_fx = S(row, UnitCol.auto_hit_fx),
					powerup_hit_fx = S(row, UnitCol.powerup_hit_fx),
				};
				unitsData.Add(u.id, u);
			}
		}

		/// <summary>
		/// BoxSlots rows name their box in the first column; slots keep file order.
		/// </summary>
		void ParseBoxes(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Boxes")) {
				Box b = new Box { id = S(row, BoxCol.id), box_name = S(row, BoxCol.box_name), image = S(row, BoxCol.image), description = S(row, BoxCol.description), unlock = B(row, BoxCol.unlock), slots = new List<Box.Slot>() };
				boxes.Add(b.id, b);
			}
			foreach (var row in Rows(dict, "BoxSlots")) {
				// A slot row naming an unknown box throws KeyNotFoundException: the boxes already
				// read stay, and the rest of the slots are lost.
				boxes[S(row, SlotCol.box)].slots.Add(new Box.Slot {
					gems = I(row, SlotCol.gems), gems_r = I(row, SlotCol.gems_r), gems_p = F(row, SlotCol.gems_p),
					tokens = I(row, SlotCol.tokens), tokens_r = I(row, SlotCol.tokens_r), tokens_p = F(row, SlotCol.tokens_p),
					materials = I(row, SlotCol.materials), materials_r = I(row, SlotCol.materials_r), materials_p = F(row, SlotCol.materials_p),
					commonTok_p = F(row, SlotCol.commonTok_p), rareTok_p = F(row, SlotCol.rareTok_p), epicTok_p = F(row, SlotCol.epicTok_p),
				});
			}
		}

		void ParseGuaranteedBoxes(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "GuaranteedBoxes")) {
				GuaranteedBox b = new GuaranteedBox { id = I(row, GuaranteedCol.id), box_name = S(row, GuaranteedCol.box_name), token = S(row, GuaranteedCol.token), isActive = B(row, GuaranteedCol.isActive), images = L(row, GuaranteedCol.images), tiers = new List<GuaranteedBox.Tier>() };
				// The key is the integer id as text, so an id cell of "07" is keyed "7"; tier rows
				// look up their box cell as raw text, so they must write "7".
				guaranteedboxes.Add(b.id.ToString(), b);
			}
			foreach (var row in Rows(dict, "GuaranteedBoxTiers")) {
				guaranteedboxes[S(row, TierCol.box)].tiers.Add(new GuaranteedBox.Tier {
					guaranteed = I(row, TierCol.guaranteed), guaranteed_r = I(row, TierCol.guaranteed_r),
					tokens = I(row, TierCol.tokens), tokens_r = I(row, TierCol.tokens_r), tokens_slots = I(row, TierCol.tokens_slots),
					materials = I(row, TierCol.materials), materials_r = I(row, TierCol.materials_r), materials_slots = I(row, TierCol.materials_slots),
					cost = I(row, TierCol.cost),
				});
			}
		}

		void ParseUnlockOrder(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "UnlockOrder")) {
				unlockOrder.Add(new UnlockOrderRow { throws = I(row, UnlockCol.throws), tokens = L(row, UnlockCol.tokens) });
			}
		}

		/// <summary>
		/// An empty modes cell keeps Condition's default modes.
		/// </summary>
		void ParseConditions(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Conditions")) {
				Condition c = new Condition {
					id = S(row, ConditionCol.id), trigger = S(row, ConditionCol.trigger), target = S(row, ConditionCol.target),
					with = S(row, ConditionCol.with), without = S(row, ConditionCol.without),
					eval_last = I(row, ConditionCol.eval_last), repeat = I(row, ConditionCol.repeat),
					contextExpression = S(row, ConditionCol.contextExpression),
				};
				if (S(row, ConditionCol.modes).Length > 0) {
					c.modes = (EGameModeUtils.Flags)TextUtils.ParseFlags<EGameModeUtils.Flags>(S(row, ConditionCol.modes));
				}
				conditions.Add(c.id, c);
			}
		}

		void ParseUnitFilters(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "UnitFilters")) {
				// by_tags is split on commas into an array; every other filter cell stays as raw
				// text.
				UnitFilter f = new UnitFilter {
					id = S(row, FilterCol.id), by_team = S(row, FilterCol.by_team), by_category = S(row, FilterCol.by_category),
					by_token = S(row, FilterCol.by_token), by_element = S(row, FilterCol.by_element), by_tags = L(row, FilterCol.by_tags).ToArray(),
					team = S(row, FilterCol.team), category = S(row, FilterCol.category), token = S(row, FilterCol.token),
					element = S(row, FilterCol.element), name = S(row, FilterCol.name), level = S(row, FilterCol.level),
					auto_level = S(row, FilterCol.auto_level), power_level = S(row, FilterCol.power_level),
				};
				unitFilters.Add(f.id, f);
			}
		}

		/// <summary>
		/// QuestStages rows name their quest in the first column; stages keep file order.
		/// </summary>
		void ParseQuests(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Quests")) {
				Quest q = new Quest {
					id = S(row, QuestCol.id), name = S(row, QuestCol.name), icon = S(row, QuestCol.icon), filter = S(row, QuestCol.filter),
					timeNext = F(row, QuestCol.timeNext), timePass = F(row, QuestCol.timePass), slot = I(row, QuestCol.slot),
					chain = S(row, QuestCol.chain), obtain = E<Quest.Obtain>(row, QuestCol.obtain), stages = new List<Quest.Stage>(),
				};
				quests.Add(q.id, q);
			}
			foreach (var row in Rows(dict, "QuestStages")) {
				// Each condition id in the cell must already be in conditions, or the QuestStages
				// section stops at this row.
				quests[S(row, StageCol.quest)].stages.Add(new Quest.Stage {
					conditions = L(row, StageCol.conditions).Select(c => conditions[c]).ToList(),
					reward = Reward(row, StageCol.reward),
					text = S(row, StageCol.text),
					textArgs = L(row, StageCol.textArgs),
				});
			}
		}

		void ParseAchievements(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Achievements")) {
				Achievement a = new Achievement {
					id = S(row, AchievementCol.id), name = S(row, AchievementCol.name), image = S(row, AchievementCol.image),
					condition = S(row, AchievementCol.condition), reward = Reward(row, AchievementCol.reward),
					text = S(row, AchievementCol.text), textArgs = L(row, AchievementCol.textArgs), order = I(row, AchievementCol.order),
					idIOSGameCenter = S(row, AchievementCol.idIOSGameCenter), idGooglePlay = S(row, AchievementCol.idGooglePlay),
				};
				achievements.Add(a.id, a);
			}
		}

		/// <summary>
		/// Rank stars, xp levels and season rewards are keyed by their number as text.
		/// </summary>
		void ParseRanks(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "RankStars")) {
				RankStar r = new RankStar { rank = I(row, RankStarCol.rank), stars = I(row, RankStarCol.stars), title = S(row, RankStarCol.title), instant_reward = Reward(row, RankStarCol.instant_reward), season_reward = Reward(row, RankStarCol.season_reward) };
				// rankStars is keyed by the parsed rank, while XP and SeasonRewards use the raw
				// cell text: a cell of "03" is keyed "3" here but "03" in the two tables below.
				rankStars.Add(r.rank.ToString(), r);
			}
			foreach (var row in Rows(dict, "XP")) {
				xp.Add(S(row, XPCol.level), new XPEntry { xp = I(row, XPCol.xp), reward = Reward(row, XPCol.reward) });
			}
			foreach (var row in Rows(dict, "SeasonRewards")) {
				seasonRewards.Add(S(row, SeasonCol.rank), new SeasonReward { rank = I(row, SeasonCol.rank), reward = Reward(row, SeasonCol.reward) });
			}
		}

		void ParseShop(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "SKUs")) {
				SKU s = new SKU {
					id = S(row, SkuCol.id), name_TID = S(row, SkuCol.name_TID), desc_TID = S(row, SkuCol.desc_TID), icon = S(row, SkuCol.icon),
					gems = I(row, SkuCol.gems), extra_gems = I(row, SkuCol.extra_gems), items = S(row, SkuCol.items), tier = I(row, SkuCol.tier),
					USD_equiv = decimal.Parse(S(row, SkuCol.USD_equiv), CultureInfo.InvariantCulture),
					google_sku_id = S(row, SkuCol.google_sku_id), ios_sku_id = S(row, SkuCol.ios_sku_id),
				};
				skus.Add(s.id, s);
			}
			foreach (var row in Rows(dict, "ShopItems")) {
				ShopItem s = new ShopItem {
					id = S(row, ShopCol.id), box_id = S(row, ShopCol.box_id), type = E<ShopItem.Type>(row, ShopCol.type), cost = I(row, ShopCol.cost),
					timer = I(row, ShopCol.timer), start_date = D(row, ShopCol.start_date), end_date = D(row, ShopCol.end_date), isActive = B(row, ShopCol.isActive),
				};
				shopItems.Add(s.id, s);
			}
		}

		void ParseTotems(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Totems")) {
				TotemData t = new TotemData { tower = S(row, TotemCol.tower), minion = S(row, TotemCol.minion) };
				t.minionSpawnInit.startingAutoCooldown = F(row, TotemCol.startingAutoCooldown);
				t.minionSpawnInit.startingPoolAmount = I(row, TotemCol.startingPoolAmount);
				// poolSize and poolStep use int.Parse under the current culture; poolCooldown uses
				// invariant culture, so "1.5,2" gives [1.5, 2].
				t.poolSize = L(row, TotemCol.poolSize).Select(int.Parse).ToList();
				t.poolStep = L(row, TotemCol.poolStep).Select(int.Parse).ToList();
				t.poolCooldown = L(row, TotemCol.poolCooldown).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToList();
				totems.Add(S(row, TotemCol.id), t);
			}
		}

		/// <summary>
		/// towers are "lane:posx:team" and spawn "team:lane" entries; bonusParameters stay as the
		/// "name=value" strings the battle rules parse.
		/// </summary>
		void ParseScenes(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "Scenes")) {
				Scene s = new Scene {
					id = S(row, SceneCol.id), scene = S(row, SceneCol.scene), group = S(row, SceneCol.group),
					laneLength = F(row, SceneCol.laneLength), invokerOffset = F(row, SceneCol.invokerOffset), commonZone = F(row, SceneCol.commonZone),
				};
				// "0:12.5:1" gives lane 0, posx 12.5 and team 1; a piece with fewer than three
				// parts throws and ends the Scenes section.
				s.towers = L(row, SceneCol.towers).Select(t => t.Split(':')).Select(t => new Messages.LevelTower { lane = int.Parse(t[0]), posx = float.Parse(t[1], CultureInfo.InvariantCulture), team = int.Parse(t[2]) }).ToList();
				// "1:2" gives team 1 and lane 2, team first, the reverse of the lane-first order
				// of towers.
				s.spawn = L(row, SceneCol.spawn).Select(t => t.Split(':')).Select(t => new Messages.LevelMinionSpawner { team = int.Parse(t[0]), lane = int.Parse(t[1]) }).ToList();
				s.bonusPool = L(row, SceneCol.bonusPool);
				s.bonusParameters = L(row, SceneCol.bonusParameters);
				// Spawn times are invariant-culture floats, one per comma-separated piece, kept in
				// cell order.
				s.bonusSpawnTimes = L(row, SceneCol.bonusSpawnTimes).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToList();
				scenes.Add(s.id, s);
			}
		}

		void ParseMisc(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "CountryFlags")) {
				CountryFlag f = new CountryFlag { id = S(row, FlagCol.id), name = S(row, FlagCol.name), country = S(row, FlagCol.country), icon = S(row, FlagCol.icon) };
				countryFlags.Add(f.id, f);
			}
			foreach (var row in Rows(dict, "Feeds")) {
				Feed f = new Feed { id = S(row, FeedCol.id), type = S(row, FeedCol.type), order = I(row, FeedCol.order), start_date = D(row, FeedCol.start_date), end_date = D(row, FeedCol.end_date), once = B(row, FeedCol.once), reward = Reward(row, FeedCol.reward) };
				feeds.Add(f.id, f);
			}
			foreach (var row in Rows(dict, "BannedIDs")) {
				// Only the first cell is read, and that id serves as both the key and the entry's
				// id.
				bannedIDs.Add(row[0].ToString(), new BannedIDs { id = row[0].ToString() });
			}
		}

		void ParseUnitUpgrades(Dictionary<string, object> dict)
		{
			foreach (var row in Rows(dict, "UnitUpgrades")) {
				// The three material cells resolve through MaterialList as bundle materials do;
				// empty cells give empty lists and zero counts.
				unitUpgrades.Add(new UnitUpgradeRow {
					rarity = E<Rarity>(row, UpgradeCol.rarity), level = I(row, UpgradeCol.level), time = I(row, UpgradeCol.time),
					tokens = I(row, UpgradeCol.tokens), materials = MaterialList(row, UpgradeCol.materials),
					powerup_tokens = I(row, UpgradeCol.powerup_tokens), powerup_materials = MaterialList(row, UpgradeCol.powerup_materials),
					auto_tokens = I(row, UpgradeCol.auto_tokens), auto_materials = MaterialList(row, UpgradeCol.auto_materials),
				});
			}
		}
	}
}
