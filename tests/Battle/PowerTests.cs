/*
 * Tests unit powers in a duel built by the Arena helpers. Each test deploys heroes on lane 1 at
 * set positions and triggers a power with Arena.Powerup. It then advances time with Arena.Run or
 * Arena.RunUntil and checks stats, health, positions, view events or server commands. Most tests
 * start from Duel, which roots both heroes so the gap between them changes only when a power moves
 * a unit. The last tests cover evasion, attack speed timing, area hits, saved power state and
 * level modifiers.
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
    /// <summary>
    /// Each kind of power, deployed through a player's Powerup command on the Arena's lane 1.
    /// </summary>
    public class PowerTests
    {
        /// <summary>
        /// A single modifier that overrides mvt_speed. Every test here adds it under the key "Root"
        /// to keep units at the position they were deployed at.
        /// </summary>
        static readonly StatModifier[] Root = { new StatModifier { field = "mvt_speed", flags = StatModifierFlags.Override } };

        /// <summary>
        /// Red fields FireInvoker plus the red hero, and blue fields WaterInvoker plus the blue
        /// hero. Each hero is deployed as Unit1 on lane 1 at the given x and then rooted. Both hero
        /// objects are returned through the out parameters.
        /// </summary>
        static Simulation Duel(string red, string blue, out GameObject redHero, out GameObject blueHero, float redAt, float blueAt)
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", red }, new[] { "WaterInvoker", blue });
            redHero = Arena.Deploy(sim, 1, UnitType.Unit1, 1, redAt);
            blueHero = Arena.Deploy(sim, 2, UnitType.Unit1, 1, blueAt);
            redHero.AddModifiers(Root, "Root", true);
            blueHero.AddModifiers(Root, "Root", true);
            return sim;
        }

        [Fact]
        public void BlessingBuffsAlliesNearbyForItsTime()
        {
            // The 30.1 seconds match the time after which the tier test in SimulationTests sees
            // tier 1. That test also shows Unit2 being refused before tier 1, so the Knight needs
            // this wait to deploy.
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Priest", "Knight" }, new[] { "WaterInvoker", "Golem" });
            Arena.Run(sim, 30.1f);
            GameObject priest = Arena.Deploy(sim, 1, UnitType.Unit1, 1, -20);
            GameObject knight = Arena.Deploy(sim, 1, UnitType.Unit2, 1, -15);
            // Records the knight's view events so the end of the Blessing modifier can be checked
            // afterwards.
            Arena.View view = Arena.View.On(knight);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            Arena.Run(sim, 0.4f);

            // Checked 0.4 seconds after the cast. The knight's attack_speed is expected to be 1.2
            // scaled by 0.85, to four decimals.
            Assert.Equal(36, knight.Stats.dps);
            Assert.Equal(1.2f * 0.85f, knight.Stats.attack_speed, 4);
            Assert.Equal(12, priest.Stats.dps);
            // 6.4 seconds after the cast, the knight is back at the 30 dps it had before, and its
            // view has reported the Blessing modifier ending.
            Arena.Run(sim, 6);
            Assert.Equal(30, knight.Stats.dps);
            Assert.Contains(view.events, e => e.type == ViewEventArgs.VIEW_STAT_MODIFIER_END && e.powerId == "Blessing");
        }

        [Fact]
        public void ShadowStepTeleportsTheRogueAhead()
        {
            GameObject rogue, golem;
            // Both units are rooted, with the Rogue at -20 and the Golem at 20, so any change in
            // the Rogue's position can only come from the power.
            Simulation sim = Duel("Rogue", "Golem", out rogue, out golem, -20, 20);
            Arena.View view = Arena.View.On(rogue);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            Arena.Run(sim, 0.2f);
            // The Rogue lands exactly 10 units toward the enemy from where it started.
            Assert.Equal(-10f, rogue.posx);
            Assert.True(view.Saw(ViewEventArgs.VIEW_TELEPORT));
        }

        [Fact]
        public void RaiseSkeletonsSpawnsAPairForTheCastersPlayer()
        {
            GameObject necromancer, golem;
            Simulation sim = Duel("Necromancer", "Golem", out necromancer, out golem, -20, 20);
            List<PlayerCommand> spawns = new List<PlayerCommand>();
            // Records only spawns made by powers, so the cast can be checked as one server
            // command.
            sim.OnServerCommand += c => { if (c.buttonId == GameButton.SpawnUnitFromPowerUp) spawns.Add(c); };
            Arena.Powerup(sim, 1, UnitType.Unit1);
            Arena.Run(sim, 0.6f);

            List<GameObject> skeletons = sim.GetObjects().Where(o => o.Stats.name == "Skeleton").ToList();
            Assert.Equal(2, skeletons.Count);
            // Both skeletons are on the caster's team, player and lane. They share a groupId equal
            // to the first skeleton's id.
            Assert.True(skeletons.All(o => o.team == PlayerTeam.Red && o.owner == "p1" && o.lane == 1 && o.groupId == skeletons[0].gameObjectId));
            // The second skeleton stands 1 unit behind the first, to three decimals.
            Assert.Equal(skeletons[0].posx - 1, skeletons[1].posx, 3);
            // A single command covers both skeletons. It spawns them at -17, 3 units ahead of the
            // Necromancer at -20.
            Assert.Equal(-17f, spawns.Single().posx);
            Assert.Equal((int)UnitType.Unit1, spawns.Single().key);
        }

        [Fact]
        public void ASpikeTrapHitsItsNumberOfTimesThenGoes()
        {
            GameObject trapper, rogue;
            // The Rogue is rooted 6 units in front of the Trapper, so it stays inside the trap.
            Simulation sim = Duel("Trapper", "Rogue", out trapper, out rogue, -20, -14);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            Arena.Run(sim, 0.4f);
            // After 0.4 seconds the trap has hit once for 40 of the Rogue's 450 health.
            Assert.Equal(450f - 40f, rogue.health);
            // The state snapshot shows the trap's slow, a -0.4 factor with time still left, on the
            // Rogue.
            Assert.Contains(sim.GetState().units.Single(u => u.id == rogue.gameObjectId).modifiers, m => m.id == "SpikeTrap" && m.factor == -0.4f && m.time > 0);
            Arena.Run(sim, 5);
            // Five more seconds bring the total to exactly three hits. The trap does no more
            // damage after its last hit.
            Assert.Equal(450f - 3 * 40f, rogue.health);
        }

        [Fact]
        public void DragonDiveRidesToItsTargetAndShovesIt()
        {
            GameObject dragon, rogue;
            Simulation sim = Duel("Dragon", "Rogue", out dragon, out rogue, -20, -10);
            // FarEnemy sorts its targets by the formula "hp": a footman beside the rogue has a health written "5.2928925E-05".
            GameObject footman = sim.SpawnUnit(Arena.Content.units["Footman"], Arena.Invoker(sim, PlayerTeam.Blue).SummonerComponent.factory, 1, GameButton.ServerCreateMinion, 2, 0, -10)[0];
            footman.AddModifiers(Root, "Root", true);
            footman.LivingComponent.health = 5.2928925E-05f;
            Arena.View view = Arena.View.On(dragon);
            Arena.Powerup(sim, 1, UnitType.Unit1);

            // RunUntil returns false if the ride has not ended within 2 seconds.
            Assert.True(Arena.RunUntil(sim, () => view.Saw(ViewEventArgs.VIEW_RIDE_END), 2));
            // The Dragon ends its dive at the Rogue's position, to one decimal.
            Assert.Equal(-10f, dragon.posx, 1);
            Assert.True(rogue.health <= 450f - 100f);
            // The first projectile the Dragon emits carries a positive "ride" parameter; the dive
            // travels as this projectile.
            Assert.True(view.events.First(e => e.type == ViewEventArgs.VIEW_PROJECTILE).parameters["ride"] > 0);
            Arena.Run(sim, 1);
            // The Rogue is rooted, yet a second later it sits below -10, so the shove moves it
            // despite the root.
            Assert.True(rogue.posx < -10f);
        }

        /// <summary>
        /// Kills give the invoker supercharge; its superpower (Meteor) then hits both lanes and its
        /// chained power (Aftershock) stuns.
        /// </summary>
        [Fact]
        public void TheInvokersSuperpowerNeedsSuperchargeAndChains()
        {
            Simulation sim = Arena.Duel(new[] { "FireInvoker", "Knight" }, new[] { "WaterInvoker", "Rogue" });
            ManaComponent mana = Arena.Invoker(sim, PlayerTeam.Red).ManaComponent;
            // Injects a KillUnit command from player 1 for the given object, so each kill is
            // credited to red.
            Action<GameObject> kill = o =>
            {
                PlayerCommand command = Arena.Command(1, GameButton.KillUnit);
                command.objectId = o.gameObjectId;
                sim.InjectInput(command);
            };
            kill(Arena.Deploy(sim, 2, UnitType.Unit1, 0, -10));
            sim.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Blue).ToList().ForEach(kill);
            // One hero kill and all of blue's towers give 2.5 supercharge in total.
            Assert.Equal(2.5f, mana.SuperCharge);
            Arena.Powerup(sim, 1, UnitType.Invoker);
            Arena.Run(sim, 10.1f);
            // A cast with 2.5 supercharge does nothing, and the charge is still 2.5 after ten
            // seconds.
            Assert.Equal(2.5f, mana.SuperCharge);

            kill(Arena.Deploy(sim, 2, UnitType.Unit1, 0, -10));
            // A second hero kill adds 0.5, so the towers together gave 2.
            Assert.Equal(3f, mana.SuperCharge);
            // Waits out blue's Unit1 respawn cooldown, shown as 10 seconds in SimulationTests,
            // before deploying a new target.
            Arena.Run(sim, 10.1f);
            GameObject rogue = Arena.Deploy(sim, 2, UnitType.Unit1, 0, -10);
            rogue.AddModifiers(Root, "Root", true);
            Arena.Powerup(sim, 1, UnitType.Invoker);
            // Starting the superpower spends the whole supercharge at once.
            Assert.Equal(0f, mana.SuperCharge);
            // A stun during the charge gives the super charge back, not mana.
            float before = mana.Mana;
            // A hit with no attacker that stuns the red invoker for 0.5 seconds while the
            // superpower is charging.
            GameUtils.AttackUnit(new AttackContext(null, Arena.Invoker(sim, PlayerTeam.Red), sim, new HitParams { stun_time = 0.5f }));
            Assert.Equal(3f, mana.SuperCharge);
            Assert.Equal(before, mana.Mana);
            // Waits for the 0.5 second stun to end, then casts again with the returned charge.
            Arena.Run(sim, 0.6f);
            Arena.Powerup(sim, 1, UnitType.Invoker);
            Arena.Run(sim, 0.6f);
            Assert.Equal(450f - 200f, rogue.health, 1);
            // The chained Aftershock stuns the Rogue within 1.5 seconds after the Meteor hit.
            Assert.True(Arena.RunUntil(sim, () => rogue.stunCooldown > 0, 1.5f));
        }

        [Fact]
        public void BoneWallFiresOnceWhenAnEnemyComesNear()
        {
            GameObject necromancer, rogue;
            // The Necromancer and Rogue start 40 units apart, too far for the wall to trigger.
            Simulation sim = Duel("Necromancer", "Rogue", out necromancer, out rogue, -30, 10);
            int walls = 0;
            // Counts bone walls as power-made spawn commands.
            sim.OnServerCommand += c => walls += c.buttonId == GameButton.SpawnUnitFromPowerUp ? 1 : 0;
            Arena.Run(sim, 3);
            Assert.Equal(0, walls);
            // Moving the Rogue to -20 puts it 10 units from the Necromancer. The six seconds that
            // follow still give only one wall.
            rogue.posx = -20;
            Arena.Run(sim, 6);
            Assert.Equal(1, walls);
        }

        /// <summary>
        /// An evasion blocks the first harmful modifier and lets buffs through; for attack_speed a
        /// raise is the harmful change.
        /// </summary>
        [Fact]
        public void EvasionBlocksDebuffsNotBuffs()
        {
            GameObject knight, golem;
            Simulation sim = Duel("Knight", "Golem", out knight, out golem, -20, 20);
            // The Knight hits itself with an evade value, giving it an evasion before any modifier
            // arrives.
            GameUtils.AttackUnit(new AttackContext(knight, knight, sim, new HitParams { evade = 5 }));
            Assert.True(knight.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed=-20%;dps=10")), "Buff"));
            // The buff passes evasion: dps goes from the Knight's base of 30 to 40.
            Assert.Equal(40, knight.Stats.dps);
            Assert.False(knight.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed=20%")), "Slow"));
            // The blocked slow uses up the evasion, so the next identical slow is accepted.
            Assert.Equal(0f, knight.LivingComponent.evasionTime);
            Assert.True(knight.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed=20%")), "Slow"));
        }

        /// <summary>
        /// A knight hasted to attack as fast as it charges and recovers has no idle gap; a further
        /// haste while it waits for an enemy leaves it able to attack.
        /// </summary>
        [Fact]
        public void AnAttackSpeedChangeWithNoIdleGapKeepsTheUnitAttacking()
        {
            GameObject knight, golem;
            // The Knight at -10 and the Golem at -8 start in reach of each other.
            Simulation sim = Duel("Knight", "Golem", out knight, out golem, -10, -8);
            knight.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed=-50%"), true), "Haste", true);
            Arena.Run(sim, 3);
            // Moving the Golem out of reach leaves the Knight waiting for an enemy when the second
            // haste is added.
            golem.posx = 10;
            Arena.Run(sim, 1);
            knight.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split("attack_speed=-20%"), true), "Haste2", true);
            golem.posx = -8;
            // The Golem is back in reach, and its health is read before the two seconds in which
            // the Knight must land a hit.
            float hp = golem.health;
            Arena.Run(sim, 2);
            Assert.True(golem.health < hp);
        }

        [Fact]
        public void AnAreaAttackHitsEveryVictimEvenWhenTheFirstDies()
        {
            GameObject golem, rogue;
            // The Rogue is rooted at 40, out of the Golem's way, so only the footmen can be hit.
            Simulation sim = Duel("Golem", "Rogue", out golem, out rogue, 0, 40);
            GameObjectFactory blue = Arena.Invoker(sim, PlayerTeam.Blue).SummonerComponent.factory;
            // Three blue Footmen are spawned at 2, 2.5 and 3, close together in front of the Golem
            // at 0.
            List<GameObject> footmen = new[] { 2f, 2.5f, 3f }.Select(x => sim.SpawnUnit(Arena.Content.units["Footman"], blue, 1, GameButton.ServerCreateMinion, 2, 0, x)[0]).ToList();
            footmen.ForEach(o => o.AddModifiers(Root, "Root", true));
            // 50 health lets the first Footman die to the same attack that also reaches the other
            // two.
            footmen[0].LivingComponent.health = 50;

            Assert.True(Arena.RunUntil(sim, () => footmen[0].health <= 0, 3));
            Assert.Equal(150f - 40f, footmen[1].health);
            // Each surviving Footman lost exactly 40 of its 150 health from that attack.
            Assert.Equal(150f - 40f, footmen[2].health);
        }

        [Fact]
        public void ApowerKeepsTheTargetsItChargedAcrossASavedState()
        {
            GameObject archer, golem;
            Simulation sim = Duel("Archer", "Golem", out archer, out golem, -20, -10);
            Arena.Powerup(sim, 1, UnitType.Unit1);
            // Snapshot taken right after the cast command, before any further frame runs.
            GameStateUpdate saved = sim.GetState();
            Arena.Run(sim, 1);
            // Checked after another second of play: the snapshot must still list the Golem as the
            // Archer's charged target.
            Assert.Equal(new List<int> { golem.gameObjectId }, saved.units.Single(u => u.id == archer.gameObjectId).powerupState.targets);
        }

        [Fact]
        public void TheAutomaticPowerOfAnAutomaticSpawnUsesTheAutoLevel()
        {
            // Applies the level modifiers to a copy rather than to the Necromancer entry in
            // Arena.Content.
            UnitDescription necromancer = Arena.Content.units["Necromancer"].Copy();
            Arena.Content.ApplyLevelModifiers(new ServiceMessages.Unit { name = "Necromancer", level = 1, power_level = 1, auto_level = 2 }, necromancer);
            // auto_level 2 makes the automatic power's summon 180 hp, while power_level 1 leaves
            // the active power's summon at 120.
            Assert.Equal(180, necromancer.automatic.unitParameter.stats.hp);
            Assert.Equal(120, necromancer.active.unitParameter.stats.hp);
        }
    }
}
