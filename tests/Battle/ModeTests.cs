using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Messages;
using ServiceMessages;
using Xunit;
using GameObject = Common.GameObject;

namespace Lanes.Tests.Battle
{
    /// <summary>
    /// The game modes: how a battle starts and ends, who wins, and what the result does to the
    /// players' profiles.
    /// </summary>
    public class ModeTests
    {
        /// <summary>
        /// A player that is not a bot, so the tutorial sets its unit levels.
        /// </summary>
        class Human : LanePlayer
        {
            readonly PlayerProfileData profile = Bot.CreateProfile(7);
            readonly PlayerTeam team;

            public Human(PlayerTeam team, params string[] army)
            {
                this.team = team;
                profile.pub.id = "human";
                profile.armies.Add(Bot.CreateArmy(army.ToList()));
                profile.units.AddRange(army.Select(n => new ServiceMessages.Unit { name = n, level = 2, power_level = 2, auto_level = 1 }));
            }

            public int GetId() { return 1; }
            public PlayerTeam GetTeam() { return team; }
            public Army GetArmy() { return profile.armies[0]; }
            public PlayerProfileData GetProfile() { return profile; }
            public EGameMode GameMode() { return EGameMode.Tutorial0; }
            public PlayerCommand GetCommand(Simulation simulation) { return null; }
            public void Send(object message) { }
            public void Send(string type, params object[] parameters) { }
            public bool IsBot() { return false; }
        }

        static Simulation Start(GameMode mode, LanePlayer red, LanePlayer blue, string scene = "Arena")
        {
            Simulation sim = new Simulation(Arena.Info(mode, scene, red, blue), mode, true);
            sim.Start();
            return sim;
        }

        static void KillInvoker(Simulation sim, PlayerTeam team)
        {
            PlayerCommand kill = Arena.Command(1, GameButton.KillUnit);
            kill.objectId = Arena.Invoker(sim, team).gameObjectId;
            sim.InjectInput(kill);
        }

        static QuestProgress Quest(string id, string condition)
        {
            return new QuestProgress { id = id, stages = { new QuestStage { conditions = { new ConditionProgress { id = condition } } } } };
        }

        [Fact]
        public void RankedEndsWithTheLeaderAndMovesStarsRankStreakEloRewardsAndQuests()
        {
            RankedMode mode = new RankedMode();
            Bot red = Arena.Player(1, PlayerTeam.Red, "FireInvoker", "Knight"), blue = Arena.Player(2, PlayerTeam.Blue, "WaterInvoker", "Rogue");
            PlayerProfileData winner = red.GetProfile(), loser = blue.GetProfile();
            winner.quests.Add(Quest("q_win3", "c_win3"));
            winner.quests.Add(Quest("q_first_battle", "c_battle1"));
            loser.quests.Add(Quest("q_first_battle", "c_battle1"));
            Simulation sim = Start(mode, red, blue);
            new SimulationQuestTriggerListener(sim, new List<PlayerProfileData> { winner, loser }, Arena.Meta);
            Arena.Deploy(sim, 2, UnitType.Unit1, 1, 40);

            Assert.False(sim.Finished());
            KillInvoker(sim, PlayerTeam.Blue);
            Assert.Empty(sim.GetObjectsOfTeam(PlayerTeam.Blue));
            Assert.True(sim.Finished());
            Assert.Equal(PlayerTeam.Red, sim.GetWinner());
            sim.Step();
            Assert.Equal(1, winner.quests[1].stages[0].conditions[0].value);
            Assert.Equal(1, loser.quests[0].stages[0].conditions[0].value);

            winner.pub.rank = 10;
            winner.stars = 4;
            winner.pub.last_wins.AddRange(new[] { false, true, true });
            int gems = winner.gems;
            mode.UpdateWinnerProfile(winner, Arena.Meta, sim);
            Assert.Equal(9, winner.pub.rank);
            Assert.Equal(2, winner.stars);
            Assert.Equal(new[] { true, true, true }, winner.pub.last_wins);
            Assert.Equal(gems + 5, winner.gems);
            Assert.Equal(1, winner.quests[0].stages[0].conditions[0].value);

            loser.pub.rank = 11;
            loser.stars = 0;
            mode.UpdateLoserProfile(loser, Arena.Meta, sim);
            Assert.Equal(12, loser.pub.rank);
            Assert.Equal(4, loser.stars);
            Assert.Equal(new[] { false }, loser.pub.last_wins);

            winner.pub.elo = loser.pub.elo = 1200;
            mode.UpdateELO(winner, loser);
            Assert.Equal(1216, winner.pub.elo);
            Assert.Equal(1184, loser.pub.elo);
        }

