/*
 * Creates an item that the nearest unit within radius claims. The unit must be on the same lane or
 * in a common zone, and on the given team when one is set. Claiming moves the item onto the
 * claimer's x position and lane. After that, each Update looks up claimerId and snaps the item to
 * that unit again, so it travels with it. When the lookup returns null, the item stays where it
 * is.
 */
using System.Linq;

namespace Common
{
    public class Pickup : BonusComponent
    {
        public Pickup(GameObject gameObject, Simulation simulation, float radius, PlayerTeam team = PlayerTeam.None)
        : base(simulation, gameObject)
        {
            this.radius = radius;
            this.team = team;
        }

        private void Follow(GameObject claimer)
        {
            gameObject.posx = claimer.posx;
            gameObject.lane = claimer.lane;
        }

        public override void Update(float deltaTime)
        {
            if (!claimed)
            {
                float posx = gameObject.posx;
                int lane = gameObject.lane;

                // Distance is only measured along x, and the closest qualifying unit wins.
                // PlayerTeam.None accepts units of any team.
                var claimer = simulation.GetObjects().Where(o =>
                    o.type == GameObjectType.Unit &&
                    (team == PlayerTeam.None || o.team == team) &&
                    (o.lane == lane || GameUtils.CommonZone(simulation.globals, posx, o.posx)) &&
                    System.Math.Abs(o.posx - posx) < radius).OrderBy(o => System.Math.Abs(o.posx - posx)).FirstOrDefault();
                if (claimer != null)
                {
                    Follow(claimer);
                    Activate(claimer);
                }
            }
            else
            {
                var claimer = simulation.GetObjectById(claimerId);
                if (claimer != null)
                {
                    Follow(claimer);
                }
            }
        }

        float radius;
        PlayerTeam team;
    }
}
