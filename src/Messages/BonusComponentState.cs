/*
 * Writes a saved bonus's claimed flag, claimer id and two values into a Message as four
 * consecutive entries, and reads them back in the same order; the offset overload moves a shared
 * cursor so an enclosing message can go on parsing after them.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved BonusComponent; value1 and value2 belong to the bonus kind. Field order in Serialize is the wire format.
    /// </summary>
    public class BonusComponentState
    {
        public void Serialize(Message message)
        {
            message.Add(this.claimed);
            message.Add(this.claimerId);
            message.Add(this.value1);
            message.Add(this.value2);
        }
        public void ParseFromMessage(Message message)
        {
            // Starting at entry 0 means the state must be the message's first content when parsed
            // on its own.
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each read takes the current offset, then increments it; called with offset 3, it reads
        /// entries 3 to 6 and leaves offset at 7.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.claimed = message.GetBoolean(offset++);
            this.claimerId = message.GetInt(offset++);
            this.value1 = message.GetFloat(offset++);
            this.value2 = message.GetFloat(offset++);
        }
        public bool claimed = false;
        public int claimerId = 0;
        public float value1 = 0f;
        public float value2 = 0f;
    }
}
