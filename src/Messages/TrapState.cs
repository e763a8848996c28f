/*
 * Saves and restores a trap on a lane: who placed it, its team and power, optional influence and
 * hit settings, a list of stat modifier strings, and its position and timing. Optional objects are
 * written behind a presence flag and the list as a count with its items, and ParseFromMessage
 * reads every entry back in the same order from one advancing offset.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A trap on the lane. Field order in Serialize is the wire format.
    /// </summary>
    public class TrapState
    {
        public void Serialize(Message message)
        {
            message.Add(this.attackerId);
            message.Add((int)this.team);
            message.Add(this.powerId);
            // Here influence comes before statModifiers and hitParams comes after them, an order
            // unlike ProjectileState's, so each type's reader must follow its own Serialize.
            message.Add(this.influence != null);
            if (this.influence != null) this.influence.Serialize(message);
            message.Add(this.statModifiers.Count);
            foreach (string v in this.statModifiers) message.Add(v);
            message.Add(this.hitParams != null);
            if (this.hitParams != null) this.hitParams.Serialize(message);
            message.Add((int)this.powerType);
            message.Add(this.lane);
            message.Add(this.posx);
            message.Add(this.hits);
            message.Add(this.cooldown);
            message.Add(this.timer);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.attackerId = message.GetInt(offset++);
            this.team = (Common.PlayerTeam)message.GetInt(offset++);
            this.powerId = message.GetString(offset++);
            // A false flag sets the field to null and moves straight on to the next entry, while a
            // true one builds the object and lets it consume its own entries.
            this.influence = message.GetBoolean(offset++) ? new Influence() : null;
            if (this.influence != null) this.influence.ParseFromMessage(message, ref offset);
            this.statModifiers = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.statModifiers.Add(message.GetString(offset++));
            this.hitParams = message.GetBoolean(offset++) ? new HitParams() : null;
            if (this.hitParams != null) this.hitParams.ParseFromMessage(message, ref offset);
            this.powerType = (Common.PowerType)message.GetInt(offset++);
            this.lane = message.GetInt(offset++);
            this.posx = message.GetFloat(offset++);
            this.hits = message.GetInt(offset++);
            this.cooldown = message.GetFloat(offset++);
            this.timer = message.GetFloat(offset++);
        }
        /// <summary>
        /// attackerId starts at -1 and is written as is, so an unset attacker survives a round trip
        /// as -1.
        /// </summary>
        public int attackerId = -1;
        public Common.PlayerTeam team = 0;
        public string powerId = string.Empty;
        public Influence influence = null;
        public List<string> statModifiers = new List<string>();
        public HitParams hitParams = null;
        public Common.PowerType powerType = 0;
        public int lane = 0;
        public float posx = 0f;
        public int hits = 0;
        public float cooldown = 0f;
        public float timer = 0f;
    }
}
