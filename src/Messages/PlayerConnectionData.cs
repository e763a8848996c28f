using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A player in the battle room: connection id, team and name. Field order in Serialize is the wire format.
    /// </summary>
    public class PlayerConnectionData
    {
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add((int)this.team);
            message.Add(this.username);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetInt(offset++);
            this.team = (Common.PlayerTeam)message.GetInt(offset++);
            this.username = message.GetString(offset++);
        }
        public int id = 0;
        public Common.PlayerTeam team = 0;
        public string username = string.Empty;
    }
}
