/*
 * Writes a minion spawner's starting cooldown, pool amount and lane as three values, and reads
 * them back in that order.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Starting state of a player's minion spawner. Field order in Serialize is the wire format.
    /// </summary>
    public class MinionSpawnInitialize
    {
        public void Serialize(Message message)
        {
            message.Add(this.startingAutoCooldown);
            message.Add(this.startingPoolAmount);
            message.Add(this.startingLane);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// The types run float, int, int, so the reader calls GetFloat and then GetInt twice at
        /// matching positions; offset ends three past its start.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.startingAutoCooldown = message.GetFloat(offset++);
            this.startingPoolAmount = message.GetInt(offset++);
            this.startingLane = message.GetInt(offset++);
        }
        public float startingAutoCooldown = 0f;
        public int startingPoolAmount = 0;
        public int startingLane = 0;
    }
}
