/*
 * Base for pickups that a unit claims. Activate moves the pickup to the claimer's team and owner,
 * shows the activation, then either fires its active power, set to die once that power ends, or
 * removes it at once through OnUnitDied. Subclasses add their own saved fields through
 * SetStateImpl and GetStateImpl, which the base calls after restoring or writing claimed and
 * claimerId.
 */
using Messages;
using System.Collections.Generic;

namespace Common
{
    public abstract class BonusComponent : Component
    {
        protected int claimerId;
        protected Simulation simulation;
        protected GameObject gameObject;

        public BonusComponent(Simulation simulation, GameObject gameObject)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
        }

        protected bool claimed { get; private set; }

        public bool Claimed
        {
            get { return claimed; }
        }

        protected void Activate(GameObject claimer, Dictionary<string, float> viewParameters=null)
        {
            claimed = true;
            claimerId = claimer.gameObjectId;
            gameObject.team = claimer.team;
            gameObject.owner = claimer.owner;

            gameObject.DispatchEvent(new ViewEventArgs
            {
                type = "OnViewBonusActivate",
                target = claimer,
                powerType = PowerType.Active,
                position = gameObject.posx,
                lane = gameObject.lane,
                parameters = viewParameters
            });

            var pc = gameObject.PowerupComponent;
            if (pc != null)
            {
                // Copies the player id from the claimer's PowerupComponent, so a claimer of a
                // pickup that has a powerup needs one too.
                pc.playerId = claimer.PowerupComponent.playerId;
                pc.Charge(PowerType.Active);
                pc.mustDieAfterPowerup = true;
            }
            else
            {
                // Without a powerup, the pickup dies at once through a context that has no
                // attacker.
                GameUtils.OnUnitDied(new AttackContext(null, gameObject, simulation, new HitParams()));
            }
        }

        protected virtual void SetStateImpl(GameObjectState s)
        {
        }

        protected virtual void GetStateImpl(GameObjectState s)
        {
        }

        public override void SetState(GameObjectState s)
        {
            claimed = s.bonusState.claimed;
            claimerId = s.bonusState.claimerId;

            SetStateImpl(s);
        }

        public override void GetState(GameObjectState s)
        {
            s.bonusState = new BonusComponentState();
            s.bonusState.claimed = this.claimed;
            s.bonusState.claimerId = this.claimerId;
            GetStateImpl(s);
        }

        /// <summary>
        /// By default a pickup takes no damage; subclasses can override this.
        /// </summary>
        internal virtual void OnAttacked(AttackContext context, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;
        }
    }
}
