using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
    /// <summary>
    /// The battle's objects in update order, the ones that died (the pool) and the traps on the
    /// lanes. Adding or removing an object replaces the list, so a query running over the old
    /// one is not disturbed.
    /// </summary>
    public class GameObjectContainer
    {
        /// <summary>
        /// A trap left by a PlaceTrap power, hitting its influence on its own.
        /// </summary>
        public class Trap
        {
            public Simulation simulation;
            public GameObject attacker;
            public PlayerTeam team;
            public string powerId;
            public Influence influence;
            public List<string> statModifiers;
            public HitParams hitParams;
            public PowerType powerType;
            public int lane;
            public float posx;
            public int hits;
            public float cooldown;
            public float timer;
        }

        private List<GameObject> objects = new List<GameObject>();
        private List<GameObject> pool = new List<GameObject>();
        internal List<Trap> traps = new List<Trap>();

        internal List<GameObject> Objects
        {
            get { return objects; }
            set { objects = value; }
        }

        internal List<GameObject> Pool
        {
            get { return pool; }
        }

        internal void Add(GameObject o)
        {
            o.removed = false;
            objects = new List<GameObject>(objects) { o };
        }

        /// <summary>
        /// Moves a live object to the pool; false when it was not live.
        /// </summary>
        internal bool Remove(GameObject o)
        {
            if (o.removed || !objects.Contains(o))
            {
                return false;
            }
            o.removed = true;
            objects = objects.Where(x => x != o).ToList();
            pool.Add(o);
            return true;
        }

        internal GameObject Find(int id)
        {
            return objects.FirstOrDefault(o => o.gameObjectId == id);
        }

        /// <summary>
        /// A live object, or else a dead one, with that id.
        /// </summary>
        internal GameObject FindAny(int id)
        {
            return Find(id) ?? pool.LastOrDefault(o => o.gameObjectId == id);
        }
    }
}
