/*
 * Defines an internal effect that applies itself to an attack context.
 */
using Messages;

namespace Common
{
    internal interface PassiveEffect
    {
        void Apply(AttackContext context);
    }
}
