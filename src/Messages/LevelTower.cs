using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A tower of a scene: team (PlayerTeam as int), lane and lane position. Field order in Serialize is the wire format.
    /// </summary>
    public class LevelTower
    {
        public void Serialize(Message message)
        {
            message.Add(this.team);
            message.Add(this.lane);
            message.Add(this.posx);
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
            this.posx = message.GetFloat(offset++);
        }
        public int team = 0;
        public int lane = 0;
        public float posx = 0f;
    }
}
