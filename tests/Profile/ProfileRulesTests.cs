/*
 * Runs the shared profile rules directly on a fresh profile and the parsed shipped content, with
 * no client or network. Each test starts from Profiles.New(content) and calls the rule methods in
 * the order the server would, asserting on the profile fields they change; several call a claim or
 * purchase twice to show it takes effect once. xUnit builds a new instance for each test, so every
 * test parses its own content, and the tests that edit content tables or globals do not affect the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Lanes;
using Model;
using ServiceMessages;
using Xunit;

namespace ProfileTests
{
    /// <summary>
    /// The shared profile rules (Model.*) on the shipped metagame content, as the server runs them.
    /// </summary>
    public class ProfileRulesTests
    {
        readonly MetaContentParser content = MetaContentParser.Create();

        [Fact]
        public void ShippedContentFillsEveryTable()
        {
            // Counts of the shipped content: three quests a row, 26 rank stars, and 2 spawns, box
            // slots and tiers where checked.
            Assert.Equal(3, content.Globals.GetInt("NUM_QUESTS"));
            Assert.Equal(26, content.rankStars.Count);
            Assert.Equal("Battle_castles", content.scenes["Battle_castles"].scene);
            Assert.Equal(2, content.scenes["Battle_castles"].spawn.Count);
            Assert.Equal("Footman", content.totems["FireInvoker"].minion);
            Assert.Equal(2, content.boxes["box_wood"].slots.Count);
            Assert.Equal(2, content.guaranteedboxes["3"].tiers.Count);
            Assert.Equal(EGameModeUtils.Flags.Tutorial | EGameModeUtils.Flags.Ranked | EGameModeUtils.Flags.Casual, content.conditions["c_win3"].modes);
            // Modes apart by a space are two modes.
            string json = System.IO.File.ReadAllText(System.AppContext.BaseDirectory + "Content/metagamecontent.json");
            // The same JSON, parsed again with the c_win3 row's empty modes field set to "Ranked
            // Casual".
            var spaced = new MetaContentParser(json.Replace("[\"c_win3\", \"win\", \"\", \"\", \"\", \"0\", \"3\", \"\"", "[\"c_win3\", \"win\", \"\", \"\", \"\", \"0\", \"3\", \"Ranked Casual\""));
            Assert.Equal(EGameModeUtils.Flags.Ranked | EGameModeUtils.Flags.Casual, spaced.conditions["c_win3"].modes);
            // Quests hold the very condition objects of the conditions table, not copies.
            Assert.Same(content.conditions["c_win3"], content.quests["q_win3"].stages[0].conditions[0]);
            Assert.Equal(10, content.bundles["Q_BIG"].materials[0].quantity);
            // Each remaining table is only required to have at least one entry.
            Assert.All(new object[] { content.unitsData, content.tokens, content.materials, content.unlockOrder, content.unitFilters,
                content.achievements, content.xp, content.seasonRewards, content.skus, content.shopItems, content.countryFlags,
                content.feeds, content.unitUpgrades }, t => Assert.NotEmpty((System.Collections.IEnumerable)t));
        }

        [Fact]
        public void FirstTimeQuestsFillTwoRowsWithTheFirstQuestUp()
        {
            var p = Profiles.New(content);

            // Six quests are two rows of three; slot i and slot i + 3 form one column.
            Assert.Equal(6, p.quests.Count);
            Assert.Equal("q_first_battle", p.quests[0].id);
            // The first row is active, unlocked and timestamped, while the second waits locked.
            Assert.All(p.quests.Take(3), q => Assert.False(q.locked || string.IsNullOrEmpty(q.timestamp)));
            Assert.All(p.quests.Skip(3), q => Assert.True(q.locked));
            // No column holds the same quest in both rows.
            Assert.All(Enumerable.Range(0, 3), i => Assert.NotEqual(p.quests[i].id, p.quests[i + 3].id));
            Assert.Contains("q_first_battle", p.questRegister);
        }

        [Fact]
        public void QuestProgressCompletesAndClaimPaysOnce()
        {
            var p = Profiles.New(content);
            // Slot 1 is replaced with a 20-kill quest and timestamped so it counts as running.
            p.quests[1] = Quests.CreateQuest(content, "q_kills20");
            p.quests[1].timestamp = Quests.Now();

            // 12 kills in a Ranked battle and then 8 in Casual reach 20, so both modes count
            // toward this quest.
            Quests.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("battle_end", 1, ("kills", 12)));
            Assert.Equal(12, p.quests[1].stages[0].conditions[0].value);
            Assert.False(Quests.CanClaim(p, content, 1));

            Quests.OnTrigger(EGameMode.Casual, p, content, Profiles.Context("battle_end", 1, ("kills", 8)));
            Assert.True(p.quests[1].stages[0].completed);
            Assert.True(Quests.CanClaim(p, content, 1));

            int gems = p.gems;
            Quests.Claim(p, content, 1);
            // The second claim pays nothing: the 10 gems arrive once and the quest locks.
            Quests.Claim(p, content, 1);
            Assert.Equal(gems + 10, p.gems);
            Assert.True(p.quests[1].locked);

            // Locked quests gather no more progress.
            Quests.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("battle_end", 1, ("kills", 5)));
            Assert.Equal(20, p.quests[1].stages[0].conditions[0].value);
        }

        [Fact]
        public void StreakCountsOnlyTheLatestResultsUpToAZero()
        {
            var p = Profiles.New(content);
            p.quests[1] = Quests.CreateQuest(content, "q_kill_streak");
            p.quests[1].timestamp = Quests.Now();

            // A 0 breaks the streak: after 6, 0, 5 the score over the last 3 results is only the 5
            // since the zero.
            foreach (int kills in new[] { 6, 0, 5 })
                Quests.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("battle_end", 1, ("kills", kills)));
            Assert.False(p.quests[1].stages[0].completed);
            Assert.Equal(5, Quests.GetQuestScore(3, p.quests[1].stages[0].conditions[0]));

            // 6 more on top of the 5 completes the stage.
            Quests.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("battle_end", 1, ("kills", 6)));
            Assert.True(p.quests[1].stages[0].completed);

            // Only the last 10 results are kept.
            p.quests[1] = Quests.CreateQuest(content, "q_kill_streak");
            // Twelve results alternating 0 and 1; with ten kept, the first two are dropped.
            var pattern = Enumerable.Range(0, 12).Select(i => i % 2).ToList();
            foreach (int k in pattern)
                Quests.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("battle_end", 1, ("kills", k)));
            Assert.Equal(pattern.Skip(2), p.quests[1].stages[0].conditions[0].results);
        }

        [Fact]
        public void PassGetNextAndChainRefillTheSlot()
        {
            var p = Profiles.New(content);
            DateTime now = StringDate.DateTime(p.quests[1].timestamp);
            string second = p.quests[4].id;

            // Passing needs time to have gone by: refused at the quest's timestamp, allowed two
            // hours later.
            Assert.False(Quests.CanPass(p, content, 1, now));
            Assert.True(Quests.CanPass(p, content, 1, now.AddHours(2)));
            // Passing moves the column's waiting quest from slot 4 up to slot 1, unlocked, and
            // puts a new locked quest in slot 4.
            Quests.Pass(p, content, 1);
            Assert.Equal(second, p.quests[1].id);
            Assert.False(p.quests[1].locked);
            Assert.True(p.quests[4].locked);
            Assert.NotEqual(second, p.quests[4].id);

            p.quests[0] = Quests.CreateQuest(content, "q_battles5");
            p.quests[0].timestamp = StringDate.String(now);
            p.quests[0].stages[0].completed = true;
            // Claimed at now, the column's next quest is not available one hour later but is after
            // four.
            Quests.Claim(p, content, 0, StringDate.String(now));
            Assert.True(Quests.Completed(p, content, 0, now.AddHours(1)));
            Assert.False(Quests.CanGetNext(p, content, 0, now.AddHours(1)));
            Assert.True(Quests.CanGetNext(p, content, 0, now.AddHours(4)));
            Quests.GetNext(p, content, 0);
            // q_battles5 is followed by q_battles10 in its chain.
            Assert.Equal("q_battles10", p.quests[0].id);

            p.quests[2].locked = true;
            p.quests[2].timestamp = StringDate.String(now);
            p.gems = 1000;
            // A locked slot can be refilled early for gems; the cost at one hour in is taken from
            // the 1000 and the slot is then ready.
            int cost = Quests.CostToGetNext(content, 2, p, now.AddHours(1));
            Assert.True(cost > 0);
            Quests.PayToGetNext(content, 2, p, now.AddHours(1));
            Assert.Equal(1000 - cost, p.gems);
            Assert.True(Quests.CanGetNext(p, content, 2, now.AddHours(1)));

            // A column of once-only quests runs out: its last slot stays empty and the pass goes on.
            content.quests["q_win_row"].obtain = content.quests["q_battles10b"].obtain = Quest.Obtain.Once;
            var once = Profiles.New(content);
            Quests.Pass(once, content, 2);
            Quests.Pass(once, content, 2);
            // Two passes in column 2 leave three of its quests registered and slot 5 empty, with
            // no once-only quest left to fill it.
            Assert.Equal(3, once.questRegister.Count(id => content.quests[id].slot == 2));
            Assert.Equal(string.Empty, once.quests[5].id);
        }

        [Fact]
        public void AchievementCompletesClaimsOnceAndIsSeen()
        {
            var p = Profiles.New(content);
            int index = p.achievements.FindIndex(a => a.id == "a_win10");
            for (int i = 0; i < 10; i++)
                Achievements.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("win", i % 2));
            Assert.False(Achievements.CanClaim(p, content, index));
            Assert.Equal(5, p.achievements[index].value);
            for (int i = 0; i < 5; i++)
                Achievements.OnTrigger(EGameMode.Ranked, p, content, Profiles.Context("win", 1));
            Assert.Equal(10, Achievements.GetGoal(content.achievements["a_win10"], content));
            Assert.True(Achievements.CanClaim(p, content, index));

            Achievements.Claim(p, content, index);
            // Two claims, one payment: the balance ends at 20.
            Achievements.Claim(p, content, index);
            Achievements.MarkAsSeen(p, index, true);
            Assert.Equal(20, p.gems);
            Assert.True(p.achievements[index].claimed && p.achievements[index].seen);
        }

        [Fact]
        public void GachaThrowOpensTheQueueAndGrantsWhatItAnswers()
        {
            var p = Profiles.New(content);
            // The guaranteed box's token is its unit's token, not the unit's id.
            content.guaranteedboxes["3"].token = content.unitsData["Necromancer"].token_name = "Necromancer_token";
            p.gachas.Add(new ServiceMessages.Gacha { type = "box_wood" });
            p.gachas.Add(new ServiceMessages.Gacha { type = "Guaranteed", guaranteed_id = 3, guaranteed_tier = 0 });

            // A seeded Random makes the rolls repeat from run to run; both queued boxes are opened
            // in this one throw.
            var answer = Model.Gacha.OnGachaThrow(5, content, p, new Random(7));

            Assert.Empty(p.gachas);
            // Pack sums all reward bundles, and the sums must equal what the new profile received.
            var all = Bundle.Pack(answer.rewards);
            Assert.Equal(all.gems, p.gems);
            Assert.Equal(all.tokens.Sum(t => t.quantity), p.tokens.Sum(t => t.quantity));
            Assert.Contains(all.tokens, t => t.id == "Necromancer_token" && t.quantity >= 15);
            // The wood box unlocks the first row of the unlock order, the guaranteed box its own hero.
            Assert.Equal(new[] { "Rogue", "Necromancer" }, answer.rewards.Select(b => b.heroUnlock).Where(h => h != string.Empty));
            Assert.Equal(1, Model.Unit.FindUnit("Rogue", p).level);
            Assert.Equal(1, Model.Unit.FindUnit("Necromancer", p).level);
        }

        [Fact]
        public void ShopSellsBoxesForGemsFreeBoxOnItsTimerAndRotatesTheOffer()
        {
            var p = Profiles.New(content);
            p.gems = 100;
            // The first free box is free; the second, bought before its timer runs out, costs its
            // price.
            Model.Gacha.Purchase("free_box", p, content);
            Model.Gacha.Purchase("free_box", p, content);
            Model.Gacha.Purchase("silver_box", p, content);
            // With 10 gems left the gold box is not bought, so nothing is queued for it.
            Model.Gacha.Purchase("gold_box", p, content);
            // The free box is free once per timer and costs its price in between.
            Assert.Equal(new[] { "box_wood", "box_wood", "box_silver" }, p.gachas.Select(g => g.type));
            Assert.Equal(10, p.gems);

            var seen = new HashSet<int>();
            // Sixty rotations each change the offered box and together reach all three ids.
            for (int i = 0; i < 60; i++)
            {
                int before = p.guaranteed_box.id;
                Model.Gacha.changeGuaranteedBox(p, content, false);
                Assert.NotEqual(before, p.guaranteed_box.id);
                seen.Add(p.guaranteed_box.id);
            }
            Assert.Equal(new[] { 1, 2, 3 }, seen.OrderBy(i => i));

            p.gems = 1000;
            int offered = p.guaranteed_box.id, tier = p.guaranteed_box.tier;
            Model.Gacha.Purchase("guaranteed_box", p, content);
            // The price is that of the offered box at its tier, the queued box keeps the offer's
            // id, and the offer rotates after the sale.
            Assert.Equal(1000 - content.guaranteedboxes[offered.ToString()].tiers[tier].cost, p.gems);
            Assert.Equal(offered, p.gachas.Last().guaranteed_id);
            Assert.NotEqual(offered, p.guaranteed_box.id);

            // With one active box of one tier the offer stays that box.
            content.guaranteedboxes["1"].isActive = content.guaranteedboxes["2"].isActive = false;
            // One active box with one tier leaves a single choice; the rotation runs on a task
            // with a 5-second wait so the test fails instead of blocking if it never returns.
            content.guaranteedboxes.Values.ToList().ForEach(b => b.tiers.RemoveAt(1));
            p.guaranteed_box.id = 3;
            p.guaranteed_box.tier = 0;
            Assert.True(System.Threading.Tasks.Task.Run(() => Model.Gacha.changeGuaranteedBox(p, content, false)).Wait(5000));
            Assert.Equal(3, p.guaranteed_box.id);
        }

        [Fact]
        public void RankRewardsUnlockOnBetterRankAndPayOnce()
        {
            var p = Profiles.New(content);
            Assert.Equal(26, p.ranking_rewards.Count);
            // With the player at rank 20, rewards 21 and 20 are unlocked; 15, not reached, cannot
            // be claimed.
            p.pub.rank = 20;
            Rank.UnlockReward(p, content, 21);
            Rank.UnlockReward(p, content, 20);
            Assert.True(Rank.canClaimReward(p, content, 20));
            Rank.ClaimReward(p, content, 20);
            // The second claim pays nothing.
            Rank.ClaimReward(p, content, 20);
            Assert.Equal(20, p.gems);
            Assert.False(Rank.canClaimReward(p, content, 15));

            p.initial_season_rank = 20;
            p.ranking_rewards.RemoveAt(0);
            // Validation refills the list to 26 after one entry is removed.
            Rank.ValidateNumOfRankRewards(p, content);
            Assert.Equal(26, p.ranking_rewards.Count);
        }

        [Fact]
        public void NewSeasonPaysTheOldRankAndLowersIt()
        {
            var p = Profiles.New(content);
            // A season stamp one behind the current season makes CheckSeason start a new one.
            p.season = Season.Current() - 1;
            p.pub.rank = 10;
            p.pub.last_wins.Add(true);
            p.ranking_rewards[10].unlocked = true;

            // For rank 10 the new season pays 30 gems and a wood box, then moves the player to
            // rank 22 with 3 stars and resets wins and unlocked rewards.
            Season.CheckSeason(p, content);

            Assert.True(p.new_season);
            Assert.Equal(10, p.last_season_rank);
            Assert.Equal(30, p.gems);
            Assert.Equal("box_wood", p.gachas.Single().type);
            Assert.Equal(22, p.pub.rank);
            Assert.Equal(3, p.stars);
            Assert.Equal(22, p.initial_season_rank);
            Assert.Empty(p.pub.last_wins);
            Assert.False(p.ranking_rewards[10].unlocked);

            // A second check in the same season does not start another.
            Season.CheckSeason(p, content);
            Assert.False(p.new_season);
        }

        [Fact]
        public void GiftsRequestSendAndReceive()
        {
            var p = Profiles.New(content);
            var status = new GiftStatus();
            DateTime now = DateTime.Now;
            // A hero the new profile does not have cannot be requested; the Knight can, for 20
            // tokens.
            Assert.False(Gifts.SetRequestGift(content, p, status, "Rogue", now));
            Assert.True(Gifts.SetRequestGift(content, p, status, "Knight", now));
            Assert.Equal(20, status.gift_request_total);
            // The next request has to wait: refused after 1 hour, allowed after 9.
            Assert.False(Gifts.CanRequestGift(content, status, now.AddHours(1)));
            Assert.True(Gifts.CanRequestGift(content, status, now.AddHours(9)));

            // Received tokens count only for the requested hero and stop at the 20 asked for: 15,
            // then 5 of the next 15.
            Assert.Equal(0, Gifts.ReceiveGift(status, "Archer", 5));
            Assert.Equal(15, Gifts.ReceiveGift(status, "Knight", 15));
            Assert.Equal(5, Gifts.ReceiveGift(status, "Knight", 15));

            p.tokens.Add(new ServiceMessages.Token { id = "Archer", quantity = 6 });
            // 6 Archer tokens allow one send of 4; the second, with 2 left, is refused, and the
            // gift achievement counts 1.
            Gifts.SendGift(p, content, "Archer", 4);
            Gifts.SendGift(p, content, "Archer", 4);
            Assert.Equal(2, p.tokens[0].quantity);
            Assert.Equal(1, p.achievements.First(a => a.id == "a_gifts5").value);
        }

        [Fact]
        public void SponsoredHeroesAreLentAndTheArmyRestored()
        {
            var p = Profiles.New(content);
            // Two distinct Champion heroes are lent, none owned by the player, each at sponsored
            // level 1.
            Assert.True(Sponsored.isFeatureActivated(p, content));
            Sponsored.GetNewSponsoredHeroes(p, content);
            var lent = p.sponsored.units.Select(u => u.name).ToList();
            Assert.Equal(2, lent.Distinct().Count());
            Assert.All(lent, n => Assert.Equal(Model.Unit.Tier.Champion, Model.Unit.GetTier(n, content)));
            Assert.All(lent, n => Assert.Equal(0, Model.Unit.FindUnit(n, p).level));
            Assert.Equal(1, Sponsored.GetLevel(p, lent[0]));

            // With the feature off, a profile without sponsored data asks for heroes and gets none.
            var off = Profiles.New(content);
            // Set back to 1 right after, since the rest of this test needs the feature on.
            content.globals["SPONSORED_FEATURE"] = "0";
            Sponsored.GetNewSponsoredHeroes(off, content);
            Assert.Empty(off.sponsored.units);
            content.globals["SPONSORED_FEATURE"] = "1";

            // A lent hero must be made ready before it can be equipped and placed in army 0.
            Assert.False(Sponsored.CanEquip(p, content, lent[0]));
            Sponsored.SetReadytoEquip(p, content, lent[0]);
            Assert.True(Sponsored.CanEquip(p, content, lent[0]));
            Sponsored.setEquipped(p, lent[0], true);
            var update = new ArmyUpdate { index = 0, heroes = { "FireInvoker", lent[0], "Archer", "Priest", "Golem" } };
            var message = Message.Create("ArmyUpdate");
            update.Serialize(message);
            Model.Army.OnArmyUpdate(message, p, content);

            // Restoring puts back the starting army, counts one use and unequips the lent hero.
            Sponsored.RestorePreviousArmies(p);
            Assert.Equal(Profiles.Army, p.armies[0].heroes);
            Assert.Equal(1, p.sponsored.timesUsed);
            Assert.False(Sponsored.IsEquipped(p, lent[0]));
        }

        [Fact]
        public void RewardLevelsUpAndUnlocksALeaderWithItsTotem()
        {
            var p = Profiles.New(content);
            // Two rewards applied in turn: 160 xp with a leader unlock and 2 iron, then the Q_BIG
            // bundle.
            Profile.Reward(new Bundle { xp = 160, heroUnlock = "WaterInvoker", materials = { new ServiceMessages.Material { id = "iron", quantity = 2 } } }, p, content);
            Profile.Reward(content.bundles["Q_BIG"], p, content);

            // Two levels gained and left to claim, and the leader unlock brings its totem minion,
            // Skeleton, in at level 1.
            Assert.Equal(3, Profile.GetLevel(p, content));
            Assert.True(p.xp_level_up);
            Assert.Equal(2, p.xp_level_up_nlevels);
            Assert.Equal(1, Model.Unit.FindUnit("WaterInvoker", p).level);
            Assert.Equal(1, Model.Unit.FindUnit("Skeleton", p, true).level);
            // 12 iron: the 2 from the first bundle plus Q_BIG's 10.
            Assert.Equal(12, p.GetNumMaterials(content, "iron"));
        }

        [Fact]
        public void HeroUpgradeRunsOnATimerAndPowerAndMinionsLevelAtOnce()
        {
            var p = Profiles.New(content);
            DateTime now = DateTime.Now;
            // A fresh profile cannot upgrade the Knight; 50 tokens and 30 iron make it possible.
            Assert.False(Model.Unit.CanUpgrade("Knight", p, content));
            Profile.Reward(new Bundle { tokens = { new ServiceMessages.Token { id = "Knight", quantity = 50 } }, materials = { new ServiceMessages.Material { id = "iron", quantity = 30 } } }, p, content);
            Assert.True(Model.Unit.CanUpgrade("Knight", p, content));

            // The Knight's upgrade takes 20 tokens and 10 iron, and the Archer's is not started
            // while it runs.
            Model.Unit.Upgrade("Knight", p, content, now);
            Model.Unit.Upgrade("Archer", p, content, now);
            Assert.Equal("Knight", p.unit_upgrade.unit);
            Assert.Equal(30, p.GetNumTokens(content, "Knight"));
            Assert.Equal(20, p.GetNumMaterials(content, "iron"));
            // Ready at 120 seconds, not at 60; the ready check at 120 also completes the upgrade.
            Assert.False(Model.Unit.IsUpgradeReady(p, content, now.AddSeconds(60)));
            Assert.True(Model.Unit.IsUpgradeReady(p, content, now.AddSeconds(120)));
            Assert.Equal(2, Model.Unit.FindUnit("Knight", p).level);
            Assert.Null(p.unit_upgrade);

            Profile.Reward(new Bundle { gems = 100, tokens = { new ServiceMessages.Token { id = "FireInvoker", quantity = 40 } }, materials = { new ServiceMessages.Material { id = "crystal", quantity = 5 }, new ServiceMessages.Material { id = "herb", quantity = 5 }, new ServiceMessages.Material { id = "iron", quantity = 20 } } }, p, content);
            Model.Unit.Upgrade("FireInvoker", p, content, now);
            // Finishing the FireInvoker upgrade early has a gem cost above zero.
            int cost = Model.Unit.CostToFinishUpgrade(p, content, now);
            Assert.True(cost > 0);
            // The same on a device whose decimal mark is a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The finally puts the test's culture back whether or not the costs match.
            try { Assert.Equal(cost, Model.Unit.CostToFinishUpgrade(p, content, now)); }
            finally { CultureInfo.CurrentCulture = culture; }
            // Paying finishes the upgrade at once, leaving the FireInvoker at level 2.
            Model.Unit.PayGemsToUpgrade(p, content, now);
            Assert.Null(p.unit_upgrade);
            Assert.Equal(2, Model.Unit.FindUnit("FireInvoker", p).level);

            // One power-up and two minion level-ups leave power level 1 and Footman at 2; the
            // Archer then has no upgrade available.
            Model.Unit.LevelUpPowerup("FireInvoker", p, content);
            Model.Unit.LevelUpMinions("FireInvoker", p, content);
            Model.Unit.LevelUpMinions("FireInvoker", p, content);
            Assert.Equal(1, Model.Unit.FindUnit("FireInvoker", p).power_level);
            Assert.Equal(2, Model.Unit.FindUnit("Footman", p, true).level);
            Assert.False(Model.Unit.AnyUpgradeAvailable("Archer", p, content));
        }
    }
}
