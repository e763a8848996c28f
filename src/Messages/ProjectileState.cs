/*
 * Saves a projectile in flight, with its flight, hit and influence settings, as message entries
 * and restores it. Scalars and enums go out in a fixed order, and the three optional settings
 * objects each sit behind a presence flag. The string and int lists each go out as a count
 * followed by their items. ParseFromMessage rebuilds the objects and lists afresh and reads every
 * entry from one offset, which the nested parsers advance too.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A projectile in flight. Field order in Serialize is the wire format.
    /// </summary>
    public class ProjectileState
    {
        public void Serialize(Message message)
        {
            message.Add(this.targetId);
            message.Add(this.powerId);
            // parameters, hitParams and influence may each be null. The flag written first tells
            // the reader whether the object's own entries follow, and when it is false the next
            // field's entry comes straight after the flag.
            message.Add(this.parameters != null);
            if (this.parameters != null) this.parameters.Serialize(message);
            message.Add(this.hitParams != null);
            if (this.hitParams != null) this.hitParams.Serialize(message);
            message.Add(this.influence != null);
            if (this.influence != null) this.influence.Serialize(message);
            // statModifiers holds strings here, written as a count and then each string.
            message.Add(this.statModifiers.Count);
            foreach (string v in this.statModifiers) message.Add(v);
            message.Add((int)this.powerType);
            message.Add(this.posx);
            message.Add(this.startPos);
            message.Add(this.targetPos);
            message.Add(this.targetLane);
            message.Add(this.shoveToTarget);
            message.Add(this.shoveTarget);
            message.Add(this.reach);
            message.Add(this.depth);
            message.Add(this.last);
            message.Add(this.chain.Count);
            foreach (int v in this.chain) message.Add(v);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// The reading order must match Serialize field for field, because nothing in the message
        /// names an entry, and dropping or adding a read would shift every later field onto the
        /// wrong entry.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.targetId = message.GetInt(offset++);
            this.powerId = message.GetString(offset++);
            this.parameters = message.GetBoolean(offset++) ? new ProjectileParams() : null;
            if (this.parameters != null) this.parameters.ParseFromMessage(message, ref offset);
            this.hitParams = message.GetBoolean(offset++) ? new HitParams() : null;
            if (this.hitParams != null) this.hitParams.ParseFromMessage(message, ref offset);
            this.influence = message.GetBoolean(offset++) ? new Influence() : null;
            if (this.influence != null) this.influence.ParseFromMessage(message, ref offset);
            this.statModifiers = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.statModifiers.Add(message.GetString(offset++));
            this.powerType = (Common.PowerType)message.GetInt(offset++);
            this.posx = message.GetFloat(offset++);
            this.startPos = message.GetFloat(offset++);
            this.targetPos = message.GetFloat(offset++);
            this.targetLane = message.GetInt(offset++);
            this.shoveToTarget = message.GetBoolean(offset++);
            this.shoveTarget = message.GetFloat(offset++);
            this.reach = message.GetFloat(offset++);
            this.depth = message.GetInt(offset++);
            this.last = message.GetBoolean(offset++);
            this.chain = new List<int>();
            // chain is read last, so its count is the final entry, and a count of zero leaves an
            // empty list and ends the read.
            for (int n = message.GetInt(offset++); n > 0; n--) this.chain.Add(message.GetInt(offset++));
        }
        /// <summary>
        /// targetId starts at -1, and the nested settings start as null, which Serialize writes as
        /// a false flag.
        /// </summary>
        public int targetId = -1;
        public string powerId = string.Empty;
        public ProjectileParams parameters = null;
        public HitParams hitParams = null;
        public Influence influence = null;
        public List<string> statModifiers = new List<string>();
        public Common.PowerType powerType = 0;
        public float posx = 0f;
        public float startPos = 0f;
        public float targetPos = 0f;
        public int targetLane = 0;
        public bool shoveToTarget = false;
        public float shoveTarget = 0f;
        public float reach = 0f;
        public int depth = 0;
        public bool last = false;
        public List<int> chain = new List<int>();
    }
}
