using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// A power that hits what its influence reaches at charge time with the hit parameters and
    /// stat modifiers of its parameters.
    /// </summary>
    public static class GenericPowerup
    {
        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return InfluenceHelper.Affected(simulation, gameObject, gameObject.team, gameObject.posx, gameObject.lane, gameObject.Stats.speed, powerup.influence);
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, IEnumerable<GameObject> targets, int depth)
        {
            HitParams hitParams = ContentParser.ParseHitParams(powerup.parameters);
            GameUtils.DeployAttack(new AttackDeployContext(simulation, gameObject, powerup, hitParams), targets.ToList(), depth);
            return PowerupComponent.State.Recovering;
        }
    }

    /// <summary>
    /// A power that only changes stats: its targets get the power's modifiers and no hit.
    /// </summary>
    public static class ModifyStatsPowerup
    {
        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return GenericPowerup.Charge(simulation, gameObject, powerup);
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, IEnumerable<GameObject> targets, int depth)
        {
            GameUtils.DeployAttack(new AttackDeployContext(simulation, gameObject, powerup, new HitParams()), targets.ToList(), depth);
            return PowerupComponent.State.Recovering;
        }
    }

    /// <summary>
    /// A power that shoots a projectile at each target found at charge time (projectile_influence
    /// decides what it hits where it lands), or one that jumps from target to target when it
    /// chains. With no target it shoots at the ground ahead, unless proj_shoot_ground is off. A
    /// riding projectile keeps the power deploying until it lands.
    /// </summary>
    public static class ProjectilePowerup
    {
        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return GenericPowerup.Charge(simulation, gameObject, powerup);
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, IEnumerable<GameObject> targets, int depth)
        {
            ProjectileConfig config = new ProjectileConfig();
            config.powerId = powerup.id;
            config.parameters = ContentParser.ParseProjectileParams(powerup.parameters);
            config.hitParams = ContentParser.ParseHitParams(powerup.parameters);
            config.statModifiers = powerup.parameters;
            config.influence = powerup.projectile_influence ?? powerup.influence;
            config.targetLane = gameObject.lane;
            config.targetPos = gameObject.posx + GameUtils.SpeedFactor(gameObject) *
                (config.parameters.groundTarget > 0 ? config.parameters.groundTarget : powerup.influence.distance);
            if (config.hitParams.shove_to_distance)
            {
                config.shoveToTarget = true;
                config.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject) * config.hitParams.shove_amount;
            }

            List<GameObject> targetList = targets.ToList();
            ProjectileComponent projectiles = gameObject.ProjectileComponent;
            if (targetList.Count == 0)
            {
                if (!config.parameters.shootGround)
                {
                    return PowerupComponent.State.Recovering;
                }
                projectiles.Attack(null, powerup.type, config, depth, true);
            }
            else if (config.parameters.chain)
            {
                projectiles.Attack(targetList[0], powerup.type, config, depth, targetList.Skip(1).Select(o => o.gameObjectId).ToList());
            }
            else
            {
                for (int i = 0; i < targetList.Count; i++)
                {
                    projectiles.Attack(targetList[i], powerup.type, config, depth, i == targetList.Count - 1);
                }
            }
            return config.parameters.ride ? PowerupComponent.State.Deploying : PowerupComponent.State.Recovering;
        }
    }

    /// <summary>
    /// A power that leaves a trap at its destination: the trap hits what its influence reaches,
    /// hits times (at least once), waiting hit_cooldown between hits; with launch_now off it first
    /// waits one cooldown.
    /// </summary>
    public static class PlaceTrapPowerup
    {
        public class Parameters
        {
            public int hits;
            public float cooldown;
            public bool launch_now;
        }

        public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, UnitPower powerup)
        {
            return Enumerable.Empty<GameObject>();
        }

        public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, UnitPower powerup, int depth)
        {
            Parameters parameters = ContentParser.ParsePlaceTrapParams(powerup.parameters);
            DestinationUtils.Destination destination = DestinationUtils.CalculateDestination(simulation.globals,
                ContentParser.ParseDestinationParameters(powerup.parameters), gameObject);
            GameObjectContainer.Trap trap = new GameObjectContainer.Trap();
            trap.simulation = simulation;
            trap.attacker = gameObject;
            trap.team = gameObject.team;
            trap.powerId = powerup.id;
            trap.influence = powerup.influence;
            trap.statModifiers = powerup.parameters;
            trap.hitParams = ContentParser.ParseHitParams(powerup.parameters);
            trap.powerType = powerup.type;
            trap.lane = destination.lane;
            trap.posx = destination.posx;
            trap.hits = parameters.hits;
            trap.cooldown = parameters.cooldown;
            trap.timer = parameters.launch_now ? 0 : parameters.cooldown;
            simulation.AddTrap(trap);
            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = ViewEventArgs.VIEW_DEPLOY,
                target = gameObject,
                position = destination.posx,
                lane = destination.lane,
                powerId = powerup.id,
                powerType = powerup.type,
                parameters = new Dictionary<string, float> { { "depth", depth } },
            });
            return PowerupComponent.State.Recovering;
        }
    }
}
