/*
 * Writes two floats and then four booleans as six consecutive message values, and reads them back
 * in the same order so a parent state can embed them.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved AutomaticComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class AutomaticComponentState
    {
        public void Serialize(Message message)
        {
            message.Add(this.cooldown);
            message.Add(this.timeSinceLastAttack);
            message.Add(this.attacked);
            message.Add(this.attack);
            message.Add(this.cooldownActive);
            message.Add(this.once);
        }
        /// <summary>
        /// Starts reading at the first value, for a message that holds only this state.
        /// </summary>
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Consumes exactly six slots and leaves offset just past them: parsing from offset 10
        /// reads slots 10 through 15 and hands offset 16 back to the caller.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.cooldown = message.GetFloat(offset++);
            this.timeSinceLastAttack = message.GetFloat(offset++);
            this.attacked = message.GetBoolean(offset++);
            this.attack = message.GetBoolean(offset++);
            this.cooldownActive = message.GetBoolean(offset++);
            this.once = message.GetBoolean(offset++);
        }
        public float cooldown = 0f;
        public float timeSinceLastAttack = 0f;
        public bool attacked = false;
        public bool attack = false;
        public bool cooldownActive = false;
        public bool once = false;
    }
}
