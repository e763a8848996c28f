using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A player input or a server spawn, applied at frame; server spawns carry the first object id and the unit. Field order in Serialize is the wire format.
    /// </summary>
    public class PlayerCommand
    {
        public void Serialize(Message message)
        {
            message.Add(this.playerId);
            message.Add((int)this.buttonId);
            message.Add(this.key);
            message.Add(this.laneId);
            message.Add(this.frame);
            message.Add(this.posx);
            message.Add(this.objectId);
            message.Add(this.unit);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.playerId = message.GetInt(offset++);
            this.buttonId = (Common.GameButton)message.GetInt(offset++);
            this.key = message.GetInt(offset++);
            this.laneId = message.GetInt(offset++);
            this.frame = message.GetInt(offset++);
            this.posx = message.GetFloat(offset++);
            this.objectId = message.GetInt(offset++);
            this.unit = message.GetString(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public PlayerCommand Copy()
        {
            Message msg = Message.Create("PlayerCommand");
            this.Serialize(msg);
            PlayerCommand ret = new PlayerCommand();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public int playerId = 0;
        public Common.GameButton buttonId = 0;
        public int key = 0;
        public int laneId = 0;
        public int frame = 0;
        public float posx = 0f;
        public int objectId = -1;
        public string unit = string.Empty;
    }
}
