/*
 * Keeps a separate health pool for each team, both starting at the given hp. Attacks from a Red or
 * Blue attacker go to GameUtils.DoDamage against that team's pool, with OnDeath as the callback.
 * OnDeath clamps both pools at zero and activates the bonus for that attacker. Only the two pools
 * travel through the state message; hp keeps the starting value.
 */
namespace Common
{
    public class BreakBonus : BonusComponent
    {
        public BreakBonus(GameObject gameObject, Simulation simulation, float hp)
        : base(simulation, gameObject)
        {
            this.hp = hp;
            this.redHP = hp;
            this.blueHP = hp;
        }

        public float Hp { get { return hp; } }
        public float RedHP { get { return redHP; } }
        public float BlueHP { get { return blueHP; } }

        public override void Update(float deltaTime)
        {
        }

        protected override void GetStateImpl(Messages.GameObjectState s)
        {
            s.bonusState.value1 = redHP;
            s.bonusState.value2 = blueHP;
        }
        protected override void SetStateImpl(Messages.GameObjectState s)
        {
            redHP = s.bonusState.value1;
            blueHP = s.bonusState.value2;
        }

        internal override void OnAttacked(AttackContext context, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;
            // Once the bonus is claimed, or when there is no attacker, both outputs stay zero.
            // Attackers of any team other than Red or Blue also fall through the switch and do
            // zero damage.
            if (!claimed && context.attacker != null)
            {
                switch (context.attacker.team)
                {
                    case PlayerTeam.Red:
                        GameUtils.DoDamage(context, 0, 0, ref redHP, out damageDone, out magicDamageDone, OnDeath);
                        break;
                    case PlayerTeam.Blue:
                        GameUtils.DoDamage(context, 0, 0, ref blueHP, out damageDone, out magicDamageDone, OnDeath);
                        break;
                }
            }
        }

        void OnDeath(AttackContext context)
        {
            // Both pools are clamped, not just the one that was hit, so the synced values never go
            // below zero.
            if (redHP < 0)
                redHP = 0;
            if (blueHP < 0)
                blueHP = 0;
            Activate(context.attacker);
        }

        float hp;

        private float redHP;
        private float blueHP;
    }
}
