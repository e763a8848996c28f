/*
 * Saves a mana component as three floats, mana, superCharge and reload multiplier, in a fixed
 * order that the parser mirrors.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved ManaComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class ManaComponentState
    {
        public void Serialize(Message message)
        {
            message.Add(this.mana);
            message.Add(this.superCharge);
            message.Add(this.manaReloadMultiplier);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Consumes three slots; reading from an offset shifted by one would load mana's value into
        /// superCharge, and so on down the line.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.mana = message.GetFloat(offset++);
            this.superCharge = message.GetFloat(offset++);
            this.manaReloadMultiplier = message.GetFloat(offset++);
        }
        public float mana = 0f;
        public float superCharge = 0f;
        /// <summary>
        /// An unparsed instance defaults this to 1, unlike the two fields above it.
        /// </summary>
        public float manaReloadMultiplier = 1f;
    }
}
