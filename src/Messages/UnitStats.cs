/*
 * Holds a unit's stats and converts them to and from a flat Message of entries. Serialize appends
 * one entry per scalar field, and ParseFromMessage reads the entries back in the same order
 * through a single offset it advances. A list goes out as a count followed by its items. An
 * optional sub-object goes out as a presence flag followed by its own fields, which it parses from
 * the same offset, so reading resumes right after it. Copy chains the two methods to build an
 * independent object.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A unit's combat stats; speed is per second along the lane, attack_speed is the attack period. Field order in Serialize is the wire format.
    /// </summary>
    public class UnitStats
    {
        /// <summary>
        /// Write order and read order must match exactly. A field added here at any position needs
        /// the same position in ParseFromMessage, or every later read lands on the wrong entry.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.name);
            message.Add(this.range);
            message.Add(this.hysteresis);
            message.Add(this.dps);
            message.Add(this.magic_dps);
            message.Add(this.resistance);
            message.Add(this.magic_resistance);
            message.Add(this.speed);
            message.Add(this.attack_speed);
            message.Add(this.charge);
            message.Add(this.recover);
            message.Add(this.size);
            message.Add(this.hp);
            message.Add(this.hp_regen);
            message.Add(this.mana_reload_rate);
            message.Add(this.shield);
            message.Add(this.shield_regen);
            message.Add(this.shield_regen_time);
            message.Add(this.multiplicity);
            // The count comes first so the reader knows how many entries follow; for example, two
            // modifiers take three entries in all.
            message.Add(this.statModifiers.Count);
            foreach (string v in this.statModifiers) message.Add(v);
            // A null sub-object is written as a false flag and no fields, and parsing turns it
            // back into null.
            message.Add(this.hitParams != null);
            if (this.hitParams != null) this.hitParams.Serialize(message);
            message.Add(this.tier_cooldowns.Count);
            foreach (float v in this.tier_cooldowns) message.Add(v);
            message.Add(this.areaAttack != null);
            if (this.areaAttack != null) this.areaAttack.Serialize(message);
            message.Add(this.continuous);
            message.Add(this.projectile_params != null);
            if (this.projectile_params != null) this.projectile_params.Serialize(message);
            // The element goes out as its int value, and ParseFromMessage casts it back.
            message.Add((int)this.element);
        }
        public void ParseFromMessage(Message message)
        {
            // Starts reading at the first entry, for a message that holds only this object.
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// The offset is passed by ref so a caller can read this object from inside a larger
        /// message. On return it points at the entry after the element.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.name = message.GetString(offset++);
            this.range = message.GetFloat(offset++);
            this.hysteresis = message.GetFloat(offset++);
            this.dps = message.GetInt(offset++);
            this.magic_dps = message.GetInt(offset++);
            this.resistance = message.GetFloat(offset++);
            this.magic_resistance = message.GetFloat(offset++);
            this.speed = message.GetFloat(offset++);
            this.attack_speed = message.GetFloat(offset++);
            this.charge = message.GetFloat(offset++);
            this.recover = message.GetFloat(offset++);
            this.size = message.GetFloat(offset++);
            this.hp = message.GetInt(offset++);
            this.hp_regen = message.GetInt(offset++);
            this.mana_reload_rate = message.GetFloat(offset++);
            this.shield = message.GetFloat(offset++);
            this.shield_regen = message.GetFloat(offset++);
            this.shield_regen_time = message.GetFloat(offset++);
            this.multiplicity = message.GetInt(offset++);
            // The list is replaced rather than appended to, so parsing into a used object does not
            // keep its old modifiers.
            this.statModifiers = new List<string>();
            // A count of zero or less leaves the list empty and reads no further items.
            for (int n = message.GetInt(offset++); n > 0; n--) this.statModifiers.Add(message.GetString(offset++));
            // When the flag is false, hitParams ends up null, even though its field default is a
            // fresh HitParams.
            this.hitParams = message.GetBoolean(offset++) ? new HitParams() : null;
            if (this.hitParams != null) this.hitParams.ParseFromMessage(message, ref offset);
            this.tier_cooldowns = new List<float>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.tier_cooldowns.Add(message.GetFloat(offset++));
            this.areaAttack = message.GetBoolean(offset++) ? new AreaAttack() : null;
            if (this.areaAttack != null) this.areaAttack.ParseFromMessage(message, ref offset);
            this.continuous = message.GetBoolean(offset++);
            this.projectile_params = message.GetBoolean(offset++) ? new ProjectileParams() : null;
            if (this.projectile_params != null) this.projectile_params.ParseFromMessage(message, ref offset);
            this.element = (Common.Element)message.GetInt(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public UnitStats Copy()
        {
            // The message is only a temporary buffer. Parsing creates new lists and new
            // sub-objects, so the copy shares none of them with this object.
            Message msg = Message.Create("UnitStats");
            this.Serialize(msg);
            UnitStats ret = new UnitStats();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public string name = string.Empty;
        public float range = 0f;
        public float hysteresis = 0f;
        public int dps = 0;
        public int magic_dps = 0;
        public float resistance = 0f;
        public float magic_resistance = 0f;
        public float speed = 0f;
        public float attack_speed = 0f;
        public float charge = 0f;
        public float recover = 0f;
        public float size = 0f;
        public int hp = 0;
        public int hp_regen = 0;
        public float mana_reload_rate = 0f;
        public float shield = 0f;
        public float shield_regen = 0f;
        public float shield_regen_time = 0f;
        /// <summary>
        /// Multiplicity defaults to 1, while the other numeric stats default to 0.
        /// </summary>
        public int multiplicity = 1;
        public List<string> statModifiers = new List<string>();
        /// <summary>
        /// hitParams starts non-null, so a fresh object writes a true flag and its fields.
        /// areaAttack and projectile_params start null and write only a false flag.
        /// </summary>
        public HitParams hitParams = new HitParams();
        public List<float> tier_cooldowns = new List<float>();
        public AreaAttack areaAttack = null;
        public bool continuous = false;
        public ProjectileParams projectile_params = null;
        public Common.Element element = 0;
    }
}
