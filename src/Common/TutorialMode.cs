/*
 * Runs the tutorial matches, one behaviour per EGameMode value. CreateGameStartInfo builds the
 * player configs through RankedMode's helpers. For human players, their saved unit levels are
 * swapped for fixed tutorial levels during that build and restored afterwards. It also applies the
 * per-tutorial stat modifiers and adjusts tier times. Start and the win checks mirror RankedMode,
 * but with tutorial-specific removals. Only a win changes the profile.
 */
using Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace Common
{
    internal class TutorialMode : GameMode
    {
        public EGameMode mode;

        /// <summary>
        /// Holds the factory of the player Start is currently setting up. CreatePlayerTowers reads
        /// it, so it has to be called in the same loop pass.
        /// </summary>
        private GameObjectFactory factory;
        
        /// <summary>
        /// Saved unit levels, so ChangeLevels can be undone by RestoreLevels.
        /// </summary>
        private struct Level
        {
            public int level;
            public int power;
            public int auto;
        }

        public EGameMode Mode
        {
            get
            {
                return this.mode;
            }
        }

        public TutorialMode(EGameMode mode)
        {
            this.mode = mode;
        }

        public void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
        {
            foreach (PlayerConfig playerConfig in info.playersConfig)
            {
                this.factory = new GameObjectFactory(simulation, playerConfig, ref objectIdCounter);
                GameObject leader = this.factory.Create(playerConfig.leader, 0, float.NaN);

                leader.SummonerComponent.playerId = leader.gameObjectId = playerConfig.connection.id;
                leader.SummonerComponent.player_public_id = playerConfig.profile.id;
                leader.SummonerComponent.factory = this.factory;

                MinionSpawnerComponent minionSpawnerComponent = leader.MinionSpawnerComponent;
                if (minionSpawnerComponent != null)
                {
                    minionSpawnerComponent.factory = this.factory;
                    minionSpawnerComponent.minion = playerConfig.minion;
                }
                switch (this.mode)
                {
                    // In Tutorial0 the leader is added without a minion spawner, after the factory
                    // and minion have already been set on it.
                    case EGameMode.Tutorial0:
                        if (minionSpawnerComponent != null)
                        {
                            leader.MinionSpawnerComponent = null;
                        }
                        break;
                }
                simulation.Add(leader);

                if (info.levelData != null)
                {
                    this.CreatePlayerTowers(simulation, info.levelData, playerConfig);
                }
            }
        }

        private void OverWriteTierTimes(Messages.PlayerConfig p)
        {
            // Tutorial0 needs at least four tiers: tiers 1 and 2 get times of 15 and 60, and tier
            // 3 gets the largest int.
            if (mode == EGameMode.Tutorial0)
            {
                p.tiers[1].time = 15;
                p.tiers[2].time = 60;
                p.tiers[3].time = int.MaxValue;
            }

            if (mode == EGameMode.Tutorial1)
            {
                // Tier 0 is left as is, and each later tier is cut to 85% and truncated. Example:
                // 30 becomes 25 (25.5 truncated).
                for (int i = 1; i < p.tiers.Count; i++)
                {
                    p.tiers[i].time = (int)(p.tiers[i].time * .85);
                }
            }
        }


        private void CreatePlayerTowers(Simulation simulation, LevelData levelData, PlayerConfig playerConfig)
        {
            // No towers in the three tutorial modes. Other modes use RankedMode's towers with the
            // current factory.
            switch (this.mode)
            {
                case EGameMode.Tutorial0:
                case EGameMode.Tutorial1:
                case EGameMode.Tutorial2:
                    break;
                default:
                    RankedMode.CreatePlayerTowers(simulation, levelData, playerConfig, factory);
                    break;
            }
        }
        public bool Finished(Simulation simulation)
        {
            IEnumerable<GameObject> leaders = simulation.GetObjectsByType(GameObjectType.Invoker);
            if (!leaders.Where(o => o.team == PlayerTeam.Red).Any())
            {
                return true;
            }
            if (!leaders.Where(o => o.team == PlayerTeam.Blue).Any())
            {
                return true;
            }
            foreach (GameObject leader in leaders)
            {
                if (leader.health <= 0f)
                {
                    return true;
                }
            }
            // Only Tutorial2 has a time limit. The other tutorials end only through a missing or
            // dead leader.
            return this.mode == EGameMode.Tutorial2 && simulation.GetFrame() > simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / Simulation.FRAME_TIME;
        }

        public PlayerTeam GetWinner(Simulation simulation)
        {
            if (this.HasWin(simulation, PlayerTeam.Red))
            {
                return PlayerTeam.Red;
            }
            if (this.HasWin(simulation, PlayerTeam.Blue))
            {
                return PlayerTeam.Blue;
            }
            return PlayerTeam.None;
        }

        private bool HasWin(Simulation simulation, PlayerTeam team)
        {
            GameObject leader = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team == team).FirstOrDefault();
            GameObject opposingLeader = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team != team).FirstOrDefault();
            if (opposingLeader == null)
            {
                return true;
            }
            if (leader == null)
            {
                return false;
            }
            return leader.ScoreComponent.GetScore() > opposingLeader.ScoreComponent.GetScore();
        }

        public LanePlayer CreateReplacementBot(Lanes.MetaContentParser metaContent, LanePlayer player)
        {
            return CreateBot(metaContent, player.GetId(), player.GetTeam());
        }

        public LanePlayer CreateBot(Lanes.MetaContentParser metaContent, int bot_id, PlayerTeam team)
        {
            // The seed is drawn unseeded, so bot behaviour differs between runs.
            Random random = new Random();
            switch (this.mode)
            {
                case EGameMode.Tutorial0:
                    return new BotFirstTutorial( metaContent, bot_id, team );
                case EGameMode.Tutorial1:
                    return new BotSecondTutorial(metaContent, bot_id, random.Next(0, 1000), team, 1);
                case EGameMode.Tutorial2:
                    return new BotTutorial(metaContent, bot_id, random.Next(0, 1000), team, 5);
            }
            // Any mode that is not a tutorial falls back to the generic Bot.
            return new Bot(metaContent, bot_id, random.Next(0, 1000), team, 5, false);
        }

        public GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, Lanes.MetaContentParser metacontent = null)
        {
            if (content == null)
            {
                content = ContentParser.Create();
            }
            if (metacontent == null)
            {
                metacontent = Lanes.MetaContentParser.Create();
            }
            GameStartInfo startInfo = new GameStartInfo();
            startInfo.levelData = metacontent.scenes[battleConfig.sceneId];

            foreach (var player in lanePlayers)
            {
                bool bot = player.IsBot();
                Army army = bot ? player.GetArmy() : this.GetPlayerArmy(player);

                // Tutorial0 keeps the army's order. The other modes shuffle hero slots 1 to 3.
                if (this.mode != EGameMode.Tutorial0)
                {
                    RankedMode.RandomizeArmy(random, army.heroes);
                }
                
                Dictionary<string, Level> savedLevels = null;
                // The finally block puts the human player's real unit levels back, even if
                // building the config throws.
                try
                {
                    if (!bot)
                        savedLevels = ChangeLevels(player, savedLevels);
                    PlayerConfig playerConfig = RankedMode.CreatePlayerConfig(player, army, random, content, metacontent, battleConfig, startInfo.levelData);
                    // The global key takes the form TUTORIAL{n}_MODIFIERS_BOT or _PLAYER. Example:
                    // Tutorial1 with a human reads TUTORIAL1_MODIFIERS_PLAYER.
                    List<StatModifier> modifiers = StatsComponent.ParseModifiers(Parameter.Split(metacontent.Globals.GetString(string.Format("TUTORIAL{0}_MODIFIERS_{1}", this.TutorialNumber, bot ? "BOT" : "PLAYER"))), false);
                    // The modifiers apply to every unit, plus the tower, minion and leader.
                    foreach (UnitDescription d in playerConfig.units.Union(new[] { playerConfig.tower, playerConfig.minion, playerConfig.leader }))
                        StatsComponent.Modify(modifiers, ref d.stats, d.stats, null);
                    this.OverWriteTierTimes(playerConfig);
                    startInfo.playersConfig.Add(playerConfig);
                }
                finally
                {
                    if (savedLevels != null)
                        RestoreLevels(player, savedLevels);
                }
            }

            startInfo.levelData = metacontent.scenes[battleConfig.sceneId];
            startInfo.globalParams = new List<string>(content.globals.Keys);
            startInfo.globalValues = new List<float>(content.globals.Values);
            return startInfo;
        }

        private Dictionary<string, Level> ChangeLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
        {
            // Tutorial0, 1 and 2 use levels 100, 101 and 102, and any other mode uses 1. These are
            // the levels that CreatePlayerConfig's level modifiers see.
            int level = 1;
            switch (this.mode)
            {
                case EGameMode.Tutorial0:
                    level = 100;
                    break;
                case EGameMode.Tutorial1:
                    level = 101;
                    break;
                case EGameMode.Tutorial2:
                    level = 102;
                    break;
            }
            originalLevels = new Dictionary<string, Level>();
            // Only units with a level above 0 are changed and saved, by name, with power and auto
            // levels set to 1.
            foreach (var u in player.GetProfile().units.Where(unit => unit.level > 0))
            {
                originalLevels[u.name] = new Level { level = u.level, power = u.power_level, auto = u.auto_level };
                u.level = level;
                u.power_level = 1;
                u.auto_level = 1;
            }
            return originalLevels;
        }

        private void RestoreLevels(LanePlayer player, Dictionary<string, Level> originalLevels)
        {
            // Restores only the units saved by name. Units added or renamed since then are left as
            // they are.
            foreach (var u in player.GetProfile().units.Where(u => originalLevels.ContainsKey(u.name)))
            {
                var originalLevel = originalLevels[u.name];
                u.level = originalLevel.level;
                u.power_level = originalLevel.power;
                u.auto_level = originalLevel.auto;
            }
        }

        private Army GetPlayerArmy(LanePlayer player)
        {
            return player.GetArmy();
        }

        internal int TutorialNumber
        {
            // Takes the last character of the enum name as a digit: Tutorial2 gives 2. A name that
            // does not end in a digit throws.
            get { return int.Parse(mode.ToString().Last().ToString()); }             
        }

        public void UpdateWinnerProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation)
        {
            // Rewards the bundle named for the next number. Example: Tutorial0 reads
            // TUTORIAL_1_BUNDLE.
            string tutorialBundleName = string.Format("TUTORIAL_{0}_BUNDLE", this.TutorialNumber + 1);
            try
            {
                var id = metaContent.Globals.GetString(tutorialBundleName);
                Bundle reward = metaContent.bundles[id];
                Model.Profile.Reward(reward, profile, metaContent);
                switch (mode)
                {
                    case EGameMode.Tutorial0:
                        profile.completed_tutorials.Add("FirstBattle");
                        break;
                    case EGameMode.Tutorial1:
                        profile.completed_tutorials.Add("SecondBattle");
                        break;
                    case EGameMode.Tutorial2:
                        profile.completed_tutorials.Add("ThirdBattle");
                        break;
                }
            }
            catch (Exception) { Logger.LogError(string.Format("TutorialMode, UpdateWinnerProfile: Error rewarding '{0}'", tutorialBundleName)); }
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);
        }

        /// <summary>
        /// Tutorials make no change to the profile on a loss or a draw, and never change ratings.
        /// </summary>
        public void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
        {
        }

        public void UpdateELO(PlayerProfileData winner, PlayerProfileData loser)
        {
        }

        public void UpdateDraftProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
        {
        }
    }
}
