using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A full restore: the start info to rebuild the battle from, and the state to set. Field order in Serialize is the wire format.
    /// </summary>
    public class GameStateRestore
    {
        public void Serialize(Message message)
        {
            message.Add(this.startInfo != null);
            if (this.startInfo != null) this.startInfo.Serialize(message);
            message.Add(this.state != null);
            if (this.state != null) this.state.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.startInfo = message.GetBoolean(offset++) ? new GameStartInfo() : null;
            if (this.startInfo != null) this.startInfo.ParseFromMessage(message, ref offset);
            this.state = message.GetBoolean(offset++) ? new GameStateUpdate() : null;
            if (this.state != null) this.state.ParseFromMessage(message, ref offset);
        }
        public GameStartInfo startInfo = null;
        public GameStateUpdate state = null;
    }
}
