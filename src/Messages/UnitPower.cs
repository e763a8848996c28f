/*
 * Writes an active or automatic power into a message and reads it back, and clones it by a round
 * trip. Optional parts sit behind presence flags, and the parameter and level lists sit behind
 * their counts. A power can hold a unit description and a further chained power, and both are
 * written and read recursively through the same offset, so one power's entries can contain a whole
 * tree of units and powers.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// An active or automatic power; parameters hold {L} until the power level is applied. Field order in Serialize is the wire format.
    /// </summary>
    public class UnitPower
    {
        public void Serialize(Message message)
        {
            message.Add(this.id);
            // influence and projectile_influence are both Influence and are written in that order
            // behind separate flags, so the reader tells them apart only by position.
            message.Add(this.influence != null);
            if (this.influence != null) this.influence.Serialize(message);
            message.Add(this.projectile_influence != null);
            if (this.projectile_influence != null) this.projectile_influence.Serialize(message);
            message.Add((int)this.action);
            message.Add(this.trigger);
            message.Add(this.cost);
            message.Add(this.charge);
            message.Add(this.recover);
            message.Add(this.cooldown);
            message.Add(this.parameters.Count);
            foreach (string v in this.parameters) message.Add(v);
            // unitParameter writes a full UnitDescription, which may carry its own powers, and
            // Serialize keeps descending until it reaches null fields.
            message.Add(this.unitParameter != null);
            if (this.unitParameter != null) this.unitParameter.Serialize(message);
            // chainPower writes the next power in full, so a chain of three powers nests the
            // second and third inside the first's entries and ends at a false flag.
            message.Add(this.chainPower != null);
            if (this.chainPower != null) this.chainPower.Serialize(message);
            message.Add(this.levels.Count);
            // levels are floats, written as a count and then each value.
            foreach (float v in this.levels) message.Add(v);
            message.Add((int)this.type);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each nested UnitDescription and UnitPower parses from the shared ref offset, so once
        /// chainPower returns, offset points at the levels count, and type is the final entry.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.influence = message.GetBoolean(offset++) ? new Influence() : null;
            if (this.influence != null) this.influence.ParseFromMessage(message, ref offset);
            this.projectile_influence = message.GetBoolean(offset++) ? new Influence() : null;
            if (this.projectile_influence != null) this.projectile_influence.ParseFromMessage(message, ref offset);
            this.action = (Common.ActionType)message.GetInt(offset++);
            this.trigger = message.GetString(offset++);
            this.cost = message.GetInt(offset++);
            this.charge = message.GetFloat(offset++);
            this.recover = message.GetFloat(offset++);
            this.cooldown = message.GetFloat(offset++);
            this.parameters = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.parameters.Add(message.GetString(offset++));
            this.unitParameter = message.GetBoolean(offset++) ? new UnitDescription() : null;
            if (this.unitParameter != null) this.unitParameter.ParseFromMessage(message, ref offset);
            this.chainPower = message.GetBoolean(offset++) ? new UnitPower() : null;
            if (this.chainPower != null) this.chainPower.ParseFromMessage(message, ref offset);
            this.levels = new List<float>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.levels.Add(message.GetFloat(offset++));
            this.type = (Common.PowerType)message.GetInt(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public UnitPower Copy()
        {
            // The round trip rebuilds the whole chain and any nested unit, so the clone shares no
            // power, influence or list with the source.
            Message msg = Message.Create("UnitPower");
            this.Serialize(msg);
            UnitPower ret = new UnitPower();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public string id = string.Empty;
        public Influence influence = null;
        public Influence projectile_influence = null;
        public Common.ActionType action = 0;
        public string trigger = string.Empty;
        public int cost = 0;
        public float charge = 0f;
        public float recover = 0f;
        public float cooldown = 0f;
        public List<string> parameters = new List<string>();
        public UnitDescription unitParameter = null;
        public UnitPower chainPower = null;
        public List<float> levels = new List<float>();
        public Common.PowerType type = 0;
    }
}
