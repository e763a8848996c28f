/*
 * Flies an object's projectiles and lands them. Launch stores a projectile, tells the view, and
 * starts a ride when asked. Update moves each projectile toward its impact position every frame.
 * Impact deploys the attack on whatever InfluenceHelper.Affected finds at the landing point, ends
 * a ride, and relaunches a chain from there. GetState and SetState copy the in-flight list to and
 * from the saved battle state so a rewind can rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// A projectile in flight: it heads for its target (or a fixed lane position once the target
    /// is gone) and hits what its influence reaches where it lands.
    /// </summary>
    public class Projectile
    {
        public ProjectileConfig config;
        /// <summary>
        /// Current position along the lane. It starts at the launch point and moves by speed times
        /// deltaTime each Update.
        /// </summary>
        public float posx;
        /// <summary>
        /// Not used in flight; it is passed unchanged to DeployAttack on impact and to each chained
        /// relaunch.
        /// </summary>
        public int depth;
        /// <summary>
        /// True when no chain targets were left at launch; the view receives it as the "last"
        /// parameter.
        /// </summary>
        public bool last;
        /// <summary>
        /// The targets still to come when the projectile chains from one to the next.
        /// </summary>
        public List<int> chain = new List<int>();
    }

    /// <summary>
    /// Launches and flies an object's projectiles. A riding projectile carries its owner along
    /// and ends the ride where it lands.
    /// </summary>
    public class ProjectileComponent : Component
    {
        private GameObject gameObject;
        private Simulation simulation;
        /// <summary>
        /// Impact removes entries and a chain relaunch adds one while Update is looping, so Update
        /// walks a copy of this list.
        /// </summary>
        private List<Projectile> projectiles = new List<Projectile>();

        public ProjectileComponent(GameObject gameObject, Simulation simulation)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
        }

        /// <summary>
        /// The projectile this object is riding, if any.
        /// </summary>
        public Projectile Riding
        {
            // Null when no projectile with the ride parameter is in flight.
            get { return projectiles.FirstOrDefault(p => p.config.parameters.ride); }
        }

        public void Attack(GameObject target, PowerType powerType, ProjectileConfig config, int depth, bool last)
        {
            Launch(target, powerType, config, gameObject.posx, depth, last, new List<int>());
        }

        internal void Attack(GameObject target, PowerType powerType, ProjectileConfig config, int depth, List<int> chain)
        {
            // The chain list is stored as it is, not copied, and Impact takes ids off its front,
            // so the caller's list empties as the chain advances.
            Launch(target, powerType, config, gameObject.posx, depth, chain.Count == 0, chain);
        }

        private void Launch(GameObject target, PowerType powerType, ProjectileConfig config, float from, int depth, bool last, List<int> chain)
        {
            config.powerType = powerType;
            config.startPos = from;
            config.target = target;
            // With no target, targetPos and targetLane keep the values already in config, so the
            // projectile flies to that fixed spot.
            if (target != null)
            {
                config.targetPos = target.posx;
                config.targetLane = target.lane;
            }
            // Fixed at launch and not updated while a target moves; for example, launching from 2
            // at a target at 7 gives 5.
            config.reach = Math.Abs(config.targetPos - from);
            Projectile projectile = new Projectile { config = config, posx = from, depth = depth, last = last, chain = chain };
            projectiles.Add(projectile);

            // The view gets the settings as floats, with each flag sent as 1 or 0.
            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = ViewEventArgs.VIEW_PROJECTILE,
                target = target,
                position = config.targetPos,
                lane = config.targetLane,
                powerId = config.powerId,
                powerType = powerType,
                parameters = new Dictionary<string, float>
                {
                    { "speed", config.parameters.speed }, { "ride", config.parameters.ride ? 1 : 0 },
                    { "chain", config.parameters.chain ? 1 : 0 }, { "last", last ? 1 : 0 }, { "depth", depth },
                },
            });
            if (config.parameters.ride && gameObject.MoveComponent != null)
            {
                gameObject.MoveComponent.StartRiding();
            }
        }

        public override void Update(float deltaTime)
        {
            foreach (Projectile projectile in projectiles.ToList())
            {
                ProjectileConfig config = projectile.config;
                // Once the target has left the battle it is dropped, and the projectile keeps
                // flying to the last position and lane recorded for it.
                if (config.target != null && simulation.GetObjectById(config.target.gameObjectId) == null)
                {
                    projectile.config.target = null;
                }
                // While the target lives, the projectile homes in on it by taking its position and
                // lane again every frame.
                if (projectile.config.target != null)
                {
                    projectile.config.targetPos = config.target.posx;
                    projectile.config.targetLane = config.target.lane;
                }
                float impact = projectile.config.ImpactPosition;
                float step = config.parameters.speed * deltaTime;
                // It snaps to the impact point when that point is within one step, which makes the
                // exact comparison below reliable. For example, speed 10 and deltaTime 0.04 give a
                // step of 0.4: from 3 it reaches an impact at 3.3 exactly, but only moves to 3.4
                // toward an impact at 5.
                projectile.posx = Math.Abs(impact - projectile.posx) <= step ? impact : projectile.posx + Math.Sign(impact - projectile.posx) * step;
                if (config.parameters.ride)
                {
                    // The rider is carried along with the projectile and put on the impact lane.
                    gameObject.posx = projectile.posx;
                    gameObject.lane = projectile.config.ImpactLane;
                }
                if (projectile.posx == impact)
                {
                    Impact(projectile);
                }
            }
        }

        private void Impact(Projectile projectile)
        {
            // Removed first, so a chain relaunch below adds a new entry rather than keeping this
            // one.
            projectiles.Remove(projectile);
            ProjectileConfig config = projectile.config;
            AttackDeployContext deploy = new AttackDeployContext(simulation, gameObject, config, projectile.posx);
            List<GameObject> affected = InfluenceHelper.Affected(simulation, gameObject, gameObject.team, projectile.posx, config.ImpactLane,
                GameUtils.SpeedFactor(gameObject), config.influence).ToList();
            GameUtils.DeployAttack(deploy, affected, projectile.depth);

            // The ride is ended through whichever of the two components exists, and then the view
            // is told.
            if (config.parameters.ride)
            {
                if (gameObject.MoveComponent != null)
                {
                    gameObject.MoveComponent.OnProjectileRiddenDeath(null);
                }
                if (gameObject.PowerupComponent != null)
                {
                    gameObject.PowerupComponent.OnProjectileRiddenDeath(null);
                }
                gameObject.DispatchEvent(ViewEventArgs.VIEW_RIDE_END, gameObject);
            }

            // A chain jumps on from where it landed to the next of its targets still alive.
            GameObject next = null;
            // Ids that no longer resolve to an object are skipped. For example, with chain [4, 9]
            // and object 4 gone, both ids are taken off, 9 becomes next, and the new launch is
            // marked last.
            while (next == null && projectile.chain.Count > 0)
            {
                next = simulation.GetObjectById(projectile.chain[0]);
                projectile.chain.RemoveAt(0);
            }
            if (next != null)
            {
                // Launch resets startPos, target and reach, so the next jump measures from the
                // landing point.
                Launch(next, config.powerType, config, projectile.posx, projectile.depth, projectile.chain.Count == 0, projectile.chain);
            }
        }

        public override void SetState(GameObjectState state)
        {
            // Only the data is rebuilt: no view event is sent and no ride is restarted here. The
            // target is looked up again by its saved id.
            projectiles = state.projectiles.Select(p => new Projectile
            {
                posx = p.posx,
                depth = p.depth,
                last = p.last,
                chain = new List<int>(p.chain),
                config = new ProjectileConfig
                {
                    powerId = p.powerId,
                    parameters = p.parameters.Copy(),
                    hitParams = p.hitParams.Copy(),
                    influence = p.influence,
                    statModifiers = new List<string>(p.statModifiers),
                    powerType = p.powerType,
                    startPos = p.startPos,
                    targetPos = p.targetPos,
                    targetLane = p.targetLane,
                    target = simulation.GetObjectById(p.targetId),
                    shoveToTarget = p.shoveToTarget,
                    shoveTarget = p.shoveTarget,
                    reach = p.reach,
                },
            }).ToList();
        }

        public override void GetState(GameObjectState state)
        {
            // Parameters, hit parameters and lists are copied so the saved state does not change
            // with the live projectile. A missing target is saved as -1, and a null modifier list
            // is saved as an empty one.
            state.projectiles = projectiles.Select(p => new ProjectileState
            {
                targetId = p.config.target != null ? p.config.target.gameObjectId : -1,
                powerId = p.config.powerId,
                parameters = p.config.parameters.Copy(),
                hitParams = p.config.hitParams.Copy(),
                influence = p.config.influence,
                statModifiers = new List<string>(p.config.statModifiers ?? new List<string>()),
                powerType = p.config.powerType,
                posx = p.posx,
                startPos = p.config.startPos,
                targetPos = p.config.targetPos,
                targetLane = p.config.targetLane,
                shoveToTarget = p.config.shoveToTarget,
                shoveTarget = p.config.shoveTarget,
                reach = p.config.reach,
                depth = p.depth,
                last = p.last,
                chain = new List<int>(p.chain),
            }).ToList();
        }
    }
}
