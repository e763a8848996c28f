/*
 * Plays each bonus scene as a duel and follows its bonus from announcement to effect. Bonus starts
 * the scene, records the server's own commands and returns the lane the bonus was announced on.
 * Hero places rooted heroes at chosen distances from the centre of that lane. Each test then runs
 * past the spawn and checks which unit claimed the bonus and what it did.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Messages;
using Xunit;
using GameObject = Common.GameObject;

namespace Lanes.Tests.Battle
{
    /// <summary>
    /// A scene's timed bonus is anticipated, spawns at the centre, is claimed by a team and fires
    /// its power for that team.
    /// </summary>
    public class BonusTests
    {
        /// <summary>
        /// Hero applies this override of movement speed so placed heroes keep the positions the
        /// tests measure from.
        /// </summary>
        static readonly StatModifier[] Root = { new StatModifier { field = "mvt_speed", flags = StatModifierFlags.Override } };

        static Simulation Bonus(string bonus, string[] red, out int lane, out List<PlayerCommand> commands)
        {
            Simulation sim = Arena.Duel(red, new[] { "WaterInvoker", "Rogue" }, null, "Arena/" + bonus);
            List<PlayerCommand> list = commands = new List<PlayerCommand>();
            // Server commands carry player id -1; the lambda adds to a local because an out
            // parameter cannot be captured in a lambda.
            sim.OnServerCommand += c => { if (c.playerId == -1) list.Add(c); };
            Arena.Run(sim, 1.1f);
            // At 1.1 seconds only the announcement has come; the spawn follows at 4 seconds.
            PlayerCommand anticipate = commands.Single();
            Assert.Equal(GameButton.ServerAnticipateBonus, anticipate.buttonId);
            Assert.Equal(0f, anticipate.posx);
            lane = anticipate.laneId;
            return sim;
        }

        static GameObject Hero(Simulation sim, int player, UnitType type, int lane, float posx)
        {
            GameObject hero = Arena.Deploy(sim, player, type, lane, posx);
            hero.AddModifiers(Root, "Root", true);
            return hero;
        }

        [Fact]
        public void APickupHealsTheTeamOfTheUnitThatReachesIt()
        {
            int lane;
            List<PlayerCommand> commands;
            Simulation sim = Bonus("HealFountain", new[] { "FireInvoker", "Rogue" }, out lane, out commands);
            GameObject rogue = Hero(sim, 1, UnitType.Unit1, lane, -1);
            rogue.LivingComponent.health = 100;
            Arena.View view = null;
            // Reassigned for every created object, so view ends on the last one made, the pickup.
            sim.OnObjectCreated += (o, d) => view = Arena.View.On(o);

            // 3.5 more seconds take the clock to about 4.6, past the spawn; the rogue one unit
            // from the centre goes from 100 health to 300.
            Arena.Run(sim, 3.5f);
            Assert.Equal(new[] { GameButton.ServerAnticipateBonus, GameButton.ServerSpawnBonus }, commands.Select(c => c.buttonId));
            Assert.Equal(300f, rogue.health);
            Assert.Same(rogue, view.events.Single(e => e.type == ViewEventArgs.VIEW_BONUS_ACTIVATE).target);
            Assert.Empty(sim.GetObjectsByType(GameObjectType.Pickup));
        }

        [Fact]
        public void AControlBonusGoesToTheTeamHoldingItForItsTimeAndItsLeadingUnit()
        {
            int lane;
            List<PlayerCommand> commands;
            Simulation sim = Bonus("WarShrine", new[] { "FireInvoker", "Knight", "Rogue" }, out lane, out commands);
            Arena.Run(sim, 29);
            GameObject knight = Hero(sim, 1, UnitType.Unit1, lane, -1);
            GameObject rogue = Hero(sim, 1, UnitType.Unit2, lane, 3);
            Arena.View view = Arena.View.On(sim.GetObjectsByType(GameObjectType.ControlBonus).Single());

            // Heroes placed at about 30.1 seconds must hold the shrine between 4.8 and 5.4 seconds
            // before it fires.
            Arena.Run(sim, 4.8f);
            Assert.False(view.Saw(ViewEventArgs.VIEW_BONUS_ACTIVATE));
            Arena.Run(sim, 0.6f);
            // The rogue at 3 is ahead of the knight at -1 and gets the claim; both heroes end with
            // a 0.8 factor on attack speed.
            Assert.Same(rogue, view.events.Single(e => e.type == ViewEventArgs.VIEW_BONUS_ACTIVATE).target);
            Assert.Equal(0.8f * 0.8f, rogue.Stats.attack_speed, 4);
            Assert.Equal(1.2f * 0.8f, knight.Stats.attack_speed, 4);
        }

        [Fact]
        public void ABreakBonusGoesToTheTeamThatEmptiesItsPoolAndKeepsThePoolsInASavedState()
        {
            int lane;
            List<PlayerCommand> commands;
            Simulation sim = Bonus("TreasureChest", new[] { "FireInvoker", "Knight" }, out lane, out commands);
            GameObject knight = Hero(sim, 1, UnitType.Unit1, lane, -2);
            // 1 - lane puts Blue's rogue on the lane that was not announced, at 40.
            GameObject rogue = Hero(sim, 2, UnitType.Unit1, 1 - lane, 40);
            Arena.Run(sim, 6);
            BreakBonus chest = (BreakBonus)sim.GetObjectsByType(GameObjectType.BreakBonus).Single().BonusComponent;
            Assert.True(chest.RedHP < 300 && chest.BlueHP == 300);

            Simulation restored = new Simulation(Arena.Info(new RankedMode(), "Arena/TreasureChest"), new RankedMode(), true);
            restored.Start();
            // A new simulation restored from sim's saved state must carry the same Red pool as the
            // chest it was saved from.
            restored.ServerGameRestore(new GameStateRestore { state = sim.GetState() });
            Assert.Equal(chest.RedHP, ((BreakBonus)restored.GetObjectsByType(GameObjectType.BreakBonus).Single().BonusComponent).RedHP);

            Assert.True(Arena.RunUntil(sim, () => chest.Claimed, 15));
            Arena.Run(sim, 0.3f);
            // Red's claim fires on Blue: the rogue ends at 450 minus 100 health.
            Assert.Equal(450f - 100f, rogue.health);
        }
    }
}