        [Fact]
        public void RankedRunsOutOfTimeToTheBetterScoreAndADrawRewardsBoth()
        {
            RankedMode mode = new RankedMode();
            Bot red = Arena.Player(1, PlayerTeam.Red, "FireInvoker", "Knight"), blue = Arena.Player(2, PlayerTeam.Blue, "WaterInvoker", "Rogue");
            Simulation sim = Start(mode, red, blue);
            PlayerCommand kill = Arena.Command(1, GameButton.KillUnit);
            kill.objectId = sim.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Blue).First().gameObjectId;
            sim.InjectInput(kill);

            Arena.Run(sim, 180);
            Assert.False(sim.Finished());
            sim.Step();
            Assert.True(sim.Finished());
            Assert.True(Arena.Invoker(sim, PlayerTeam.Red).ScoreComponent.GetScore() > Arena.Invoker(sim, PlayerTeam.Blue).ScoreComponent.GetScore());
            Assert.Equal(PlayerTeam.Red, sim.GetWinner());

            int xp = blue.GetProfile().pub.xp, stars = blue.GetProfile().stars;
            mode.UpdateDraftProfile(blue.GetProfile(), Arena.Meta, sim);
            Assert.Equal(xp + 10, blue.GetProfile().pub.xp);
            Assert.Equal(stars, blue.GetProfile().stars);
        }

        [Fact]
        public void CasualAndChallengeOnlyCountForQuestsAndChallengeNotEvenThat()
        {
            foreach (EGameMode kind in new[] { EGameMode.Casual, EGameMode.Challenge })
            {
                GameMode mode = GameModeFactory.Create(kind);
                Assert.Equal(kind, mode.Mode);
                Assert.False(mode.Mode.UpdatesElo());
                Bot red = Arena.Player(1, PlayerTeam.Red, "FireInvoker", "Knight"), blue = Arena.Player(2, PlayerTeam.Blue, "WaterInvoker", "Rogue");
                PlayerProfileData profile = red.GetProfile();
                profile.quests.Add(Quest("q_win3", "c_win3"));
                Simulation sim = Start(mode, red, blue);
                KillInvoker(sim, PlayerTeam.Blue);
                int stars = profile.stars, gems = profile.gems;

                mode.UpdateWinnerProfile(profile, Arena.Meta, sim);
                Assert.Equal(stars, profile.stars);
                Assert.Equal(gems, profile.gems);
                Assert.Equal(kind == EGameMode.Casual ? 1 : 0, profile.quests[0].stages[0].conditions[0].value);
            }
        }

