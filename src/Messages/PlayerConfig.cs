/*
 * Writes one player's battle setup into a message and reads it back. Each optional child is
 * preceded by a boolean presence flag, and its own entries follow only when it is present. Each
 * list is preceded by its count. The child types write and read their own entries through the
 * shared offset, so one message holds the whole nested tree in a single order.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// One player's side of a battle: profile, leader, heroes, tower, minion and tiers. Field order in Serialize is the wire format.
    /// </summary>
    public class PlayerConfig
    {
        public void Serialize(Message message)
        {
            // The flag tells the reader whether to build a child. With a connection present, index
            // 0 is true, the connection's id, team and username fill indexes 1 to 3, and the
            // profile flag sits at index 4.
            message.Add(this.connection != null);
            if (this.connection != null) this.connection.Serialize(message);
            message.Add(this.profile != null);
            if (this.profile != null) this.profile.Serialize(message);
            message.Add(this.leader != null);
            if (this.leader != null) this.leader.Serialize(message);
            message.Add(this.units.Count);
            foreach (UnitDescription v in this.units) v.Serialize(message);
            message.Add(this.tower != null);
            if (this.tower != null) this.tower.Serialize(message);
            message.Add(this.minion != null);
            if (this.minion != null) this.minion.Serialize(message);
            message.Add(this.tiers.Count);
            foreach (Tier v in this.tiers) v.Serialize(message);
            message.Add(this.minionSpawnInit != null);
            if (this.minionSpawnInit != null) this.minionSpawnInit.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each child is created only when its flag reads true, and it then parses from the same
        /// ref offset, which leaves offset just past that child's entries for the next field. An
        /// absent child is set to null rather than left at its old value.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.connection = message.GetBoolean(offset++) ? new PlayerConnectionData() : null;
            if (this.connection != null) this.connection.ParseFromMessage(message, ref offset);
            this.profile = message.GetBoolean(offset++) ? new ServiceMessages.PublicProfile() : null;
            if (this.profile != null) this.profile.ParseFromMessage(message, ref offset);
            this.leader = message.GetBoolean(offset++) ? new UnitDescription() : null;
            if (this.leader != null) this.leader.ParseFromMessage(message, ref offset);
            this.units = new List<UnitDescription>();
            // units and tiers are rebuilt as new lists, and each element parses its own entries in
            // turn.
            for (int n = message.GetInt(offset++); n > 0; n--) { UnitDescription v = new UnitDescription(); v.ParseFromMessage(message, ref offset); this.units.Add(v); }
            this.tower = message.GetBoolean(offset++) ? new UnitDescription() : null;
            if (this.tower != null) this.tower.ParseFromMessage(message, ref offset);
            this.minion = message.GetBoolean(offset++) ? new UnitDescription() : null;
            if (this.minion != null) this.minion.ParseFromMessage(message, ref offset);
            this.tiers = new List<Tier>();
            for (int n = message.GetInt(offset++); n > 0; n--) { Tier v = new Tier(); v.ParseFromMessage(message, ref offset); this.tiers.Add(v); }
            this.minionSpawnInit = message.GetBoolean(offset++) ? new MinionSpawnInitialize() : null;
            if (this.minionSpawnInit != null) this.minionSpawnInit.ParseFromMessage(message, ref offset);
        }
        public PlayerConnectionData connection = null;
        public ServiceMessages.PublicProfile profile = null;
        public UnitDescription leader = null;
        public List<UnitDescription> units = new List<UnitDescription>();
        public UnitDescription tower = null;
        public UnitDescription minion = null;
        public List<Tier> tiers = new List<Tier>();
        public MinionSpawnInitialize minionSpawnInit = null;
    }
}
