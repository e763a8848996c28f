/*
 * Writes a unit's name, types and level, with its optional stats and powers, into a message and
 * reads them back, and clones a unit by a round trip. Each optional part sits behind a presence
 * flag. The nested stats, power and passive types write and read their own entries through the
 * same offset, so a unit's entries can contain whole powers, which can in turn contain units.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Everything needed to create one unit: stats and powers, with its level applied. Field order in Serialize is the wire format.
    /// </summary>
    public class UnitDescription
    {
        public void Serialize(Message message)
        {
            message.Add(this.name);
            message.Add((int)this.type);
            message.Add((int)this.unitType);
            message.Add(this.level);
            message.Add(this.stats != null);
            if (this.stats != null) this.stats.Serialize(message);
            message.Add(this.active != null);
            if (this.active != null) this.active.Serialize(message);
            message.Add(this.automatic != null);
            if (this.automatic != null) this.automatic.Serialize(message);
            message.Add(this.passive != null);
            if (this.passive != null) this.passive.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.name = message.GetString(offset++);
            this.type = (Common.GameObjectType)message.GetInt(offset++);
            this.unitType = (Common.UnitType)message.GetInt(offset++);
            this.level = message.GetInt(offset++);
            // stats starts as a new object, yet a false flag here sets it to null, so a parsed or
            // copied unit can lack stats even though a newly built one never does.
            this.stats = message.GetBoolean(offset++) ? new UnitStats() : null;
            if (this.stats != null) this.stats.ParseFromMessage(message, ref offset);
            // active and automatic are both UnitPower and are read in that order, so swapping them
            // in either method would hand each power the other's entries.
            this.active = message.GetBoolean(offset++) ? new UnitPower() : null;
            if (this.active != null) this.active.ParseFromMessage(message, ref offset);
            this.automatic = message.GetBoolean(offset++) ? new UnitPower() : null;
            if (this.automatic != null) this.automatic.ParseFromMessage(message, ref offset);
            this.passive = message.GetBoolean(offset++) ? new PassivePower() : null;
            if (this.passive != null) this.passive.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public UnitDescription Copy()
        {
            // Copy rebuilds every nested power and stats object from the message, so the clone
            // shares none of them with the source.
            Message msg = Message.Create("UnitDescription");
            this.Serialize(msg);
            UnitDescription ret = new UnitDescription();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public string name = string.Empty;
        public Common.GameObjectType type = 0;
        public Common.UnitType unitType = 0;
        public int level = 0;
        public UnitStats stats = new UnitStats();
        public UnitPower active = null;
        public UnitPower automatic = null;
        public PassivePower passive = null;
    }
}
