using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Area of a basic attack: radius, and the damage percentages for the nearest victim and the others. Field order in Serialize is the wire format.
    /// </summary>
    public class AreaAttack
    {
        public void Serialize(Message message)
        {
            message.Add(this.radius);
            message.Add(this.first);
            message.Add(this.others);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.radius = message.GetFloat(offset++);
            this.first = message.GetFloat(offset++);
            this.others = message.GetFloat(offset++);
        }
        public float radius = 0f;
        public float first = 0f;
        public float others = 0f;
    }
}
