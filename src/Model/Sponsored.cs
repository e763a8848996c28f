/*
 * Lends temporary sponsored heroes to a player. GetNewSponsoredHeroes fills
 * profile.sponsored.units with up to two units, either named by globals or drawn at random from
 * Champion-tier units at level 0, and each copies the highest level values among the player's
 * other units. A unit becomes equippable through SetReadytoEquip and equipped through setEquipped,
 * while previous_army keeps three five-slot hero lists that restore armies when sponsored units
 * leave them. Each equipped hero taken out by RestoreArmyAtIndex raises timesUsed, which is
 * checked against SPONSORED_LIMIT, and several methods read profile.sponsored directly, relying on
 * Validate having run.
 */
using System;
using System.Collections.Generic;
using ServiceMessages;
using Lanes;
using UnityEngine;
using System.Linq;

namespace Model
{
    public class Sponsored
    {
        public const string IS_SPONSORED = "isSponsored";
        public const string SPONSORED_RESTORE = "SponsoredRestore";
        public const string GET_NEW_SPONSORED = "GetNewSponsored";
        public const string IS_READY_TO_EQUIP = "IsReadyToEquip";
        public const string IS_READY_TO_EQUIP_NO_WAIT = "IsReadyToEquipNoWait";
        public const string SET_EQUIPPED = "setEquipped";

        public const string NEW_SPONSORED_READY = "NewSponsoredReady";

        /// <summary>
        /// Pads previous_army to three armies of five heroes using the placeholder "empty";
        /// existing entries are kept, and longer lists are not trimmed.
        /// </summary>
        public static void Validate(PlayerProfileData profile)
        {
            if (profile.sponsored == null)
            {
                profile.sponsored = new SponsoredHeroes();
            }

            for (int i = profile.sponsored.previous_army.Count; i < 3; i++)
            {
                profile.sponsored.previous_army.Add(new ServiceMessages.Army());
            }

            for (int i = 0; i < 3; i++)
            {
                // The first loop guarantees that indexes 0 to 2 exist here.
                for (int j = profile.sponsored.previous_army[i].heroes.Count; j < 5; j++)
                {
                    profile.sponsored.previous_army[i].heroes.Add("empty");
                }
            }
        }



        /// <summary>
        /// Makes sure sponsored data exists before callers read it, then returns false whenever
        /// the SPONSORED_FEATURE global is 0.
        /// </summary>
        public static bool isFeatureActivated(PlayerProfileData profile, MetaContentParser content)
        {
            if (profile.sponsored == null)
                Validate(profile);

            if (content.Globals.GetInt("SPONSORED_FEATURE") == 0)
            {

                return false;
            }

            return true;


        }

