/*
 * Tests whole battles and core lane rules of the simulation. Two bots play a ranked game to a
 * winner on shipped content. A server and a client fed the server's serialized commands 15 frames
 * late must end in the same state. A battle restored from a mid-game snapshot, replaying recorded
 * inputs, must match the original. The remaining tests use a duel from Arena to check hero
 * deployment and respawn, kill rewards, projectile timing, Shield Bash, minion tiers and mana.
 * Every bot loop injects each bot's command for the current frame before Step advances one frame.
 */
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
    public class SimulationTests
    {
        /// <summary>
        /// The first entry of each army is the invoker; the rest are its heroes, used by the
        /// multi-frame tests.
        /// </summary>
        static readonly string[] RedArmy = { "FireInvoker", "Knight", "Archer", "Priest", "Dragon" };
        static readonly string[] BlueArmy = { "WaterInvoker", "Golem", "Rogue", "Necromancer", "Trapper" };

        [Fact]
        public void TwoBotsPlayARankedBattleOnTheShippedContentToAWinner()
        {
            RankedMode mode = new RankedMode();
            List<LanePlayer> bots = new List<LanePlayer> { mode.CreateBot(Arena.Meta, 1, PlayerTeam.Red), mode.CreateBot(Arena.Meta, 2, PlayerTeam.Blue) };
            // A fixed seed of 5 gives the game start info the same random choices on every run.
            GameStartInfo info = mode.CreateGameStartInfo(new Random(5), new BattleConfig { sceneId = "Battle_castles" }, bots, Arena.Content, Arena.Meta);
            // Created with true like the server below. The client in the rewind test is created
            // without it.
            Simulation sim = new Simulation(info, mode, true);
            List<GameButton> commands = new List<GameButton>();
            int terminated = 0;
            sim.OnServerCommand += c => commands.Add(c.buttonId);
            // Counts Terminated events; the battle must raise exactly one.
            sim.OnEvent += (s, e) => terminated += e.type == "Terminated" ? 1 : 0;
            sim.Start();

            while (!sim.Finished())
            {
                foreach (LanePlayer bot in bots)
                {
                    PlayerCommand command = bot.GetCommand(sim);
                    if (command != null)
                    {
                        sim.InjectInput(command);
                    }
                }
                sim.Step();
            }

            PlayerTeam winner = sim.GetWinner();
            Assert.NotEqual(PlayerTeam.None, winner);
            Assert.Equal(1, terminated);
            Assert.Contains(GameButton.SpawnUnit, commands);
            Assert.Contains(GameButton.ServerCreateMinion, commands);
            GameObject loser = sim.GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(o => o.team != winner);
            // Either the loser's invoker no longer exists, or it has no health left, or it scores
            // below the winner's invoker.
            Assert.True(loser == null || loser.health <= 0 ||
                Arena.Invoker(sim, winner).ScoreComponent.GetScore() > loser.ScoreComponent.GetScore());
        }

        /// <summary>
        /// The client gets the start info and every server command over the wire, 15 frames late, and
        /// applies them as GameManager does; rewinding makes it end in the server's exact state.
        /// </summary>
        [Fact]
        public void AClientGettingTheServersCommandsLateRewindsToTheServersState()
        {
            RankedMode mode = new RankedMode();
            List<LanePlayer> bots = new List<LanePlayer> { Arena.Player(1, PlayerTeam.Red, RedArmy), Arena.Player(2, PlayerTeam.Blue, BlueArmy) };
            GameStartInfo info = Arena.Info(mode, "Arena", bots.ToArray());
            Simulation server = new Simulation(info, mode, true);
            List<PlayerCommand> sent = new List<PlayerCommand>();
            // Every server command is serialized and parsed back before it is queued, so the
            // client only gets what survives the wire.
            server.OnServerCommand += c => sent.Add(RoundTrip(c));
            server.Start();

            Message wire = Message.Create("GameStartInfo");
            info.Serialize(wire);
            GameStartInfo received = new GameStartInfo();
            received.ParseFromMessage(wire);
            // The client is built from the parsed start info, with its own mode instance and
            // without the server flag.
            Simulation client = new Simulation(received, new RankedMode());
            client.Start();

            const int frames = 1500, delay = 15;
            // The loop runs until the client reaches 1500 frames.
            while (client.GetFrame() < frames)
            {
                // The server stops producing at 1500 frames while the client catches up.
                if (server.GetFrame() < frames)
                {
                    foreach (LanePlayer bot in bots)
                    {
                        PlayerCommand command = bot.GetCommand(server);
                        if (command != null)
                        {
                            server.InjectInput(command);
                        }
                    }
                    server.Step();
                }
                // Delivers each command once the client is 15 frames past it. For example, a
                // command from frame 100 is applied when the client reaches frame 115. ToList
                // takes a copy first, because removing from sent while enumerating it would throw.
                foreach (PlayerCommand command in sent.Where(c => c.frame + delay <= client.GetFrame()).ToList())
                {
                    sent.Remove(command);
                    Apply(client, command);
                }
                // The client has already stepped past each command's frame when it gets it, which
                // is why Apply has to rewind.
                client.Step();
            }
            // Commands from the last frames before 1500 are still queued when the loop ends, such
            // as one from frame 1490 due at 1505, so they are applied here.
            sent.Where(c => c.frame < frames).ToList().ForEach(c => Apply(client, c));

            Assert.True(server.GetObjects().Count() > 10);
            // The two states are compared through Arena.Wire, not by reference.
            Assert.Equal(Arena.Wire(server.GetState()), Arena.Wire(client.GetState()));
        }

        /// <summary>
        /// Serializes a command into a new message and parses it into a fresh PlayerCommand, giving
        /// what a receiver would read.
        /// </summary>
        static PlayerCommand RoundTrip(PlayerCommand command)
        {
            Message message = Message.Create("ServerCreateCommand");
            command.Serialize(message);
            PlayerCommand ret = new PlayerCommand();
            ret.ParseFromMessage(message);
            return ret;
        }

        /// <summary>
        /// Every command is injected. Spawn commands also go through RewindAndSpawnUnit and kills
        /// through RewindAndKillUnit; any other button is only injected.
        /// </summary>
        static void Apply(Simulation client, PlayerCommand command)
        {
            client.InjectInput(command);
            switch (command.buttonId)
            {
                case GameButton.SpawnUnit:
                case GameButton.SpawnUnitFromPowerUp:
                case GameButton.ServerCreateMinion:
                case GameButton.ServerSpawnBonus:
                    client.RewindAndSpawnUnit(command);
                    break;
                case GameButton.KillUnit:
                    client.RewindAndKillUnit(command);
                    break;
            }
        }

        [Fact]
        public void ABattleRestoredFromItsStartInfoAndStatePlaysOnLikeTheOriginal()
        {
            RankedMode mode = new RankedMode();
            List<LanePlayer> bots = new List<LanePlayer> { Arena.Player(1, PlayerTeam.Red, RedArmy), Arena.Player(2, PlayerTeam.Blue, BlueArmy) };
            GameStartInfo info = Arena.Info(mode, "Arena", bots.ToArray());
            Simulation original = new Simulation(info, mode, true);
            original.Start();
            List<PlayerCommand> inputs = new List<PlayerCommand>();
            GameStateRestore restore = null;
            while (original.GetFrame() < 2500)
            {
                // The snapshot is taken at the start of frame 1200, before the bots act. The
                // inputs for frame 1200 are therefore in the recorded list and are replayed after
                // the restore.
                if (original.GetFrame() == 1200)
                {
                    restore = new GameStateRestore { startInfo = info, state = original.GetState() };
                }
                foreach (LanePlayer bot in bots)
                {
                    PlayerCommand command = bot.GetCommand(original);
                    if (command != null)
                    {
                        original.InjectInput(command);
                        // Each injected command is kept so the restored battle can be given the
                        // same inputs; they are matched later by their frame field.
                        inputs.Add(command);
                    }
                }
                original.Step();
            }

            Message wire = Message.Create("GameStateRestore");
            restore.Serialize(wire);
            GameStateRestore received = new GameStateRestore();
            received.ParseFromMessage(wire);
            Simulation restored = new Simulation(received.startInfo, new RankedMode(), true);
            restored.Start();
            // The restored simulation is started first, then ServerGameRestore moves it to the
            // snapshot's frame 1200.
            restored.ServerGameRestore(received);
            Assert.Equal(1200, restored.GetFrame());
            while (restored.GetFrame() < 2500)
            {
                // Only inputs stamped with the current frame are injected, so those recorded
                // before 1200 are never replayed.
                inputs.Where(c => c.frame == restored.GetFrame()).ToList().ForEach(restored.InjectInput);
                restored.Step();
            }

            Assert.Equal(Arena.Wire(original.GetState()), Arena.Wire(restored.GetState()));
        }

        [Fact]
        public void HeroesDeployByTierOnePerTypeAndRespawnAfterTheirCooldown()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Knight", "Archer" }, new[] { "WaterInvoker", "Golem" });
            List<PlayerCommand> spawns = new List<PlayerCommand>();
            sim.OnServerCommand += c => spawns.Add(c);
            // Counts red units of one hero type.
            Func<UnitType, int> count = t => sim.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Count(o => o.unitType == t);

            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit2, 1));
            // At the start, Unit2 is refused.
            Assert.Equal(0, count(UnitType.Unit2));

            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit1, 1));
            // A second Unit1 request, this time for lane 0, is refused while the first Knight
            // lives. The Knight stays the only red unit, on lane 1.
            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit1, 0));
            GameObject knight = sim.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Single();
            Assert.Equal(1, knight.lane);
            Assert.Equal(-60f, knight.posx);
            // The accepted deploy produced exactly one server command, carrying the Knight's
            // object id and unit name.
            PlayerCommand spawn = spawns.Single();
            Assert.Equal(GameButton.SpawnUnit, spawn.buttonId);
            Assert.Equal(knight.gameObjectId, spawn.objectId);
            Assert.Equal("Knight", spawn.unit);
            // Walking on frame after frame is one walk.
            Arena.View view = Arena.View.On(knight);
            Arena.Run(sim, 1);
            Assert.Single(view.events, e => e.type == ViewEventArgs.VIEW_WALK);

            // A KillUnit command sent by player 2 removes the red Knight.
            PlayerCommand kill = Arena.Command(2, GameButton.KillUnit);
            kill.objectId = knight.gameObjectId;
            sim.InjectInput(kill);
            SummonerComponent summoner = Arena.Invoker(sim, PlayerTeam.Red).SummonerComponent;
            // The Knight's death starts a 10 second cooldown on red's Unit1.
            Assert.Equal(10f, summoner.GetCooldown(UnitType.Unit1));
            Arena.Run(sim, 5);
            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit1, 0));
            // Five seconds in, the cooldown still blocks the redeploy.
            Assert.Equal(0, count(UnitType.Unit1));

            // 32 seconds after the start, red is at tier 1, and both Unit1 and Unit2 can be
            // deployed.
            Arena.Run(sim, 26);
            Assert.Equal(1, Arena.Invoker(sim, PlayerTeam.Red).TierComponent.GetCurrentTier());
            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit1, 0));
            sim.InjectInput(Arena.Command(1, GameButton.SpawnUnit, (int)UnitType.Unit2, 0));
            Assert.Equal(1, count(UnitType.Unit1));
            Assert.Equal(1, count(UnitType.Unit2));
        }

        [Fact]
        public void AHeroKilledInAFightRewardsTheKillersInvokerAndHurtsItsOwn()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Dragon" }, new[] { "WaterInvoker", "Rogue" });
            // The Dragon at -2 and the Rogue at 2 fight without further input.
            GameObject dragon = Arena.Deploy(sim, 1, UnitType.Unit1, 1, -2);
            GameObject rogue = Arena.Deploy(sim, 2, UnitType.Unit1, 1, 2);
            SimulationEvent death = null;
            // Keeps only the first UnitDestroyed event that targets a Unit; ?? stops later events
            // from replacing it.
            sim.OnEvent += (s, e) => death = death ?? (e.type == "UnitDestroyed" && e.target.type == GameObjectType.Unit ? e : null);
            GameObject red = Arena.Invoker(sim, PlayerTeam.Red), blue = Arena.Invoker(sim, PlayerTeam.Blue);
            float blueHealth = blue.health;

            Assert.True(Arena.RunUntil(sim, () => death != null, 15));

            Assert.Same(rogue, death.target);
            Assert.Same(dragon, death.attacker);
            // The expected score is 30 plus the truncated 0.02 × 3000 × 0.1, as written in the
            // test.
            Assert.Equal(30 + (int)(0.02f * 3000 * 0.1f), red.ScoreComponent.GetScore());
            // Blue's invoker loses 0.02 × 3000, or 60 health, to one decimal.
            Assert.Equal(blueHealth - 0.02f * 3000, blue.health, 1);
            Assert.True(blue.SummonerComponent.HasCooldown(UnitType.Unit1));
            // The dead Rogue ends up in the simulation's pool.
            Assert.Contains(rogue, sim.GetPool());
        }

        [Fact]
        public void AProjectileHitsWhenItArrivesNotWhenItIsShot()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Archer" }, new[] { "WaterInvoker", "Golem" });
            GameObject archer = Arena.Deploy(sim, 1, UnitType.Unit1, 1, -10);
            GameObject golem = Arena.Deploy(sim, 2, UnitType.Unit1, 1, 0);
            // Roots the Golem with a factor of -1 on mvt_speed, rather than with the shared
            // override modifier.
            golem.AddModifiers(new[] { new StatModifier { field = "mvt_speed", factor = -1 } }, "Root", true);
            Arena.View view = Arena.View.On(archer);

            // When the projectile first appears, the Golem still has its full 2500 health.
            Assert.True(Arena.RunUntil(sim, () => view.Saw(ViewEventArgs.VIEW_PROJECTILE), 5));
            Assert.Equal(2500f, golem.health);
            Arena.Run(sim, 0.6f);
            // The 35 damage lands only 0.6 seconds after the shot.
            Assert.Equal(2500f - 35f, golem.health, 1);
        }

        [Fact]
        public void ShieldBashStunsAndShovesTheEnemyForMana()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Knight" }, new[] { "WaterInvoker", "Golem" });
            GameObject knight = Arena.Deploy(sim, 1, UnitType.Unit1, 1, 0);
            // The Knight at 0 and the Golem at 2 are close enough for Shield Bash.
            GameObject golem = Arena.Deploy(sim, 2, UnitType.Unit1, 1, 2);
            Arena.View view = Arena.View.On(golem);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            // Red's invoker has 2 mana left right after the cast.
            Assert.Equal(2f, Arena.Invoker(sim, PlayerTeam.Red).ManaComponent.Mana, 1);

            Arena.Run(sim, 0.36f);
            Assert.True(golem.stunCooldown > 0);
            Assert.True(view.Saw(ViewEventArgs.VIEW_STUNNED_BEGIN) && view.Saw(ViewEventArgs.VIEW_SHOVED_BEGIN));
            Arena.Run(sim, 0.6f);
            // The Golem ends past 2 + 0.5 × 8 × 0.9, which is 5.6.
            Assert.True(golem.posx > 2 + 0.5f * 8 * 0.9f);
            Assert.True(Arena.RunUntil(sim, () => view.Saw(ViewEventArgs.VIEW_STUNNED_END), 2));
        }

        [Fact]
        public void TiersRaiseTheMinionPoolAndManaAndMinionsFollowTheChosenLane()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Knight" }, new[] { "WaterInvoker", "Golem" });
            List<PlayerCommand> minions = new List<PlayerCommand>();
            sim.OnServerCommand += c => { if (c.buttonId == GameButton.ServerCreateMinion && c.playerId == 1) minions.Add(c); };
            GameObject invoker = Arena.Invoker(sim, PlayerTeam.Red);

            Arena.Run(sim, 5.1f);
            // After 5.1 seconds red has sent three Footman commands on lane 0, and three red
            // minions exist.
            Assert.Equal(3, minions.Count);
            Assert.True(minions.All(c => c.laneId == 0 && c.unit == "Footman"));
            Assert.Equal(3, sim.GetObjectsByType(GameObjectType.Minion, PlayerTeam.Red).Count());

            // Moves red's minions to lane 1 for the spawns that follow.
            sim.InjectInput(Arena.Command(1, GameButton.SetMinionLane, 0, 1));
            Arena.Run(sim, 25);
            Assert.Equal(1, invoker.TierComponent.GetCurrentTier());
            Assert.Equal(1, invoker.MinionSpawnerComponent.Tier.spawnMinionPoolStep);
            Assert.Equal(4, invoker.MinionSpawnerComponent.PoolCap);
            int pool = invoker.MinionSpawnerComponent.PoolAmount;
            Assert.True(pool > 0);
            minions.Clear();
            // SpawnMinions sends the whole stored pool at once, one command per minion, all on the
            // chosen lane, and empties the pool.
            sim.InjectInput(Arena.Command(1, GameButton.SpawnMinions, 0, 1));
            Assert.Equal(pool, minions.Count);
            Assert.True(minions.All(c => c.laneId == 1));
            Assert.Equal(0, invoker.MinionSpawnerComponent.PoolAmount);

            Arena.Deploy(sim, 1, UnitType.Unit1, 0, -50);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            float mana = invoker.ManaComponent.Mana;
            // Right after the cast, red's invoker holds 2 mana.
            Assert.Equal(2f, mana);
            sim.Step();
            float rate = sim.GetObjectsOfTeam(PlayerTeam.Red).Sum(o => o.Stats.mana_reload_rate);
            // One step adds the sum of red's mana_reload_rate values × 1.2 × FRAME_TIME, to four
            // decimals.
            Assert.Equal(mana + rate * 1.2f * Simulation.FRAME_TIME, invoker.ManaComponent.Mana, 4);
        }
    }
}
