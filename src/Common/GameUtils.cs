/*
 * Holds the static rules for combat and movement in a lane-based simulation. AttackUnit drives one
 * hit: it splits hit parameters across fractioned rounds, applies the elemental triangle bonus and
 * lets attacker and target components adjust the context. It then runs DoDamage, DoHeal,
 * DoShieldHeal and DoLeech, applies evade, stun and shove on the first round, notifies enemy
 * invokers and queues the next round. DeployAttack feeds AttackUnit for each target and emits view
 * events, and OnUnitDied handles kills, invoker rewards and collateral damage, cascading an
 * invoker's death to its team. Other helpers test positions, collisions and ranges, and read team
 * figures from a profile.
 */
using System;
using System.Collections.Generic;
using Messages;
using UnityEngine;
using System.Linq;
using InGame.Utils;

namespace Common
{
    public class GameUtils
    {
        /// <summary>
        /// Callback run when a hit brings hp to zero or below; the AttackUnit path passes
        /// OnUnitDied.
        /// </summary>
        internal delegate void OnDeath(AttackContext context);

        /// <summary>
        /// Returns -1, 0 or 1 for the unit's direction. When the current speed is 0, it falls back
        /// to the sign of the original speed, so a halted unit keeps its facing.
        /// </summary>
        public static int SpeedFactor(GameObject minion)
        {
			int sign = Math.Sign (minion.Stats.speed);
			if(sign == 0){
				return Math.Sign (minion.StatsComponent.Original.speed);
			}
            return sign;
        }

