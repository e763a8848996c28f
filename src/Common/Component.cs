/*
 * Base for per-object behaviour: Start, PostLoad and OnAdded are optional hooks, while ticking,
 * saving and restoring must be written by every component.
 */
using Messages;

namespace Common
{
    public abstract class Component
    {
        public virtual void Start()
        {
        }

        public virtual void PostLoad()
        {
        }

        public abstract void Update(float deltaTime);
        public abstract void SetState(GameObjectState state);
        public abstract void GetState(GameObjectState state);

        public virtual void OnAdded()
        {
        }
    }
}
