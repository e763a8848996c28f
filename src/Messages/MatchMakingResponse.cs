using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// The battle room matchmaking assigned: its id, the co-op team id (empty outside co-op) and the battle's
    /// config. Field order in Serialize is the wire format.
    /// </summary>
    public class MatchMakingResponse
    {
        public void Serialize(Message message)
        {
            message.Add(this.roomId);
            message.Add(this.teamId);
            this.config.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.roomId = message.GetString(offset++);
            this.teamId = message.GetString(offset++);
            this.config.ParseFromMessage(message, ref offset);
        }
        public string roomId = string.Empty;
        public string teamId = string.Empty;
        public BattleConfig config = new BattleConfig();
    }
}