        /// <summary>
        /// Keeps the simulation sign for Red, negates it for any other team, and negates again
        /// while retreating if useRetreat is set; e.g. speed 3 seen by Blue gives -1, and 1 while
        /// retreating.
        /// </summary>
        public static int ViewSpeedFactor(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
        {
            int factor = playerTeam == PlayerTeam.Red ? SpeedFactor(minion) : -SpeedFactor(minion);
            if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
            {
                factor *= -1;
            }
            return factor;
        }

        /// <summary>
        /// Same sign rules as ViewSpeedFactor, but keeps the magnitude of the current speed.
        /// </summary>
        public static float ViewSpeed(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
        {
            float speed = playerTeam == PlayerTeam.Red ? minion.Stats.speed : -minion.Stats.speed;
            if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
            {
                speed *= -1;
            }
            return speed;
        }

        /// <summary>
        /// Maps a lane position to 0..1, clamping positions past either end.
        /// </summary>
        public static float GetNormalizedPosition(Globals globals, float posx)
        {
            float normPos = GetNormalizedPositionUnclamped(globals, posx);

            if (normPos < 0) normPos = 0;
            if (normPos > 1) normPos = 1;
            return normPos;
        }

        /// <summary>
        /// The lane runs from -laneLength/2 to +laneLength/2; with the default 200, posx -100 gives
        /// 0, 0 gives 0.5 and 150 gives 1.25 before clamping.
        /// </summary>
        public static float GetNormalizedPositionUnclamped(Globals globals, float posx)
        {
            return (posx + globals.laneLength / 2f) / globals.laneLength;
        }

        // return true if the attack must continue
        public static bool AttackUnit(AttackContext _context, bool firstRound = true)
        {
            // Works on a copy so the per-hit division and component edits below leave _context
            // unchanged, since _context is reused to build the next round.
            AttackContext context = new AttackContext(_context);

            // How many hits we are going to deliver
            float attackHits = System.Math.Max(1.0f, (float)context.hitParams.fraction);
            // Each round deals an equal share: fraction 4 and damage 100 give 25 per round. Every
            // round starts from a fresh copy of the original context, so the division never
            // compounds. A fraction below 1 still counts as one hit.
            context.hitParams.damage /= attackHits;
            context.hitParams.magic_damage /= attackHits;
            context.hitParams.heal /= attackHits;
            context.hitParams.shield /= attackHits;

            // After this line the first hit is round 1, which the check at the end compares
            // against attackHits.
            context.currentRound++;

            UnitStats enemyStats = context.enemy.Stats, attackerStats = context.attacker == null ? null : context.attacker.Stats; 

            // Elemental triangle: Water beats Fire, Fire beats Nature and Nature beats Water. The
            // global TRICIRCLE_BONUS multiplies only physical damage, and only after the per-round
            // division.
            if (context.hitParams.damage > 0)
            {
                Element attackerElement = context.element, enemyElement = enemyStats.element;
                if ((attackerElement == Element.Water && enemyElement == Element.Fire) ||
                    (attackerElement == Element.Fire && enemyElement == Element.Nature) ||
                    (attackerElement == Element.Nature && enemyElement == Element.Water))
                {
                    context.hitParams.damage *= context.simulation.globals.Get("TRICIRCLE_BONUS");
                }
            }

            // Health before this hit, passed to the mana and score components of enemy invokers
            // below.
            float initialEnemyHealth = context.enemy.health;

            // Apply effects
            if (context.attacker != null)
            {
                // Attacker components run first, then the target's living, shield, automatic and
                // powerup components. Each gets the same context and may change its hitParams
                // before damage is applied, so this order decides which adjustment sees which.
                if (context.attacker.PassiveComponent != null)
                {
                    context.attacker.PassiveComponent.OnAttacking(context);
                }

                if (context.attacker.AutomaticComponent != null)
                {
                    context.attacker.AutomaticComponent.OnAttack(context);
                }
            }

            if (context.enemy != null)
            {
                if (context.enemy.LivingComponent != null)
                {
                    context.enemy.LivingComponent.OnAttacked(context);
                }

                if (context.enemy.ShieldComponent != null)
                {

                    context.enemy.ShieldComponent.OnAttacked(context);
                }

                if (context.enemy.AutomaticComponent != null)
                {
                    context.enemy.AutomaticComponent.OnAttack(context);
                }

                if (context.enemy.PowerupComponent != null)
                {
                    context.enemy.PowerupComponent.OnAttacked(context);
                }
            }

            float damage;
            float magicDamage;
            float hpLeeched;
            float spLeeched;

            LivingComponent enemyLiving = context.enemy.LivingComponent;

            // Damage comes first so DoLeech can use the amounts actually dealt; heal and shield
            // restore follow on the same target.
            DoDamage(context, enemyStats, out damage, out magicDamage);

            DoHeal(context, enemyStats);

            DoShieldHeal(context);

            DoLeech(context, attackerStats, damage, magicDamage, out hpLeeched, out spLeeched);

            if (enemyLiving != null)
            {
                // Evade, stun and shove run only when firstRound is true (the default), while
                // damage, heal and leech run on every round.
                if (firstRound && context.hitParams.evade > 0)
                {
                    enemyLiving.Evade(context.hitParams.evade, context.attacker);
                }

                // A shove needs both a non-zero amount and a positive speed; the flag is also
                // passed to Stun.
                bool shoving = context.hitParams.shove_amount != 0 && context.hitParams.shove_speed > 0;

                if (firstRound && context.hitParams.stun_time > 0)
                {
                    enemyLiving.Stun(context.hitParams.stun_time, context.attacker, shoving);
                }

                if (firstRound)
                {
                    if (shoving)
                    {
                        float timeShoving;
                        float speed = context.hitParams.shove_speed;
                        // In distance mode, shove_amount is an offset from the attacker, or from
                        // the enemy itself when there is no attacker, and the duration is distance
                        // divided by speed. E.g. attacker at 10, shove_amount 20, enemy at 25:
                        // target 30, distance 5, speed 2 gives 2.5. A negative result flips both
                        // time and speed, so the shove runs backwards for a positive duration.
                        if (context.hitParams.shove_to_distance)
                        {
                            float posAttackerX = context.attacker == null ? context.enemy.posx : context.attacker.posx;
                            float targetPos = posAttackerX + context.hitParams.shove_amount;
                            float distance = targetPos - context.enemy.posx;
                            timeShoving = distance / speed;

                            if (timeShoving < 0f)
                            {
                                timeShoving = -timeShoving;
                                speed = -speed;
                            }
                        }
                        else
                        {
                            // Otherwise shove_amount is the shove duration itself.
                            timeShoving = context.hitParams.shove_amount;
                        }
                        MoveComponent movComp = context.enemy.MoveComponent;
                        if (movComp != null)
                        {
                            movComp.Shove(speed, timeShoving, context.attacker);
                        }

                        // A shove lasting longer than the stun keeps the enemy stunned for the
                        // whole shove.
                        if (timeShoving > context.hitParams.stun_time)
                        {
                            enemyLiving.Stun(timeShoving, context.attacker, true);
                        }
                    }
                }

                // Every invoker not on the enemy's team is told about the hit, whatever damage it
                // did.
                foreach (GameObject invoker in context.simulation.GetObjects().Where(i => { return i.type == GameObjectType.Invoker && i.team != context.enemy.team; }))
                {
                    if (invoker.ManaComponent != null)
                    {
                        invoker.ManaComponent.OnDamagedEnemyUnit(context, initialEnemyHealth);
                    }
                    if (invoker.ScoreComponent != null)
                    {
                        invoker.ScoreComponent.OnDamagedEnemyUnit(context, initialEnemyHealth);
                    }
                }
            }

            // Another round is queued while rounds remain and the enemy is alive; with fraction 3
            // it queues after rounds 1 and 2 and returns false after round 3. The new context is
            // built from the undivided _context, so the next round divides the full values again,
            // and fractionCooldown is passed to the simulation with it.
            if (context.currentRound < attackHits && context.enemy.health > 0)
            {
                AttackContext newContext = new AttackContext(_context);
                newContext.currentRound = context.currentRound;
                context.simulation.AddFractionedAttack(newContext, context.hitParams.fractionCooldown);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the hit's shield value to the target's shield, with no upper cap.
        /// </summary>
        public static void DoShieldHeal(AttackContext context)
        {
            if (context.hitParams.shield > 0)
            {
                ShieldComponent enemyShield = context.enemy.ShieldComponent;
                if (enemyShield != null)
                {
					enemyShield.shield += context.hitParams.shield;
                }
            }
        }

        /// <summary>
        /// Heals the target, capping health at its hp stat.
        /// </summary>
        private static void DoHeal(AttackContext context, UnitStats enemyStats)
        {
            LivingComponent enemyLiving = context.enemy.LivingComponent;
            if (context.hitParams.heal > 0 && enemyLiving != null)
            {
                enemyLiving.health += context.hitParams.heal;
                if (enemyLiving.health > enemyStats.hp)
                    enemyLiving.health = enemyStats.hp;
            }
        }

        /// <summary>
        /// Leech is a fraction of the damage actually dealt; e.g. 40 physical plus 10 magic with
        /// health_leech 0.2 returns 10 hp to the attacker, capped at its hp stat. Shield leech is
        /// added without a cap. Both need an attacker.
        /// </summary>
        private static void DoLeech(AttackContext context, UnitStats attackerStats, float damageDone, float magicDamageDone, out float hpLeeched, out float spLeeched)
        {
            float totalDamageDone = damageDone + magicDamageDone;
            hpLeeched = context.hitParams.health_leech * totalDamageDone;
            spLeeched = context.hitParams.shield_leech * totalDamageDone;

            if (context.attacker != null)
            {

                LivingComponent attackerLiving = context.attacker.LivingComponent;

                if (hpLeeched > 0 && attackerStats != null)
                {
                    attackerLiving.health += hpLeeched;
                    if (attackerLiving.health > attackerStats.hp)
                        attackerLiving.health = attackerStats.hp;
                }

                if (spLeeched > 0)
                {
                    ShieldComponent attackerShield = context.attacker.ShieldComponent;
                    if (attackerShield != null)
                    {
                        attackerShield.shield += spLeeched;
                    }
                }
            }
        }

        /// <summary>
        /// Damage is applied only to objects with a LivingComponent, with kills handled by
        /// OnUnitDied. A BonusComponent then handles the hit its own way and sets the reported
        /// amounts.
        /// </summary>
        private static void DoDamage(AttackContext context, UnitStats enemyStats, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;

            if (context.enemy.LivingComponent != null)
            {
                DoDamage(context, enemyStats.resistance, enemyStats.magic_resistance, ref context.enemy.LivingComponent.health,
                    out damageDone, out magicDamageDone, OnUnitDied);
            }

            if (context.enemy.BonusComponent != null)
            {
                context.enemy.BonusComponent.OnAttacked(context, out damageDone, out magicDamageDone);
            }
        }

        /// <summary>
        /// Physical damage is reduced by resistance (0.25 turns 100 into 75) and applied first.
        /// Magic damage, reduced by magicResistance, applies only if the target survives the
        /// physical part. Reported amounts exclude overkill: 75 damage on 30 hp leaves -45 and
        /// reports 30. A target already at 0 hp takes nothing, and onDeath is not called again.
        /// </summary>
        internal static void DoDamage(AttackContext context, float resistance, float magicResistance, 
            ref float hp, out float damageDone, out float magicDamageDone, OnDeath onDeath)
        {
			if (hp > 0f)
			{
				float damage = context.hitParams.damage * (1f - resistance);
				hp -= damage;
				if (hp <= 0)
				{
					damageDone = damage + hp;
					magicDamageDone = 0;
					onDeath(context);
				}
				else
				{
					damageDone = damage;

					float magicDamage = context.hitParams.magic_damage * (1f - magicResistance);
					hp -= magicDamage;
					if (hp <= 0)
					{
						magicDamageDone = magicDamage + hp;
						onDeath(context);
					}
					else
					{
						magicDamageDone = magicDamage;
					}
				}
			}
			else
			{
				damageDone = 0;
				magicDamageDone = 0;
			}
        }

        /// <summary>
        /// Adds the power's stat modifiers to each target under the power id, and attacks only
        /// targets for which AddModifiers returns true, sending one VIEW_ATTACK event per target. A
        /// single VIEW_DEPLOY event follows for the whole deployment, carrying elasticTarget as 1
        /// or 0 and the optional depth. Both kinds of event need an attacker.
        /// </summary>
        public static void DeployAttack(AttackDeployContext deploy, IEnumerable<GameObject> affected, int? powerupDepth = null)
        {
			Dictionary<string, float> additionalAttrs = new Dictionary<string, float> {{"elasticTarget", (deploy.influence.flags & InfluenceFlags.ElasticTarget) != 0? 1 : 0}};
			if(powerupDepth.HasValue){
				additionalAttrs.Add("depth", powerupDepth.Value);
			}

			foreach (GameObject target in affected)
			{
				if(target.AddModifiers(StatsComponent.ParseModifiers(deploy.modifiers), deploy.id)){
					AttackContext context = new AttackContext(deploy.attacker, target, deploy.simulation, deploy.hitParams);
					AttackUnit(context);

					if (deploy.attacker != null) {
						ViewEventArgs args = new ViewEventArgs ();
						args.type = ViewEventArgs.VIEW_ATTACK;
						args.powerType = deploy.powerType;
						args.position = deploy.attacker.posx;
						args.target = target;
						args.lane = target.lane;
						args.powerId = deploy.id;

						if(powerupDepth.HasValue){
							args.parameters = new Dictionary<string, float> { { "depth", powerupDepth.Value } };
						}
						deploy.attacker.DispatchEvent (args);
					}
				}
			}

			if (deploy.attacker != null) {
				ViewEventArgs atkArgs = new ViewEventArgs ();
				atkArgs.type = ViewEventArgs.VIEW_DEPLOY;
				atkArgs.powerType = deploy.powerType;
				atkArgs.position = deploy.attacker.posx;
				atkArgs.target = deploy.attacker;
				atkArgs.lane = deploy.lane;
				atkArgs.powerId = deploy.id;
				atkArgs.parameters = additionalAttrs;
				deploy.attacker.DispatchEvent (atkArgs);
			}
		}

        /// <summary>
        /// Forces the target's health to 0 and interrupts it, then notifies invokers. The victim's
        /// own invoker takes collateral damage and its spawner's own-unit hook runs; opposing
        /// invokers get mana, score and spawner callbacks. The kill is then registered with the
        /// simulation.
        /// </summary>
        public static void OnUnitDied(AttackContext context)
        {
            Logger.Log (string.Format ("[#{0}] KILL {1} -> {2}", context.simulation.GetFrame (), 
				context.attacker == null? -1 : context.attacker.gameObjectId, 
				context.enemy.gameObjectId), Logger.Level.Medium);

			if (context.enemy.LivingComponent != null) {
				context.enemy.LivingComponent.health = 0;
			}
            context.enemy.Interrupt();

            foreach (GameObject invoker in context.simulation.GetObjectsByType(GameObjectType.Invoker).Where(i => i != null))
            {
                if (invoker.team == context.enemy.team)
                {
                    CollateralInvokerDamage(context, invoker);
                    if (invoker.MinionSpawnerComponent != null)
                        invoker.MinionSpawnerComponent.OnDestroyOwnUnit(context);
                }
                else
                {
                    if (invoker.ManaComponent != null)
                    {
                        invoker.ManaComponent.OnDestroyEnemyUnit(context);
                    }
                    if (invoker.ScoreComponent != null)
                    {
                        invoker.ScoreComponent.OnDestroyEnemyUnit(context);
                    }
                    if (invoker.MinionSpawnerComponent != null)
                        invoker.MinionSpawnerComponent.OnDestroyEnemyUnit(context);
                }
            }

			context.simulation.KillUnit (context.attacker, context.enemy);

            // An invoker's death kills every other object of its team, using a context with no
            // attacker and empty hit params; each of those deaths runs this method again.
            if (context.enemy.type == GameObjectType.Invoker)
            {
                AttackContext newContext = new AttackContext(null, null, context.simulation, new HitParams());
				foreach (GameObject o in newContext.simulation.GetObjectsOfTeam (context.enemy.team).Where (o => o != context.enemy)) {
					newContext.enemy = o;
					OnUnitDied (newContext);
				}
            }
        }

        /// <summary>
        /// Damage to the victim's invoker is a percentage of the invoker's hp stat. A tower costs
        /// its global percentage split over NumTowersAtStart, and a unit costs its own percentage;
        /// e.g. hp 1000, tower percentage 30 and 3 starting towers give 100. Other types cost
        /// nothing. The hit goes through AttackUnit with the killer as attacker and the killing
        /// hit's shield_piercing.
        /// </summary>
        private static void CollateralInvokerDamage(AttackContext context, GameObject invoker)
        {
            float damage = 0;
            switch (context.enemy.type)
            {
                case GameObjectType.Tower:
                    damage = invoker.Stats.hp * (context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_TOWERS_PERCENTAGE") / 100) / context.simulation.NumTowersAtStart;
                    break;
                case GameObjectType.Unit:
                    damage = invoker.Stats.hp * (context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_UNIT_PERCENTAGE") / 100);
                    break;
            }
            if (damage > 0)
            {
                Logger.LogInfo("Collateral damage to invoker");
                HitParams hit = new HitParams();
                hit.damage = damage;
                hit.shield_piercing = context.hitParams.shield_piercing;
                AttackUnit(new AttackContext(context.attacker, invoker, context.simulation, hit));
            }
        }

        /// <summary>
        /// A unit is out of bounds when it moves towards one end and passes laneLength/2 minus
        /// 2*colFactor; lane 200 and colFactor 0.95 give a limit of 98.1. Zero speed is never out
        /// of bounds.
        /// </summary>
        public static bool OutOfBounds(Globals globals, float pos, UnitStats stats, float colFactor = 0.95f)
        {
            float limit = globals.laneLength / 2 - 2f * colFactor;
            return (stats.speed > 0 && pos > limit) || (stats.speed < 0 && pos < -limit);
        }

        /// <summary>
        /// Two objects in the same lane collide when they are closer than half their combined sizes
        /// times colFactor. This counts only if moving to pos brings the unit nearer the other than
        /// it is now, so an overlapping unit can still move away.
        /// </summary>
        public static bool Collides(Simulation simulation, float pos, GameObject unit, float colFactor = 0.95f)
        {
            UnitStats stats = unit.Stats;
            if (OutOfBounds(simulation.globals, pos, stats, colFactor))
            {
                return true;
            }

            for (int i = 0; i < simulation.Count(); i++)
            {
                GameObject mover = simulation.GetObjectAt(i);
                if (unit.gameObjectId != mover.gameObjectId && mover.lane == unit.lane )
                {
                    float maxDist = (mover.Stats.size / 2f + stats.size / 2f) * colFactor;

                    float actualDist = Math.Abs(mover.posx - pos);
                    if (actualDist < maxDist)
                    {
                        if (actualDist < Math.Abs(mover.posx - unit.posx))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The common zone is the commonZone-long stretch at each end of the lane, and both
        /// positions must be in the same end zone; with the defaults the ends lie beyond ±40.
        /// </summary>
        public static bool CommonZone(Globals globals, float ax, float bx)
        {
            float rangePos = globals.laneLength / 2f - globals.commonZone;
            float rangeNeg = -rangePos;
            return (ax < rangeNeg && bx < rangeNeg) || (ax > rangePos && bx > rangePos);
        }

        /// <summary>
        /// Single-position form: true when ax lies in either end zone.
        /// </summary>
        public static bool CommonZone(Globals globals, float ax)
        {
            float rangePos = globals.laneLength / 2f - globals.commonZone;
			float rangeNeg = -rangePos;
			return (ax < rangeNeg || ax > rangePos);
        }

        /// <summary>
        /// Candidates are in the given lane or share an end zone with from; FirstInOrder gets their
        /// distance to from as the ordering key.
        /// </summary>
        public static GameObject FindCloser(Globals globals, List<GameObject> objects, float from, int lane)
        {
            return LinqEx.FirstInOrder(objects.Where(o => o.lane == lane || CommonZone(globals, o.posx, from)), o => Math.Abs(o.posx - from));
        }

        /// <summary>
        /// Counts only living enemies within maxRange along the lane that are in the same lane or
        /// share an end zone.
        /// </summary>
        public static bool IsEnemyInRange(Globals globals, GameObject o, GameObject from, float maxRange)
        {
            return o.team != from.team &&
                o.health > 0 &&
                Math.Abs(o.posx - from.posx) <= maxRange &&
                (o.lane == from.lane || CommonZone(globals, o.posx, from.posx));
        }

        /// <summary>
        /// Filters lazily like IsEnemyInRange, but InfluenceHelper.CanTarget takes the place of the
        /// health check.
        /// </summary>
        public static IEnumerable<GameObject> FindEnemiesInRange(Globals globals, IEnumerable<GameObject> objects, GameObject from, float maxRange)
        {
            return objects.Where(o =>
                o.team != from.team &&
                InfluenceHelper.CanTarget(from, o) &&
                Math.Abs(o.posx - from.posx) <= maxRange &&
                (o.lane == from.lane || CommonZone(globals, o.posx, from.posx))
            );
        }

        /// <summary>
        /// Movement version of Collides with rules on who blocks. It skips other lanes, the unit
        /// itself and its group (groupId &gt;= 0). It skips neutral objects unless the unit is a
        /// Unit holding that ControlBonus as custodian, and it skips its own team's invokers and
        /// towers. For a minion it also skips every Unit.
        /// </summary>
        public static bool MoveCollides(Simulation simulation, float pos, GameObject unit, float colFactor = 0.95f)
        {
            UnitStats stats = unit.Stats;
            if (OutOfBounds(simulation.globals, pos, stats, colFactor))
            {
                return true;
            }

            foreach (GameObject mover in simulation.GetObjects())
            {
                if (mover.lane != unit.lane || mover.gameObjectId == unit.gameObjectId ||
                    (unit.groupId >= 0 && unit.groupId == mover.groupId) ||
                    ((mover.team == PlayerTeam.None && ((unit.type != GameObjectType.Unit || mover.type != GameObjectType.ControlBonus) || !UnitIsControlBonusCustodian(mover, unit))) ||
                     (mover.team == unit.team && (mover.type == GameObjectType.Invoker || mover.type == GameObjectType.Tower) || (unit.type == GameObjectType.Minion && mover.type == GameObjectType.Unit)))
                )
                {
                    continue;
                }

                UnitStats moverStats = mover.Stats;

                // Enemies always block, but a teammate blocks only when it is not a ControlBonus,
                // its range is less than 2 above the unit's and its speed is more than 1 above.
                // The distance test matches Collides.
                bool defensive = mover.type != GameObjectType.ControlBonus && (moverStats.range < stats.range + 2 && moverStats.speed > stats.speed + 1);

                if (mover.team != unit.team || defensive)
                {
                    float maxDist = (moverStats.size + stats.size) * colFactor * 0.5f;
                    float actualDist = Math.Abs(mover.posx - pos);

                    if (actualDist < maxDist && actualDist < Math.Abs(mover.posx - unit.posx))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /**
         * @param control Control object
         * @param unit Unit
         * @return if the control's custodian is unit
         */
        private static bool UnitIsControlBonusCustodian(GameObject control, GameObject unit) {
            GameObject custodian = (control.BonusComponent as ControlBonus).Custodian;

            return custodian != null && custodian == unit;
        }

        /// <summary>
        /// Sums dps, magic_dps and hp over the current army's heroes found in content, and adds the
        /// level of each hero found in the profile's units; a hero missing from either source adds
        /// nothing to that figure.
        /// </summary>
        public static void GetTeamStats(ServiceMessages.PlayerProfileData profile, ContentParser content, out int damage, out int hitPoints, out int levels)
        {
            damage = 0;
            hitPoints = 0;
            levels = 0;
            foreach (string unitId in profile.armies[profile.currentArmy].heroes)
            {
                if (content.units.ContainsKey(unitId))
                {
                    damage += content.units[unitId].stats.dps;
                    damage += content.units[unitId].stats.magic_dps;
                    hitPoints = hitPoints + content.units[unitId].stats.hp;
                }

                ServiceMessages.Unit unit = profile.units.Find(u => u.name == unitId);
                if (unit != null)
                {
                    levels += unit.level;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when index is past the end of the current army.
        /// </summary>
        public static string GetTeamUnitAt(ServiceMessages.PlayerProfileData profile, int index)
        {
            List<string> heroes = profile.armies[profile.currentArmy].heroes;
            return index >= heroes.Count ? string.Empty : heroes[index];
        }

        /// <summary>
        /// Returns 0 when no profile unit matches the hero id, including the empty id for an
        /// out-of-range index.
        /// </summary>
        public static int GetTeamUnitLevelAt(ServiceMessages.PlayerProfileData profile, int index)
        {
            string unitId = GetTeamUnitAt(profile, index);
            ServiceMessages.Unit unit = profile.units.FirstOrDefault(o => o.name == unitId);
            if (unit != null)
            {
                return unit.level;
            }
            return 0;
        }

        public static int GetTeamDamage(ServiceMessages.PlayerProfileData profile, ContentParser content)
        {
            int damage = 0;
            foreach (string unitId in profile.armies[profile.currentArmy].heroes)
            {
                if (content.units.ContainsKey(unitId))
                {
                    damage += content.units[unitId].stats.dps;
                    damage += content.units[unitId].stats.magic_dps;
                }
            }
            return damage;
        }

        /// <summary>
        /// Ratio of a given attack speed to the unit's original one; 1 means unchanged and 1.5
        /// means half again as fast.
        /// </summary>
        internal static float GetAttackSpeedFactor(GameObject model, float attack_speed)
        {	
			StatsComponent statsComponent = model.StatsComponent;
			return attack_speed / statsComponent.Original.attack_speed;
        }

        /// <summary>
        /// Same ratio, using the current stats.
        /// </summary>
        internal static float GetAttackSpeedFactor(GameObject model)
        {
			StatsComponent statsComponent = model.StatsComponent;
			return statsComponent.GetStats().attack_speed / statsComponent.Original.attack_speed;
        }

        /// <summary>
        /// Maps lane 0 to 1 and lane 1 to 0.
        /// </summary>
        internal static int OtherLane(int lane)
        {
            return (lane + 1) % 2;
        }
    }
}
