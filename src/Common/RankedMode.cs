/*
 * Sets up and scores ranked matches. StaticCreateGameStartInfo builds a GameStartInfo with one
 * PlayerConfig per player, then the bonus spawn schedule; Start turns that info into leaders and
 * towers in a Simulation. Finished and GetWinner then read the Invoker objects left in the
 * simulation. The Update*Profile and UpdateELO methods change the players' saved profiles
 * afterwards. Start must run before Finished, because Finished reads the frame limit that Start
 * computes.
 */
using Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace Common
{
    public class RankedMode : GameMode
    {
        /// <summary>
        /// Frame limit for the match. It stays 0 until Start sets it, so Finished reports the match
        /// over at once if called before Start.
        /// </summary>
        private float maxFrames;

        public virtual EGameMode Mode 
        {
            get 
            {
                return EGameMode.Ranked;
            }
        }

        public void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter)
        {
            // Turns the duration global from seconds into frames by dividing by the frame time.
            maxFrames = simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / Simulation.FRAME_TIME;

            foreach (PlayerConfig playerConfig in info.playersConfig)
            {
                // Each player gets a factory of its own, and it is kept on the leader's components
                // and used for that player's towers, so every object is built from that player's
                // config.
                GameObjectFactory factory = new GameObjectFactory(simulation, playerConfig, ref objectIdCounter);
                GameObject leader = factory.Create(playerConfig.leader, 0, float.NaN);

                // The leader's object id and playerId are both set to the player's connection id,
                // which ties the Invoker back to its connection.
                leader.SummonerComponent.playerId = leader.gameObjectId = playerConfig.connection.id;
                leader.SummonerComponent.player_public_id = playerConfig.profile.id;
                leader.SummonerComponent.factory = factory;

                MinionSpawnerComponent minionSpawnerComponent = leader.MinionSpawnerComponent;
                // A leader built without a MinionSpawnerComponent is added with no minion setup.
                if (minionSpawnerComponent != null)
                {
                    minionSpawnerComponent.factory = factory;
                    minionSpawnerComponent.minion = playerConfig.minion;
                }
                simulation.Add(leader);

                if(info.levelData != null)
                {
                    CreatePlayerTowers(simulation, info.levelData, playerConfig, factory);
                }


            }


        }
        
        /// <summary>
        /// Adds one tower, built from the player's tower description, at each level tower whose
        /// team number matches the player's team. Each tower is placed by that entry's lane and
        /// posx.
        /// </summary>
        public static void CreatePlayerTowers(Simulation simulation, LevelData levelData, PlayerConfig playerConfig, GameObjectFactory factory)
        {
            foreach (LevelTower tower in levelData.towers)
            {
                if (tower.team == (int) playerConfig.connection.team)
                {
                    GameObject gTower = factory.Create(playerConfig.tower, tower.lane, tower.posx);
                    simulation.Add(gTower);

                }
            }
        }

        public bool Finished(Simulation simulation)
        {
            return StaticFinished(simulation, maxFrames);
        }

        /// <summary>
        /// The match ends when any Invoker has health at or below zero, when either Red or Blue has
        /// no Invoker left, or when the frame passes maxFrames. An Invoker on any other team counts
        /// toward neither side.
        /// </summary>
        public static bool StaticFinished(Simulation simulation, float maxFrames)
        {
            int redLeaders = 0;
            int blueLeaders = 0;
            foreach (GameObject leader in simulation.GetObjectsByType(GameObjectType.Invoker))
            {
                if (leader.health <= 0f)
                {
                    return true;
                }
                if (leader.team == PlayerTeam.Red)
                {
                    redLeaders++;
                }
                else if (leader.team == PlayerTeam.Blue)
                {
                    blueLeaders++;
                }
            }
            return redLeaders == 0 || blueLeaders == 0 || simulation.GetFrame() > maxFrames;
        }

        /// <summary>
        /// Red is checked first. A tie in score gives None, because HasWin needs a strictly higher
        /// score.
        /// </summary>
        public PlayerTeam GetWinner(Simulation simulation)
        {
            if (RankedMode.HasWin(simulation, PlayerTeam.Red))
            {
                return PlayerTeam.Red;
            }
            if (RankedMode.HasWin(simulation, PlayerTeam.Blue))
            {
                return PlayerTeam.Blue;
            }
            return PlayerTeam.None;
        }

        /// <summary>
        /// The check for a missing opponent runs before the check for the team's own leader, so a
        /// team with no opposing Invoker wins. Otherwise the side with the strictly higher score
        /// wins, using the first Invoker found on each side.
        /// </summary>
        public static bool HasWin(Simulation simulation, PlayerTeam team)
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

        public LanePlayer CreateBot(Lanes.MetaContentParser metaContent, int bot_id, PlayerTeam team)
        {
            // An unseeded draw is added to bot_id, so the bot's army and decisions differ between
            // matches.
            Random random = new Random(bot_id + new Random().Next());
            return new Bot(metaContent, bot_id, random.Next(0, 1000), team, 10, false);
        }

        public LanePlayer CreateReplacementBot(Lanes.MetaContentParser metaContent, LanePlayer player)
        {
            // The seed is the replaced player's id plus an unseeded draw. The new bot is built
            // from the player it replaces.
            Random random = new Random(player.GetId() + new Random().Next());
            return new Bot(metaContent, random.Next(0, 1000), 10, player, false);
        }

        public virtual void UpdateWinnerProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation)
        {
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_WIN_REWARD")];
            Model.Profile.Reward(reward, profile, metaContent);
            // One star for a win, or two when the streak before this match is at least 2 and rank
            // is above 5. Example: last_wins [false, true, true] at rank 8 gives a streak of 2, so
            // count becomes 2.
            int count = 1;
            if (RankedMode.Streak(profile) >= 2 && profile.pub.rank > 5)
            {
                count++;
            }
            for (int i = 0; i < count; i++)
            {
                RankedMode.AddStar(profile, metaContent);
            }
            // The win is recorded after Streak has been read, so the streak counts only earlier
            // matches.
            this.UpdateLastWins(profile, true);
            QuestTrigger.OnFinish(simulation, profile, metaContent, true);
        }

        /// <summary>
        /// Counts consecutive trues from the end of last_wins and stops at the first false. An
        /// empty list gives 0.
        /// </summary>
        public static int Streak(PlayerProfileData profile)
        {
            int streak = 0;
            for (int i = profile.pub.last_wins.Count - 1; i >= 0; i--)
            {
                if (profile.pub.last_wins[i])
                {
                    streak++;
                }
                else
                {
                    break;
                }
            }
            return streak;
        }

        /// <summary>
        /// Keeps only the three most recent results, so Streak can never exceed 3.
        /// </summary>
        private void UpdateLastWins(PlayerProfileData profile, bool victory)
        {
            profile.pub.last_wins.Add(victory);
            if (profile.pub.last_wins.Count > 3)
            {
                profile.pub.last_wins.RemoveAt(0);
            }
        }

        /// <summary>
        /// A lower rank number is a better rank, and rank 0 earns no stars. Example: rank 10 whose
        /// rankStars entry allows 3 stars, with 3 stars held, goes to 4, which is more than 3. It
        /// resets to 1 star at rank 9 and unlocks the rank 9 reward.
        /// </summary>
        private static void AddStar(PlayerProfileData profile, Lanes.MetaContentParser metaContent)
        {
            if (profile.pub.rank == 0)
            {
                return;
            }
            profile.stars++;
            if (profile.stars > metaContent.rankStars[profile.pub.rank.ToString()].stars)
            {
                profile.stars = 1;
                profile.pub.rank--;
                Model.Rank.UnlockReward(profile, metaContent, profile.pub.rank);
            }
        }

        public virtual void UpdateLoserProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation)
        {
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_LOSE_REWARD")];
            Model.Profile.Reward(reward, profile, metaContent);
            // Only ranks 1 to 19 lose stars. Example: rank 12 with 0 stars drops to -1, so the
            // player moves to rank 13 with that rank's full star count.
            if (profile.pub.rank < 20 && profile.pub.rank > 0)
            {
                profile.stars--;
                if (profile.stars < 0)
                {
                    profile.pub.rank++;
                    profile.stars = metaContent.rankStars[profile.pub.rank.ToString()].stars;
                }
            }
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
            this.UpdateLastWins(profile, false);
        }

        /// <summary>
        /// A draw gives a reward and fires the quest trigger, but leaves stars, rank and last_wins
        /// alone, so a draw neither breaks nor extends a streak.
        /// </summary>
        public virtual void UpdateDraftProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation)
        {
            Bundle reward = metaContent.bundles[metaContent.Globals.GetString("BATTLE_DRAW_REWARD")];
            Model.Profile.Reward(reward, profile, metaContent);
            QuestTrigger.OnFinish(simulation, profile, metaContent, false);
        }

        /// <summary>
        /// When one profile is missing, the other side is rated against a 1200 opponent whose new
        /// rating is thrown away. Example: a winner at 1300 expects about 0.64, so it gains about
        /// 32 × 0.36 ≈ 11.5.
        /// </summary>
        public void UpdateELO(PlayerProfileData winner, PlayerProfileData loser)
        {
            if (winner != null && loser != null)
            {
                RankedMode.ComputeELO(winner.pub.elo, loser.pub.elo, 1.0, 0.0, out winner.pub.elo, out loser.pub.elo);
                return;
            }
            if (winner != null)
            {
                double discardedElo;
                RankedMode.ComputeELO(winner.pub.elo, 1200.0, 1.0, 0.0, out winner.pub.elo, out discardedElo);
                return;
            }
            if (loser != null)
            {
                double discardedElo;
                RankedMode.ComputeELO(1200.0, loser.pub.elo, 1.0, 0.0, out discardedElo, out loser.pub.elo);
            }
        }


        /// <summary>
        /// Standard Elo. expectedA is A's expected score. The K factor is 32 up to 2100, 24 up to 2400,
        /// and 16 above. For example, 1200 beating 1200 gives an expected 0.5, so A goes to 1216
        /// and B to 1184.
        /// </summary>
        public static void ComputeELO(double eloA, double eloB, double scoreA, double scoreB, out double newEloA, out double newEloB)
        {
            // A higher score gives 1, a lower one 0, and equal scores 0.5.
            double resultA = (scoreA <= scoreB) ? ((scoreA >= scoreB) ? 0.5 : 0.0) : 1.0;
            double resultB = 1.0 - resultA;
            double expectedA = 1.0 / (1.0 + Math.Pow(10.0, (eloB - eloA) / 400.0));
            // The K factor includes its upper bound: exactly 2100 still uses 32 and exactly 2400
            // uses 24.
            int kFactorA = (eloA <= 2400.0) ? ((eloA <= 2100.0) ? 32 : 24) : 16;
            int kFactorB = (eloB <= 2400.0) ? ((eloB <= 2100.0) ? 32 : 24) : 16;
            newEloA = eloA + kFactorA * (resultA - expectedA);
            // 1 - expectedA is B's expected score. Each side uses its own K factor, so the two
            // changes cancel out only when both K factors match.
            newEloB = eloB + kFactorB * (resultB - (1.0 - expectedA));
        }

        public GameStartInfo CreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, Lanes.MetaContentParser metacontent = null)
        {
            return StaticCreateGameStartInfo(random, battleConfig, lanePlayers, content, metacontent);
        }

        public static GameStartInfo StaticCreateGameStartInfo(Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, Lanes.MetaContentParser metacontent = null)
        {

            // A null content or metacontent is replaced by a freshly created parser.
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
                Army original = player.GetArmy();
                // The shuffle works on the copy that Copy returns, not on the army object GetArmy
                // returned.
                Army army = original.Copy();

                RankedMode.RandomizeArmy(random, army.heroes);

                PlayerConfig config = CreatePlayerConfig(player, army, random, content, metacontent, battleConfig, startInfo.levelData);

                startInfo.playersConfig.Add(config);
            }

            // The Keys and Values of one unmodified dictionary enumerate in the same order, so the
            // two lists line up by index.
            startInfo.globalParams = new List<string>(content.globals.Keys);
            startInfo.globalValues = new List<float>(content.globals.Values);

            // Has to run after levelData is set, because AddBonuses reads the scene's bonus
            // parameters, pool and spawn times.
            RankedMode.AddBonuses(content, startInfo);

            return startInfo;
        }

        /// <summary>
        /// Shuffles only hero slots 1 to 3. Slot 0, the leader, and any slot from 4 on keep their
        /// places. An army of fewer than four heroes is left unchanged.
        /// </summary>
        public static void RandomizeArmy(Random random, List<string> heroes)
        {
            if (heroes.Count < 4)
            {
                return;
            }
            var randomUnits = heroes.Skip(1).Take(3)
                .OrderBy(u => random.Next()).ToArray();
            
            for(var i = 0; i < randomUnits.Length; i++)
            {
                heroes[i + 1] = randomUnits[i];
            }
        }

        public static void AddBonuses(ContentParser content, GameStartInfo info)
        {
            bool anyBonus = Parameter.ParseBool(info.levelData.bonusParameters, "anyBonus", false);
            bool anyPickup = Parameter.ParseBool(info.levelData.bonusParameters, "anyPickup", false);
            bool anyControl = Parameter.ParseBool(info.levelData.bonusParameters, "anyControl", false);
            bool anyBreak = Parameter.ParseBool(info.levelData.bonusParameters, "anyBreak", false);
            float deviation = Parameter.ParseFloat(info.levelData.bonusParameters, "deviation", 0f);
            bool uniformFist = Parameter.ParseBool(info.levelData.bonusParameters, "uniformFist", false);
            float anticipationFactor = Parameter.ParseFloat(info.levelData.bonusParameters, "anticipationFactor", 1f);
            float hpFactor = Parameter.ParseFloat(info.levelData.bonusParameters, "hpFactor", 1f);
            // A unit qualifies only if it has the Bonus flag, and also either anyBonus is set, one
            // of its category flags (Pickup, ControlBonus or BreakBonus) is set and enabled, or
            // its name is in the scene's bonusPool.
            var bonusUnits = from kv in content.units select kv.Value into u where (u.type & GameObjectType.Bonus) != GameObjectType.None 
                && (anyBonus || (anyPickup && (u.type & GameObjectType.Pickup) != GameObjectType.None) 
                || (anyControl && (u.type & GameObjectType.ControlBonus) != GameObjectType.None) 
                || (anyBreak && (u.type & GameObjectType.BreakBonus) != GameObjectType.None) 
                || info.levelData.bonusPool.Contains(u.name)) select u;
            // Bonus picks come from this Random, not from the random passed to the start-info
            // builder.
            System.Random rnd = new System.Random();
            var count = bonusUnits.Count();
            // With no qualifying unit, no bonus tasks are scheduled.
            if (count > 0)
            {
                foreach (float time in info.levelData.bonusSpawnTimes)
                {
                    SpawnBonusTask bonusTask = new SpawnBonusTask
                    {
                        description = bonusUnits.ElementAt(rnd.Next() % count).Copy(),
                        originalTime = time
                    };
                    bonusTask.description.stats.charge *= anticipationFactor;
                    bonusTask.description.stats.hp = (int)(bonusTask.description.stats.hp * hpFactor);
                    // The countdown starts early by the scaled charge. Example: time 60, charge 4
                    // and anticipationFactor 1.5 give a charge of 6 and a timeLeft of 54.
                    bonusTask.timeLeft = time - bonusTask.description.stats.charge;
                    bonusTask.normalDist = !uniformFist;
                    bonusTask.deviation = deviation;
                    info.spawnBonusTasks.Add(bonusTask);
                }
            }
        }

        /// <summary>
        /// Copies the base description and overrides type and unitType only when they are not None.
        /// It then applies level modifiers from the first profile entry with that name, or passes
        /// null when the profile has none.
        /// </summary>
        private static UnitDescription UnitDescription(ContentParser content, string name, List<ServiceMessages.Unit> profileList, GameObjectType objectType = GameObjectType.None, UnitType unitType = UnitType.None)
        {
            UnitDescription unitDescription = content.units[name].Copy();
            if (objectType != GameObjectType.None)
            {
                unitDescription.type = objectType;
            }
            if (unitType != UnitType.None)
            {
                unitDescription.unitType = unitType;
            }
            content.ApplyLevelModifiers(profileList.Where(u => 
                u.name == name).FirstOrDefault(), unitDescription);
            return unitDescription;
        }

        public static PlayerConfig CreatePlayerConfig(LanePlayer player, Army army, Random random, ContentParser content, Lanes.MetaContentParser metaContent, BattleConfig battleConfig, Messages.LevelData levelData)
        {
            PlayerConfig playerConfig = new PlayerConfig();

            playerConfig.connection = new PlayerConnectionData();
            playerConfig.profile = player.GetProfile().pub.Copy();

            playerConfig.connection.id = player.GetId();
            playerConfig.connection.team = player.GetTeam();

            ServiceMessages.PlayerProfileData originalProfile = player.GetProfile();

            // Hero 0 becomes the leader as an Invoker. Each later hero j is parsed as UnitType
            // "Unit" + j, so j = 2 needs a Unit2 member, or Enum.Parse throws.
            playerConfig.leader = UnitDescription(content, army.heroes[0], originalProfile.units, GameObjectType.Invoker, UnitType.Invoker);
            for (int j = 1; j < army.heroes.Count; j++)
            {
                UnitDescription description = UnitDescription(content, army.heroes[j], originalProfile.units, GameObjectType.Unit, (UnitType)Enum.Parse(typeof(UnitType), "Unit" + j));
                playerConfig.units.Add(description);
            }
            // Totem data is looked up by the leader's unit name, so every leader needs an entry in
            // totems.
            Lanes.MetaContentParser.TotemData totemData = metaContent.totems[playerConfig.leader.name];
            playerConfig.minionSpawnInit = new MinionSpawnInitialize();
            playerConfig.minionSpawnInit.startingAutoCooldown = totemData.minionSpawnInit.startingAutoCooldown;
            playerConfig.minionSpawnInit.startingPoolAmount = totemData.minionSpawnInit.startingPoolAmount;
            // Requires a spawn entry in the level for the player's team number.
            playerConfig.minionSpawnInit.startingLane = levelData.spawn.Find(s => s.team == (int)player.GetTeam()).lane;

            playerConfig.tower = UnitDescription(content, totemData.tower, originalProfile.totem_units, GameObjectType.Tower, UnitType.None);
            playerConfig.minion = UnitDescription(content, totemData.minion, originalProfile.totem_units, GameObjectType.Minion, UnitType.None);

            // One copy of each content tier, with minion pool cooldown, size and step taken from
            // the totem arrays at the same index. Those arrays need at least as many entries as
            // content.tiers.
            for (int k = 0; k < content.tiers.Count; k++)
            {
                int poolSize = (k >= content.tiers.Count) ? 5 : totemData.poolSize[k];
                int poolStep = (k >= content.tiers.Count) ? 5 : totemData.poolStep[k];
                float poolCooldown = (k >= content.tiers.Count) ? 5f : totemData.poolCooldown[k];
                Tier tier = content.tiers[k].Copy();
                tier.spawnMinionPoolCooldown = poolCooldown;
                tier.spawnMinionPoolSize = poolSize;
                tier.spawnMinionPoolStep = poolStep;

                playerConfig.tiers.Add(tier);
            }
            return playerConfig;
        }
    }
}
