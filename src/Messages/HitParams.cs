/*
 * Carries the numbers for one hit as fourteen message values in a fixed order, and Copy clones it
 * by serializing into a new message and parsing that into a fresh instance.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Effects of one hit; damage, heal and shield are split over fraction rounds. Field order in Serialize is the wire format.
    /// </summary>
    public class HitParams
    {
        public void Serialize(Message message)
        {
            // Most values are floats, but fraction is an int and shove_to_distance and
            // shield_piercing are booleans. The reader calls GetInt and GetBoolean at exactly
            // those positions, so moving a field here without moving it in ParseFromMessage
            // misreads everything after it.
            message.Add(this.damage);
            message.Add(this.magic_damage);
            message.Add(this.fraction);
            message.Add(this.fractionCooldown);
            message.Add(this.heal);
            message.Add(this.shield);
            message.Add(this.stun_time);
            message.Add(this.shove_amount);
            message.Add(this.shove_to_distance);
            message.Add(this.shove_speed);
            message.Add(this.health_leech);
            message.Add(this.shield_leech);
            message.Add(this.shield_piercing);
            message.Add(this.evade);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Consumes exactly fourteen slots, so parsing from offset 5 leaves offset at 19.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.damage = message.GetFloat(offset++);
            this.magic_damage = message.GetFloat(offset++);
            this.fraction = message.GetInt(offset++);
            this.fractionCooldown = message.GetFloat(offset++);
            this.heal = message.GetFloat(offset++);
            this.shield = message.GetFloat(offset++);
            this.stun_time = message.GetFloat(offset++);
            this.shove_amount = message.GetFloat(offset++);
            this.shove_to_distance = message.GetBoolean(offset++);
            this.shove_speed = message.GetFloat(offset++);
            this.health_leech = message.GetFloat(offset++);
            this.shield_leech = message.GetFloat(offset++);
            this.shield_piercing = message.GetBoolean(offset++);
            this.evade = message.GetFloat(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public HitParams Copy()
        {
            // Every field is a value type, so the round trip yields a fully independent object,
            // and changing the copy never affects the original.
            Message msg = Message.Create("HitParams");
            this.Serialize(msg);
            HitParams ret = new HitParams();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public float damage = 0f;
        public float magic_damage = 0f;
        /// <summary>
        /// A new instance defaults fraction and fractionCooldown to 1 rather than 0; parsing
        /// replaces them with the message values.
        /// </summary>
        public int fraction = 1;
        public float fractionCooldown = 1f;
        public float heal = 0f;
        public float shield = 0f;
        public float stun_time = 0f;
        public float shove_amount = 0f;
        public bool shove_to_distance = false;
        public float shove_speed = 0f;
        public float health_leech = 0f;
        public float shield_leech = 0f;
        public bool shield_piercing = false;
        public float evade = 0f;
    }
}
