using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A change to one stat: value = (original + sum) * (1 + factor), for time seconds (0 lasts), grouped by id. Field order in Serialize is the wire format.
    /// </summary>
    public class StatModifier
    {
        public void Serialize(Message message)
        {
            message.Add(this.field);
            message.Add(this.sum);
            message.Add(this.factor);
            message.Add(this.time);
            message.Add((int)this.flags);
            message.Add(this.id);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.field = message.GetString(offset++);
            this.sum = message.GetFloat(offset++);
            this.factor = message.GetFloat(offset++);
            this.time = message.GetFloat(offset++);
            this.flags = (Common.StatModifierFlags)message.GetInt(offset++);
            this.id = message.GetString(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public StatModifier Copy()
        {
            Message msg = Message.Create("StatModifier");
            this.Serialize(msg);
            StatModifier ret = new StatModifier();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public string field = string.Empty;
        public float sum = 0f;
        public float factor = 0f;
        public float time = 0f;
        public Common.StatModifierFlags flags = 0;
        public string id = string.Empty;
    }
}
