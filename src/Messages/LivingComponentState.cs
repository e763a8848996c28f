/*
 * Writes a living component's three floats to a message and reads them back in the same order,
 * taking three slots from the given offset.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved LivingComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class LivingComponentState
    {
        public void Serialize(Message message)
        {
            message.Add(this.health);
            message.Add(this.stunCooldown);
            message.Add(this.evasionTime);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Offset moves by exactly three, so a parent parser continues right after evasionTime.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.health = message.GetFloat(offset++);
            this.stunCooldown = message.GetFloat(offset++);
            this.evasionTime = message.GetFloat(offset++);
        }
        public float health = 0f;
        public float stunCooldown = 0f;
        public float evasionTime = 0f;
    }
}
