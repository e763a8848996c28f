/*
 * Runs the training game modes: setup differs by EGameMode value, while timing, win checks and
 * start info are handed to RankedMode. Start builds each player's summoner with a per-player
 * GameObjectFactory, scales its damage down in some modes, removes minion spawning in Training0 to
 * Training2, then places towers by mode. The factory field is replaced for each player and read by
 * CreatePlayerTowers, so towers must be created in the same loop step. Finished uses maxFrames,
 * which only Start sets, so Start has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace Common
{
    class TrainingMode : GameMode
    {
        private EGameMode mode;
        private GameObjectFactory factory;

        private float maxFrames;
        public TrainingMode(EGameMode mode)
        {
            this.mode = mode;
        }

        public EGameMode Mode
        {
            get { return mode; }
        }

        public void Start(Simulation simulation, Messages.GameStartInfo info)
        {
            var idCounter = new GameObjectIdCounter();

            // Converts the duration limit to a frame count at 0.04 seconds per frame, so 300
            // seconds gives 7500 frames.
            maxFrames = simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / 0.04f;

            foreach (var playerConfig in info.playersConfig)
            {
                // The one idCounter is passed by reference to every player's factory.
                factory = new GameObjectFactory(simulation, playerConfig, ref idCounter);
                var summoner = factory.Create(playerConfig.leader, 0, float.NaN);
                summoner.SummonerComponent.playerId = summoner.gameObjectId = playerConfig.connection.id;
                summoner.SummonerComponent.player_public_id = playerConfig.profile.id;
                summoner.SummonerComponent.factory = factory;

                // Training0 and Training3 quarter the summoner's dps and Training1 and Training4
                // halve it, so 40 becomes 10 or 20; Training2 and other modes keep it.
                if (mode == EGameMode.Training0 || mode == EGameMode.Training3)
                {
                    var stats = summoner.Stats;
                    stats.dps /= 4;
                    summoner.StatsComponent.SetStats(stats);
                }
                else if (mode == EGameMode.Training1 || mode == EGameMode.Training4)
                {
                    var stats = summoner.Stats;
                    stats.dps /= 2;
                    summoner.StatsComponent.SetStats(stats);
                }

                // The spawner gets this player's factory before spawning is removed, so the modes
                // that keep spawning create minions with it.
                var minionSpawner = summoner.MinionSpawnerComponent;
                if (minionSpawner != null)
                {
                    minionSpawner.factory = factory;
                }

                //stop minion spawning
                if (mode == EGameMode.Training0 || mode == EGameMode.Training1 || mode == EGameMode.Training2)
                {
                    if (minionSpawner != null)
                    {
                        summoner.MinionSpawnerComponent = null;
                    }
                }
                
                simulation.Add(summoner);

                //if have towers, create them
                if (info.levelData != null)
                {
                    CreatePlayerTowers(simulation, info.levelData, playerConfig);    
                }
                
            }
        }

        /// <summary>
        /// Chooses which of the player's own towers, filtered by team, to build: none in Training0
        /// and Training3, one in Training1 and Training2 (index 0 for Red, index 1 for any other
        /// team), the first two in Training4, and the ranked layout otherwise. Indexing throws if
        /// the team's list is shorter than that.
        /// </summary>
        private void CreatePlayerTowers(Simulation simulation, Messages.LevelData levelData, Messages.PlayerConfig playerConfig)
        {
            var playerTowers = levelData.towers.Where(t => t.team == (int) playerConfig.connection.team).ToList();
            if (mode == EGameMode.Training0 || mode == EGameMode.Training3)
            {
                //Do nothing
            }
            else if (mode == EGameMode.Training1)
            {
                if (playerConfig.connection.team == PlayerTeam.Red)
                {
                    CreateTower(playerTowers[0], simulation, factory, playerConfig);
                }
                else
                {
                    CreateTower(playerTowers[1], simulation, factory, playerConfig);
                }


            }
            else if (mode == EGameMode.Training4)
            {
                CreateTower(playerTowers[0], simulation, factory, playerConfig);
                CreateTower(playerTowers[1], simulation, factory, playerConfig);
            }
            else if (mode == EGameMode.Training2)
            {
                if (playerConfig.connection.team == PlayerTeam.Red)
                {
                    CreateTower(playerTowers[0], simulation, factory, playerConfig);
                }
                else
                {
                    CreateTower(playerTowers[1], simulation, factory, playerConfig);
                }
            }
            else
            {
                RankedMode.CreatePlayerTowers(simulation, levelData, playerConfig, factory);
            }
        }

        private void CreateTower(Messages.LevelTower tower, Simulation simulation, GameObjectFactory factory, Messages.PlayerConfig playerConfig)
        {
            // Centres and scales the level position: 0 gives -100, 0.5 gives 0 and 1 gives 100.
            var posx = (tower.posx - 0.5f) * 200f;
            // Every tower uses the player's first tower type, whatever the level entry.
            simulation.Add(factory.Create(playerConfig.towers[0], tower.lane, posx));
        }

        public bool Finished(Simulation simulation)
        {
            return RankedMode.StaticFinished(simulation, this.maxFrames);
        }

        public Messages.GameStartInfo CreateGameStartInfo(List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null)
        {
            return RankedMode.StaticCreateGameStartInfo(lanePlayers, content, metacontent);
        }

        /// <summary>
        /// Red is checked first, so Red is returned if both teams meet the win check; None means
        /// neither has won.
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

        public LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, PlayerTeam team)
        {
            // The seed from a fresh Random lies between 0 and 999; the bot gets skill 3, and its
            // last flag is true in exactly the modes that remove minion spawning.
            var random = new System.Random();
            return new Bot(metaContent, bot_id, random.Next(0, 1000), team, 3, mode == EGameMode.Training0 || mode == EGameMode.Training1 || mode == EGameMode.Training2);
        }

        /// <summary>
        /// This and the next three update methods make no change, so training games leave profiles
        /// and ratings as they were.
        /// </summary>
        public void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation)
        {
            
        }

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