        /// <summary>
        /// Searches linearly by name, and returns false while the feature is off even if units
        /// remain listed.
        /// </summary>
        public static bool IsSponsored(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {

            if (!isFeatureActivated(profile, content))
            {
                return false;
            }

            // find unit
            foreach(var u in profile.sponsored.units)
            {
                if (u.name == unit_name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Skips the feature check, so it can still report units as equipped after the global is
        /// turned off; an unknown name gives false.
        /// </summary>
        public static bool IsEquipped(PlayerProfileData profile, string unit_name)
        {
            var unit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();

            if (unit == null)
                return false;

            return unit.isEquipped;
        }

        /// <summary>
        /// Unknown names are ignored without error.
        /// </summary>
        public static void setEquipped(PlayerProfileData profile, string unit_name, bool equipped)
        {
            var unit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();

            if (unit == null)
                return;

            unit.isEquipped = equipped;
        }

        /// <summary>
        /// On Android and iOS an ad must be available, while other platforms count ads as always
        /// available.
        /// </summary>
        public static bool isAvailable(PlayerProfileData profile, MetaContentParser content)
        {
            if (!isFeatureActivated(profile, content))
                return false;

            var advAvailable = false;

            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                advAvailable = AdsController.instance.isAdvertAvailable();
            }
            else
            {
                advAvailable = true;
            }

            // With SPONSORED_LIMIT 3, a timesUsed of 3 already blocks further use.
            var limitReached = (profile.sponsored.timesUsed >= Lanes.Content.Globals.GetInt("SPONSORED_LIMIT"));
            return advAvailable && !limitReached;
            
        }

        /// <summary>
        /// Only a listed sponsored unit can be marked equippable, and only while the feature is on.
        /// </summary>
        public static void SetReadytoEquip(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {
            if (IsSponsored(profile, content, unit_name) == false)
                return;

            var unit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();

            if (unit == null)
                return;

            unit.canEquip = true;
        }

        public static void RestorePreviousArmies(PlayerProfileData profile)
        {
            RestoreArmyAtIndex(profile, profile.currentArmy);
        }

        /// <summary>
        /// Each equipped sponsored hero in the army costs one use and loses both flags. If any was
        /// found, the whole army is replaced by a copy of previous_army at the same index, so later
        /// edits to the army leave the saved list alone.
        /// </summary>
        private static void RestoreArmyAtIndex(PlayerProfileData profile, int index)
        {
            bool removed = false;
            foreach (var hero in profile.armies[index].heroes)
            {
                if (IsEquipped(profile, hero))
                {
                    // remove
                    var unit = profile.sponsored.units.Where(u => u.name == hero).FirstOrDefault();
                    unit.canEquip = false;
                    unit.isEquipped = false;
                    profile.sponsored.timesUsed++;

                    removed = true;
                }

            }
            if (removed)
            {
                profile.armies[index].heroes = new List<string>(profile.sponsored.previous_army[index].heroes);
            }
        }

        /// <summary>
        /// Requires the feature to be on, uses left under SPONSORED_LIMIT, and canEquip set by
        /// SetReadytoEquip.
        /// </summary>
        public static bool CanEquip(PlayerProfileData profile, MetaContentParser content, string unit_name)
        {

            if (!isFeatureActivated(profile, content))
            {
                return false;
            }

            if (profile.sponsored.timesUsed >= content.Globals.GetInt("SPONSORED_LIMIT"))
                return false;

            var unit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();

            if (unit == null)
                return false;

            return unit.canEquip;
        }

        /// <summary>
        /// Gives 0 for names not in the sponsored list.
        /// </summary>
        public static int GetLevel(PlayerProfileData profile, string unit_name)
        {
            var unit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();

            if (unit == null)
                return 0;

            return unit.level;
        }

        /// <summary>
        /// Copies only the three level values into a new Unit; unit_name must be in the sponsored
        /// list.
        /// </summary>
        public static ServiceMessages.Unit GetUnit(PlayerProfileData profile, string unit_name)
        {
            var unit = new ServiceMessages.Unit();

            var sUnit = profile.sponsored.units.Where(u => u.name == unit_name).FirstOrDefault();
            unit.level = sUnit.level;
            unit.power_level = sUnit.power_level;
            unit.auto_level = sUnit.auto_level;

            return unit;
        }

        /// <summary>
        /// Puts back every army that holds an equipped sponsored hero, counting those uses, then
        /// drops all sponsored units; timesUsed and started are left for the caller to set.
        /// </summary>
        public static void SpnosoredHardReset(PlayerProfileData profile)
        {
            for (int i = 0; i < 3; i++)
            {

                RestoreArmyAtIndex(profile, i);
            }
            profile.sponsored.units.Clear();
        }

        public static void GetNewSponsoredHeroes(PlayerProfileData profile, MetaContentParser content)
        {
            if (!isFeatureActivated(profile, content))
            {
                SpnosoredHardReset(profile);
                return;
            }

            // A non-empty set is kept until SPONSORED_DURATION has passed since started.
            if (profile.sponsored.units.Count > 0 && ExpiredSponsoredHeroes(profile, content) == false)
            {
                return;
            }

            // An empty global means that slot is drawn at random.
            var hero1 = content.Globals.GetString("SPONSORED_HERO_1");
            var hero2 = content.Globals.GetString("SPONSORED_HERO_2");

            var excludedHeroes = new List<string>();

            int lockedUnitsCount = profile.units.Where(o => o.level == 0).Count();

            // add sponsored units to excluded list
            if (lockedUnitsCount >= 4)
            {
                foreach (var u in profile.sponsored.units)
                {
                    if (!string.IsNullOrEmpty(u.name))
                        excludedHeroes.Add(u.name);
                }
            }

            // Make sure previos data is erased
            SpnosoredHardReset(profile);

            // One generator and the shared excluded list keep the two random draws from picking
            // the same hero.
            System.Random rnd = new System.Random();

            SetSponsoredHero(hero1, excludedHeroes, profile, content, rnd);
            SetSponsoredHero(hero2, excludedHeroes, profile, content, rnd);
            // Resets the use count and starts a new duration window.
            profile.sponsored.timesUsed = 0;
            profile.sponsored.started = DateTime.Now;
        }

        static void SetSponsoredHero(string heroname, List<string> excluded_heroes, PlayerProfileData profile, MetaContentParser content, System.Random rnd)
        {
            if (string.IsNullOrEmpty(heroname))
            {
                // Get Random
                GetRandomSponsoredHero(excluded_heroes, profile, content, rnd);
            }
            else
            {
                AddNewUnit(heroname, profile);
            }

        }

        /// <summary>
        /// If no unit qualifies, nothing is added, so the set can end up with fewer than two units.
        /// </summary>
        static void GetRandomSponsoredHero(List<string> excluded_heroes, PlayerProfileData profile, MetaContentParser content, System.Random rnd)
        {

            // get list of availble heroes
            // - players units
            // - max level
            // - is champion
            // - is not in the excluded list

            var availableHeroes = (from o in profile.units
                                   where o.level == 0 && Unit.GetTier(o.name, content) == Unit.Tier.Champion
                                   select o.name).Except(excluded_heroes);

            var sponsored_hero = "";
            if (availableHeroes.Any())
            {
                // get random
                int index = rnd.Next(0, availableHeroes.Count());
                sponsored_hero = availableHeroes.ElementAt(index);
                AddNewUnit(sponsored_hero, profile);
                excluded_heroes.Add(sponsored_hero);
            }

        }

        /// <summary>
        /// New units start out not equippable, with level values taken from the player's roster.
        /// </summary>
        static void AddNewUnit(string selectedUnit, PlayerProfileData profile)
        {
            var su = new SponsoredUnit();
            su.name = selectedUnit;
            su.canEquip = false;

            SponsoredUnitLevel(profile, su);
            profile.sponsored.units.Add(su);
        }

        /// <summary>
        /// The set has expired once started plus SPONSORED_DURATION seconds is earlier than now;
        /// with 3600, a set expires just over one hour after it started.
        /// </summary>
        static bool ExpiredSponsoredHeroes(PlayerProfileData profile, MetaContentParser content)
        {


            var SPONSORED_DURATION = content.Globals.GetInt("SPONSORED_DURATION");
            DateTime start = profile.sponsored.started;
            TimeSpan ts = new TimeSpan(0, 0, SPONSORED_DURATION);
            if (start + ts < DateTime.Now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each maximum is taken separately over units with a nonzero level, so the three values
        /// can come from different units; if there are none, all three stay 0.
        /// </summary>
        static void SponsoredUnitLevel(PlayerProfileData profile, SponsoredUnit sponsoredUnit)
        {
            var units = profile.units.Where(o => o.level != 0);
            int maxLevel = 0;
            int maxAutoLevel = 0;
            int maxPowerLevel = 0;

            foreach (var u in units)
            {
                if (u.level > maxLevel)
                    maxLevel = u.level;

                if (u.auto_level > maxAutoLevel)
                    maxAutoLevel = u.auto_level;

                if (u.power_level > maxPowerLevel)
                    maxPowerLevel = u.power_level;
            }

            sponsoredUnit.level = maxLevel;
            sponsoredUnit.auto_level = maxAutoLevel;
            sponsoredUnit.power_level = maxPowerLevel;
        }

        /// <summary>
        /// Unlike RestoreArmyAtIndex, this swaps out a single slot in each army and does not raise
        /// timesUsed.
        /// </summary>
        public static void removeSponsored(string unit, PlayerProfileData profile, MetaContentParser content)
        {

            if (!isFeatureActivated(profile, content))
            {
                return;
            }

            if (IsSponsored(profile, content, unit) == false)
                return;

            if (IsEquipped(profile, unit))
            {
                // remove from train
                for (int i = 0; i < 3; i++)
                {
                    removeSponsoredInTeam(unit, i, profile);
                }
            }

            var sponsoredUnit = profile.sponsored.units.Where(u => u.name == unit).FirstOrDefault();

            profile.sponsored.units.Remove(sponsoredUnit);
        }

        static void removeSponsoredInTeam(string unit, int index, PlayerProfileData profile)
        {

            // Only the first slot holding the unit is swapped, taking the hero at the same
            // position in previous_army.
            int pos_in_list = profile.armies[index].heroes.FindIndex(u => u == unit);

            if (pos_in_list != -1)
            {
                // Remove Sponsored and replace with previous army
                profile.armies[index].heroes[pos_in_list] = profile.sponsored.previous_army[index].heroes[pos_in_list];
            }

        }
    }
}
