/*
 * Moves each affected object to a destination computed from the powerup's parameters, and can
 * spawn the powerup's unit at the place the object left. Objects that were attacking a moved
 * object are sent an attack-idle view event, and the moved object gets a teleport view event.
 * Charge picks targets by influence around the caster.
 */
using Messages;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class TeleportPowerup
    {
        public const float TELEPORT_SAFE_POSITION_STEP = 0.5f;

        /// <summary>
        /// Parsed form of a teleport powerup's parameters: where to move targets, and whether to
        /// spawn at their old spot.
        /// </summary>
        public struct Parameters
        {
            public DestinationUtils.Parameters destination;
            public bool spawn;
        }

        public static PowerupComponent.State Deploy(
            Simulation simulation,
            GameObject gameObject,
            UnitPower powerup,
            IEnumerable<GameObject> affected,
            int playerId,
            int depth)
        {
            Charge(simulation, gameObject, powerup);
            TeleportPowerup.Parameters powerupParameters = ContentParser.ParseTeleportParameters(powerup.parameters);
            foreach (GameObject g in affected)
            {
                // Modifiers are added first. An object that rejects them is not moved, spawned at
                // or notified.
                if (!g.AddModifiers(StatsComponent.ParseModifiers(powerup.parameters), powerup.id))
                {
                    continue;
                }

                // The old lane and position are saved before the move so that a spawn lands where
                // the object stood.
                int lane = g.lane;
                float posx = g.posx;

                DestinationUtils.Destination destination = DestinationUtils.CalculateDestination(
                    simulation.globals, powerupParameters.destination, g);

                g.lane = destination.lane;
                g.posx = destination.posx;

                if (powerupParameters.spawn)
                {
                    SpawnPowerup.Spawn(simulation, g, powerup, lane, posx, playerId);
                }

                // Scans every simulation object by index after the move. Any object whose current
                // attack enemy is g receives OnViewAttackIdle.
                for(int i=0;i< simulation.Count();i++)
                {
                    GameObject other = simulation.GetObjectAt(i);
                    AttackComponent attackComponent = other.AttackComponent;
                    if (attackComponent != null && attackComponent.Enemy == g)
                    {
                        other.DispatchEvent("OnViewAttackIdle");
                    }
                }

                // The view event carries the new lane and position and the powerup type.
                ViewEventArgs e = new ViewEventArgs();
                e.type = "OnViewTeleport";
                e.target = g;
                e.position = destination.posx;
                e.lane = destination.lane;
                e.powerType = powerup.type;
                g.DispatchEvent(e);
            }

            return PowerupComponent.State.Recovering;
        }

        public static IEnumerable<GameObject> Charge(
            Simulation simulation,
            GameObject gameObject,
            UnitPower powerup)
        {
            // Targets are chosen from the caster's team, position, lane and speed together with
            // the powerup's influence.
            return InfluenceHelper.Affected(
                simulation, gameObject,
                gameObject.team, gameObject.posx, gameObject.lane, gameObject.Stats.speed,
                powerup.influence);
        }
    }
}