        /// <summary>
        /// Tutorial0: the scripted bot's army, no towers and no minions, the player's units at the
        /// tutorial level only while the battle is set up, no time limit, and the tutorial marked
        /// done with its reward for the winner.
        /// </summary>
        [Fact]
        public void TheFirstTutorialIsScriptedHasNoTimeLimitAndCompletesTheTutorial()
        {
            GameMode mode = GameModeFactory.Create(EGameMode.Tutorial0);
            Human human = new Human(PlayerTeam.Red, "FireInvoker", "Knight");
            LanePlayer bot = mode.CreateBot(Arena.Meta, 2, PlayerTeam.Blue);
            Assert.IsType<BotFirstTutorial>(bot);
            GameStartInfo info = Arena.Info(mode, "Arena", human, bot);
            PlayerConfig config = info.playersConfig[0];
            Assert.Equal(100, config.leader.level);
            Assert.Equal(2, human.GetProfile().units[0].level);
            Assert.Equal(new[] { "Tuto1BotInvoker", "Tuto1BotUnit1", "Tuto1BotUnit2" },
                new[] { info.playersConfig[1].leader.name }.Concat(info.playersConfig[1].units.Select(u => u.name)));
            Assert.Equal(new[] { 0, 15, 60, int.MaxValue }, config.tiers.Select(t => t.time));

            Simulation sim = new Simulation(info, mode, true);
            sim.Start();
            Assert.Empty(sim.GetObjectsByType(GameObjectType.Tower));
            Assert.True(sim.GetObjectsByType(GameObjectType.Invoker).All(o => o.MinionSpawnerComponent == null));
            Arena.Run(sim, 190);
            Assert.False(sim.Finished());
            KillInvoker(sim, PlayerTeam.Blue);
            Assert.True(sim.Finished());
            Assert.Equal(PlayerTeam.Red, sim.GetWinner());

            PlayerProfileData profile = human.GetProfile();
            int gems = profile.gems;
            mode.UpdateWinnerProfile(profile, Arena.Meta, sim);
            Assert.Contains("FirstBattle", profile.completed_tutorials);
            Assert.Equal(gems + 10, profile.gems);
        }

        [Fact]
        public void TheLaterTutorialsHaveTheirBotsTiersAndTimeLimit()
        {
            GameMode second = GameModeFactory.Create(EGameMode.Tutorial1);
            Assert.IsType<BotSecondTutorial>(second.CreateBot(Arena.Meta, 2, PlayerTeam.Blue));
            GameStartInfo info = Arena.Info(second, "Arena", new Human(PlayerTeam.Red, "FireInvoker", "Knight"), second.CreateBot(Arena.Meta, 2, PlayerTeam.Blue));
            Assert.Equal(new[] { 0, 25, 51, 76 }, info.playersConfig[0].tiers.Select(t => t.time));
            Assert.Equal("Tuto2BotInvoker", info.playersConfig[1].leader.name);

            GameMode third = GameModeFactory.Create(EGameMode.Tutorial2);
            LanePlayer bot = third.CreateBot(Arena.Meta, 2, PlayerTeam.Blue);
            Assert.IsType<BotTutorial>(bot);
            Simulation sim = Start(third, new Human(PlayerTeam.Red, "FireInvoker", "Knight"), bot);
            Assert.Equal("Vee", bot.GetProfile().pub.username);
            Arena.Run(sim, 180.04f);
            Assert.True(sim.Finished());
        }

        [Fact]
        public void ABotPowersUpTheUnitThatIsReadyAndDummyBotsWearAUnitAvatar()
        {
            Bot red = Arena.Player(1, PlayerTeam.Red, "FireInvoker", "Knight");
            Simulation sim = Start(new RankedMode(), red, Arena.Player(2, PlayerTeam.Blue, "WaterInvoker", "Golem"));
            GameObject knight = Arena.Deploy(sim, 1, UnitType.Unit1, 1, 0);
            Arena.Deploy(sim, 2, UnitType.Unit1, 1, 2);
            knight.AddModifiers(new[] { new StatModifier { field = "mvt_speed", flags = StatModifierFlags.Override } }, "Root", true);
            sim.Step();
            List<PlayerCommand> powerups = new List<PlayerCommand>();
            for (int frame = 0; frame < 20000 && powerups.Count < 5; frame++)
            {
                PlayerCommand command = red.GetCommand(sim);
                if (command != null && command.buttonId == GameButton.Powerup)
                {
                    powerups.Add(command);
                }
            }
            Assert.Equal(5, powerups.Count);
            Assert.True(powerups.All(c => c.key == (int)UnitType.Unit1 && c.playerId == 1));

            Assert.Contains(new DummyBot(Arena.Meta, 3, PlayerTeam.Blue).GetProfile().pub.avatar, Arena.Meta.unitsData.Keys);
        }
    }
}
