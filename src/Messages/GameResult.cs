using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// The end of a battle: the winner and the player's updated profile. Field order in Serialize is the wire format.
    /// </summary>
    public class GameResult
    {
        public void Serialize(Message message)
        {
            message.Add((int)this.winner);
            message.Add(this.profile != null);
            if (this.profile != null) this.profile.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.winner = (Common.PlayerTeam)message.GetInt(offset++);
            this.profile = message.GetBoolean(offset++) ? new ServiceMessages.PlayerProfileData() : null;
            if (this.profile != null) this.profile.ParseFromMessage(message, ref offset);
        }
        public Common.PlayerTeam winner = 0;
        public ServiceMessages.PlayerProfileData profile = null;
    }
}
