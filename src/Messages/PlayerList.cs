/*
 * Writes the room's players as a count followed by each player's own entries, and reads them back
 * into a new list in the same order.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// The players in the battle room. Field order in Serialize is the wire format.
    /// </summary>
    public class PlayerList
    {
        public void Serialize(Message message)
        {
            message.Add(this.players.Count);
            foreach (PlayerConnectionData v in this.players) v.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.players = new List<PlayerConnectionData>();
            // Each PlayerConnectionData reads its id, team and username from the shared offset, so
            // a list of two players spans seven entries, count included.
            for (int n = message.GetInt(offset++); n > 0; n--) { PlayerConnectionData v = new PlayerConnectionData(); v.ParseFromMessage(message, ref offset); this.players.Add(v); }
        }
        public List<PlayerConnectionData> players = new List<PlayerConnectionData>();
    }
}
