/*
 * Writes the lent-heroes state as a counted list of SponsoredUnit records, a counted list of Army
 * records, then the use count and start time, and parses them back in that order through a shared
 * offset. SponsoredUnit writes six fixed values, while Army's length comes from its own Serialize.
 * The army list can therefore only be read after the unit list has been fully parsed.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// Heroes lent to the player for a while, the armies saved before they were equipped, how
    /// often they were used and when the offer started.
    /// </summary>
    public class SponsoredHeroes
    {
        public SponsoredHeroes()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.units.Count);
            foreach (SponsoredUnit u in this.units)
            {
                u.Serialize(message);
            }
            message.Add(this.previous_army.Count);
            foreach (Army a in this.previous_army)
            {
                a.Serialize(message);
            }
            message.Add(this.timesUsed);
            // started is sent as its ToBinary long, which FromBinary turns back into a DateTime
            // with the same Kind.
            message.Add(this.started.ToBinary());
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Both lists are rebuilt from their counts. count is reused for the second list only
            // after the first loop has moved offset past every unit.
            int count = message.GetInt(offset++);
            this.units = new List<SponsoredUnit>();
            for (int i = 0; i < count; i++)
            {
                SponsoredUnit u = new SponsoredUnit();
                u.ParseFromMessage(message, ref offset);
                this.units.Add(u);
            }
            count = message.GetInt(offset++);
            this.previous_army = new List<Army>();
            for (int i = 0; i < count; i++)
            {
                Army a = new Army();
                a.ParseFromMessage(message, ref offset);
                this.previous_army.Add(a);
            }
            this.timesUsed = message.GetInt(offset++);
            this.started = System.DateTime.FromBinary(message.GetLong(offset++));
        }
        public List<SponsoredUnit> units = new List<SponsoredUnit>();
        public List<Army> previous_army = new List<Army>();
        public int timesUsed = 0;
        public System.DateTime started = System.DateTime.MinValue;
    }

    [System.Diagnostics.DebuggerDisplayAttribute("{name} lvl {level}")]
    public class SponsoredUnit
    {
        public SponsoredUnit()
        {
        }
        /// <summary>
        /// Writes six values per unit in this fixed order, so two units take twelve values after
        /// their count.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.name);
            message.Add(this.level);
            message.Add(this.power_level);
            message.Add(this.auto_level);
            message.Add(this.canEquip);
            message.Add(this.isEquipped);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.name = message.GetString(offset++);
            this.level = message.GetInt(offset++);
            this.power_level = message.GetInt(offset++);
            this.auto_level = message.GetInt(offset++);
            this.canEquip = message.GetBoolean(offset++);
            this.isEquipped = message.GetBoolean(offset++);
        }
        public string name = string.Empty;
        public int level = 0;
        public int power_level = 0;
        public int auto_level = 0;
        public bool canEquip = false;
        public bool isEquipped = false;
    }
}
