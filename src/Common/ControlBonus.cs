/*
 * Tracks a capture point. Each Update gathers the units that pass CanControl. When only one team
 * is present, currentControl moves up by deltaTime for Red and down for Blue, so its sign shows
 * the leading side and its size shows how long that side has led. When the size reaches
 * controlTime, the bonus is activated for the chosen custodian. The control value and the
 * custodian id travel through the state message, with -1 meaning no custodian, and SetStateImpl
 * turns the id back into an object through the simulation.
 */
using System;
using System.Linq;
using Messages;

namespace Common
{
    public class ControlBonus : BonusComponent
    {
        public ControlBonus(GameObject gameObject, Simulation simulation, float radius, float controlTime)
        : base(simulation, gameObject)
        {
            this.radius = radius;
            this.controlTime = controlTime;
            this.currentControl = 0;
        }

        public float ControlTime { get { return controlTime; } }
        public float CurrentControl { get { return currentControl; } }
        public GameObject Custodian { get { return custodian; } }

        protected override void GetStateImpl(GameObjectState s)
        {
            s.bonusState.value1 = currentControl;
            s.bonusState.value2 = custodian == null ? -1 : custodian.gameObjectId;
        }
        protected override void SetStateImpl(GameObjectState s)
        {
            currentControl = s.bonusState.value1;
            var id = (int)s.bonusState.value2;
            custodian = id < 0 ? null : simulation.GetObjectById(id);
        }

        /// <summary>
        /// Only living units on a team count, and they must be on the same lane or in a common zone
        /// and strictly closer than radius along x. A unit without a LivingComponent counts as
        /// alive.
        /// </summary>
        public bool CanControl(GameObject o)
        {
            return
                o.type == GameObjectType.Unit &&
                o.team != PlayerTeam.None &&
                (o.LivingComponent == null || o.LivingComponent.health > 0) &&
                (o.lane == gameObject.lane || GameUtils.CommonZone(simulation.globals, gameObject.posx, o.posx)) &&
                Math.Abs(o.posx - gameObject.posx) < radius;
        }

        public override void Update(float deltaTime)
        {
            if (!claimed)
            {
                if (custodian != null && !CanControl(custodian))
                {
                    custodian = null;
                }

                // The Where query is lazy, so OrderBy below runs it again over the current
                // objects.
                var units = simulation.GetObjects().Where(o => CanControl(o));
                int holders = 0;
                var team = PlayerTeam.None;
                foreach (var unit in units)
                {
                    // A unit from a second team sets holders to -1: a contested point neither gains
                    // control nor loses its custodian.
                    if (team == PlayerTeam.None || unit.team == team)
                    {
                        team = unit.team;
                        ++holders;
                    }
                    else
                    {
                        holders = -1;
                        break;
                    }
                }

                if (holders > 0)
                {
                    // Control accumulates rather than resetting. With controlTime 10, Red holding
                    // for 4 s and then Blue for 6 s leaves the value at -2, which is still short
                    // of either threshold.
                    currentControl += team == PlayerTeam.Red ? deltaTime : -deltaTime;

                    // Units are ranked by x offset scaled by SpeedFactor, and the lowest key wins.
                    // Offsets of at least the object's size keep their own value. Smaller positive
                    // offsets get 3 radius added. Zero or negative offsets are flipped and get 5
                    // radius added.
                    custodian = units.OrderBy(o =>
                        {
                            float d = (o.posx - gameObject.posx) * GameUtils.SpeedFactor(o);
                            if (d >= gameObject.Stats.size)
                                return d;
                            if (d > 0)
                                return d + 3 * radius;
                            return -d + 5 * radius;
                        }).FirstOrDefault();

                    if (Math.Abs(currentControl) >= controlTime)
                    {
                        Activate(custodian, null);
                    }
                }
                else if (holders == 0)
                    custodian = null;
            }
            else
                custodian = null;
        }

        float radius;
        float controlTime;
        float currentControl;
        GameObject custodian;
    }
}
