using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// The lane a team's minions start on. Field order in Serialize is the wire format.
    /// </summary>
    public class LevelMinionSpawner
    {
        public void Serialize(Message message)
        {
            message.Add(this.team);
            message.Add(this.lane);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.team = message.GetInt(offset++);
            this.lane = message.GetInt(offset++);
        }
        public int team = 0;
        public int lane = 0;
    }
}
