/*
 * Stores a pending attack round in a Message and restores it, reading the fields in the same order
 * they were written. HitParams is optional: a boolean flag goes first, and its fields follow only
 * when the flag is true. The offset passed by ref is advanced past every value read, including
 * those that HitParams reads, so the fields after it stay aligned.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A pending round of a fractioned attack, due in time seconds. Field order in Serialize is the wire format.
    /// </summary>
    public class AttackContextState
    {
        public void Serialize(Message message)
        {
            message.Add(this.attackerId);
            message.Add(this.enemyId);
            // The presence flag lets a null hitParams round-trip. Without it, the reader could not
            // tell whether the next values belong to HitParams or are the element.
            message.Add(this.hitParams != null);
            if (this.hitParams != null) this.hitParams.Serialize(message);
            message.Add((int)this.element);
            message.Add(this.currentRound);
            message.Add(this.time);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.attackerId = message.GetInt(offset++);
            this.enemyId = message.GetInt(offset++);
            this.hitParams = message.GetBoolean(offset++) ? new HitParams() : null;
            // HitParams shares the same offset, so after it returns, offset points at the element
            // value.
            if (this.hitParams != null) this.hitParams.ParseFromMessage(message, ref offset);
            this.element = (Common.Element)message.GetInt(offset++);
            this.currentRound = message.GetInt(offset++);
            this.time = message.GetFloat(offset++);
        }
        public int attackerId = -1;
        public int enemyId = -1;
        public HitParams hitParams = null;
        public Common.Element element = 0;
        public int currentRound = 0;
        public float time = 0f;
    }
}
