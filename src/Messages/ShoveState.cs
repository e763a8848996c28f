using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A shove in progress. Field order in Serialize is the wire format.
    /// </summary>
    public class ShoveState
    {
        public void Serialize(Message message)
        {
            message.Add(this.speed);
            message.Add(this.time);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.speed = message.GetFloat(offset++);
            this.time = message.GetFloat(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public ShoveState Copy()
        {
            Message msg = Message.Create("ShoveState");
            this.Serialize(msg);
            ShoveState ret = new ShoveState();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public float speed = 0f;
        public float time = 0f;
    }
}
