/*
 * Stores an attack component's cooldown, previous attack speed, state and enemy ID in a Message
 * and restores them. Serialize and ParseFromMessage must keep the same field order, because values
 * are read back purely by position. The offset overload advances a shared cursor, so this state
 * can be read from inside a larger message.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved AttackComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class AttackComponentState
    {
        public void Serialize(Message message)
        {
            message.Add(this.cooldown);
            message.Add(this.previousAttackSpeed);
            message.Add((int)this.state);
            message.Add(this.enemyID);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.cooldown = message.GetFloat(offset++);
            this.previousAttackSpeed = message.GetFloat(offset++);
            // The state travels as an int and is cast back, so the numeric values of the State
            // enum must not change between the sender and the reader.
            this.state = (Common.AttackComponent.State)message.GetInt(offset++);
            this.enemyID = message.GetInt(offset++);
        }
        public float cooldown = 0f;
        public float previousAttackSpeed = 0f;
        public Common.AttackComponent.State state = 0;
        public int enemyID = -1;
    }
}
