/*
 * Writes one battle stage's settings as seven flat entries and reads them back in the same order,
 * and clones a stage by a round trip through a new message.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A stage of the battle from time seconds on: minion pool, auto spawn, mana reload and spawn modifiers. Field order in Serialize is the wire format.
    /// </summary>
    public class Tier
    {
        public void Serialize(Message message)
        {
            // time and spawnMinionAutoCooldown are ints while spawnMinionPoolCooldown is a float,
            // and each Add must stay paired with the matching Get on parse.
            message.Add(this.time);
            message.Add(this.spawnMinionAutoCooldown);
            message.Add(this.manaReloadMultiplier);
            message.Add(this.spawnModifier);
            message.Add(this.spawnMinionPoolCooldown);
            message.Add(this.spawnMinionPoolSize);
            message.Add(this.spawnMinionPoolStep);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // All seven fields are read with no counts or flags, so a tier always spans seven
            // entries and the next tier in a list starts seven indexes later.
            this.time = message.GetInt(offset++);
            this.spawnMinionAutoCooldown = message.GetInt(offset++);
            this.manaReloadMultiplier = message.GetFloat(offset++);
            this.spawnModifier = message.GetString(offset++);
            this.spawnMinionPoolCooldown = message.GetFloat(offset++);
            this.spawnMinionPoolSize = message.GetInt(offset++);
            this.spawnMinionPoolStep = message.GetInt(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public Tier Copy()
        {
            // The clone reads from index 0, which is where Serialize began writing into the new
            // message.
            Message msg = Message.Create("Tier");
            this.Serialize(msg);
            Tier ret = new Tier();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public int time = 0;
        public int spawnMinionAutoCooldown = 0;
        public float manaReloadMultiplier = 1f;
        public string spawnModifier = string.Empty;
        public float spawnMinionPoolCooldown = 0f;
        public int spawnMinionPoolSize = 0;
        public int spawnMinionPoolStep = 0;
    }
}
