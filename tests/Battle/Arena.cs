/*
 * Builds two-player battles for the tests and drives them frame by frame. The shipped metagame
 * content is loaded once, and the test scenes are added to it. A test usually starts from Duel, or
 * from Info and its own Simulation. It then feeds input through Deploy, Powerup or Command,
 * advances time with Run or RunUntil, and attaches a View to watch what an object dispatches.
 * Player gives each bot the profile id "p" plus its number, and Deploy matches that against a
 * unit's owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Messages;
using ServiceMessages;
using GameObject = Common.GameObject;

namespace Lanes.Tests.Battle
{
    /// <summary>
    /// Battles on the shipped content: bots with fixed armies stand in for the players, and the
    /// "Arena" scene (lanes -100..100, invokers at +-60, towers at +-30) keeps the geometry known.
    /// </summary>
    static class Arena
    {
        /// <summary>
        /// Static fields initialise in textual order before the static constructor body runs, so
        /// Meta is already loaded when the constructor adds the test scenes to it.
        /// </summary>
        internal static readonly ContentParser Content = ContentParser.Create();
        internal static readonly MetaContentParser Meta = LoadMetaContent();

        /// <summary>
        /// The shipped metagame content, also loaded as the game's Content (the quest rules read it).
        /// </summary>
        static MetaContentParser LoadMetaContent()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one directory at a time from the test binaries' folder until a Content folder
            // holding the metagame file turns up, so the tests run at any build output depth.
            while (!System.IO.File.Exists(dir + "/Content/metagamecontent.json"))
            {
                dir += "/..";
            }
            // Meta is the very parser the game reads through Lanes.Content, so scenes added below
            // are also found by game code that looks them up there.
            Lanes.Content.LoadContent(System.IO.File.ReadAllText(dir + "/Content/metagamecontent.json"));
            return Lanes.Content.Parser;
        }

        /// <summary>
        /// Also one scene per bonus ("Arena/HealFountain", ...) where that bonus spawns at the centre
        /// after 4 seconds.
        /// </summary>
        static Arena()
        {
            // The empty entry yields the plain "Arena" scene; each other name yields one scene
            // with that bonus, e.g. "WarShrine" gives "Arena/WarShrine".
            foreach (string bonus in new[] { string.Empty, "HealFountain", "WarShrine", "TreasureChest" })
            {
                string id = bonus.Length == 0 ? "Arena" : "Arena/" + bonus;
                // Teams 1 and 2 each get a tower on both lanes, at -30 and 30, but each spawns
                // minions on one lane only: team 1 on lane 0, team 2 on lane 1.
                Meta.scenes[id] = new MetaContentParser.Scene
                {
                    id = id, laneLength = 200, invokerOffset = 40, commonZone = 60,
                    towers = { new LevelTower { team = 1, lane = 0, posx = -30 }, new LevelTower { team = 1, lane = 1, posx = -30 },
                               new LevelTower { team = 2, lane = 0, posx = 30 }, new LevelTower { team = 2, lane = 1, posx = 30 } },
                    spawn = { new LevelMinionSpawner { team = 1, lane = 0 }, new LevelMinionSpawner { team = 2, lane = 1 } },
                };
                if (bonus.Length > 0)
                {
                    Meta.scenes[id].bonusPool.Add(bonus);
                    Meta.scenes[id].bonusParameters.Add("deviation=0");
                    Meta.scenes[id].bonusSpawnTimes.Add(4);
                }
            }
        }

        internal static Bot Player(int id, PlayerTeam team, params string[] army)
        {
            // The profile's public id becomes "p1", "p2" and so on; Deploy and the owner checks in
            // the tests rely on this string.
            Bot bot = new Bot(Meta, id, id, team, 9, army.ToList());
            bot.GetProfile().pub.id = "p" + id;
            return bot;
        }

        internal static GameStartInfo Info(GameMode mode, string scene, params LanePlayer[] players)
        {
            // A fresh Random seeded with 3 on each call keeps the start info the same from run to
            // run.
            return mode.CreateGameStartInfo(new Random(3), new BattleConfig { sceneId = scene }, players.ToList(), Content, Meta);
        }

        /// <summary>
        /// Red (id 1) and Blue (id 2) with the given armies on the Arena, started on the authority.
        /// </summary>
        internal static Simulation Duel(string[] red, string[] blue, GameMode mode = null, string scene = "Arena")
        {
            mode = mode ?? new RankedMode();
            Simulation sim = new Simulation(Info(mode, scene, Player(1, PlayerTeam.Red, red), Player(2, PlayerTeam.Blue, blue)), mode, true);
            sim.Start();
            return sim;
        }

        internal static void Run(Simulation sim, float seconds)
        {
            // Rounds the frame count to the nearest whole step, so a span shorter than half a
            // frame runs no step at all.
            for (int i = (int)Math.Round(seconds / Simulation.FRAME_TIME); i > 0; i--)
            {
                sim.Step();
            }
        }

        internal static bool RunUntil(Simulation sim, Func<bool> done, float seconds)
        {
            // The condition is checked before every step and once more at the end, so the result
            // is true as soon as it holds, even with no step taken; unlike Run, the frame count is
            // truncated.
            for (int i = (int)(seconds / Simulation.FRAME_TIME); i > 0 && !done(); i--)
            {
                sim.Step();
            }
            return done();
        }

        internal static GameObject Invoker(Simulation sim, PlayerTeam team)
        {
            // First throws once the team has no invoker left, for instance after it has been
            // killed.
            return sim.GetObjectsByType(GameObjectType.Invoker, team).First();
        }

        internal static PlayerCommand Command(int player, GameButton button, int key = 0, int lane = 0)
        {
            return new PlayerCommand { playerId = player, buttonId = button, key = key, laneId = lane };
        }

        /// <summary>
        /// Deploys the player's hero of that type on the lane and puts it at posx.
        /// </summary>
        internal static GameObject Deploy(Simulation sim, int player, UnitType type, int lane, float posx)
        {
            PlayerCommand command = Command(player, GameButton.SpawnUnit, (int)type, lane);
            // Stamping the current frame makes the command apply now; the lookup below expects the
            // unit to exist as soon as InjectInput returns.
            command.frame = sim.GetFrame();
            sim.InjectInput(command);
            // Last takes the newest unit of that type owned by "p" plus the player id, so a second
            // deploy of the same type returns the second unit; setting posx moves it there at
            // once.
            GameObject unit = sim.GetObjectsByType(GameObjectType.Unit).Last(o => o.unitType == type && o.owner == "p" + player);
            unit.posx = posx;
            return unit;
        }

        internal static void Powerup(Simulation sim, int player, UnitType type)
        {
            // Player 1 is taken as Red and any other id as Blue; the invoker is given 4 mana
            // before the command goes in.
            Invoker(sim, player == 1 ? PlayerTeam.Red : PlayerTeam.Blue).ManaComponent.IncreaseMana(4);
            PlayerCommand command = Command(player, GameButton.Powerup, (int)type);
            command.frame = sim.GetFrame();
            sim.InjectInput(command);
        }

        internal static List<object> Wire(GameStateUpdate state)
        {
            Message message = Message.Create("GameStateUpdate");
            state.Serialize(message);
            return message.ToList();
        }

        /// <summary>
        /// Records the view events an object dispatches.
        /// </summary>
        internal class View : ViewInterface
        {
            /// <summary>
            /// Every callback appends its argument here in dispatch order; OnRemoved only sets
            /// removed.
            /// </summary>
            internal readonly List<ViewEventArgs> events = new List<ViewEventArgs>();
            internal bool removed;

            internal static View On(GameObject o)
            {
                View view = new View();
                o.AddView(view);
                return view;
            }

            internal bool Saw(string type)
            {
                return events.Any(e => e.type == type);
            }

            public void OnViewStart(ViewEventArgs a) { events.Add(a); }
            public void OnViewIdle(ViewEventArgs a) { events.Add(a); }
            public void OnViewWalk(ViewEventArgs a) { events.Add(a); }
            public void OnViewCharge(ViewEventArgs a) { events.Add(a); }
            public void OnViewAttack(ViewEventArgs a) { events.Add(a); }
            public void OnViewDeploy(ViewEventArgs a) { events.Add(a); }
            public void OnViewAttackIdle(ViewEventArgs a) { events.Add(a); }
            public void OnViewDestroyed(ViewEventArgs a) { events.Add(a); }
            public void OnViewStunnedBegin(ViewEventArgs a) { events.Add(a); }
            public void OnViewStunnedEnd(ViewEventArgs a) { events.Add(a); }
            public void OnViewShovedBegin(ViewEventArgs a) { events.Add(a); }
            public void OnViewShovedEnd(ViewEventArgs a) { events.Add(a); }
            public void OnViewEvadeBegin(ViewEventArgs a) { events.Add(a); }
            public void OnViewEvadeEnd(ViewEventArgs a) { events.Add(a); }
            public void OnViewProjectile(ViewEventArgs a) { events.Add(a); }
            public void OnViewTeleport(ViewEventArgs a) { events.Add(a); }
            public void OnViewRideEnd(ViewEventArgs a) { events.Add(a); }
            public void OnViewBonusActivate(ViewEventArgs a) { events.Add(a); }
            public void OnViewStatModifierEnd(ViewEventArgs a) { events.Add(a); }
            public void OnRemoved() { removed = true; }
        }
    }
}
