/*
 * Saves a minion spawner component as five values, tier, lane, two cooldowns and pool amount,
 * which ParseFromMessage reads back in the same order from a shared offset.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved MinionSpawnerComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class MinionSpawnerState
    {
        public void Serialize(Message message)
        {
            message.Add(this.tierNum);
            message.Add(this.lane);
            message.Add(this.autoCooldown);
            message.Add(this.poolCooldown);
            message.Add(this.poolAmount);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads int, int, float, float, int; swapping the two cooldowns here or in Serialize alone
        /// would silently exchange their values, since both are floats.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.tierNum = message.GetInt(offset++);
            this.lane = message.GetInt(offset++);
            this.autoCooldown = message.GetFloat(offset++);
            this.poolCooldown = message.GetFloat(offset++);
            this.poolAmount = message.GetInt(offset++);
        }
        public int tierNum = 0;
        public int lane = 0;
        public float autoCooldown = 0f;
        public float poolCooldown = 0f;
        public int poolAmount = 0;
    }
}
