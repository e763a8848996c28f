/*
 * Writes a projectile's flight settings as seven flat entries, floats and booleans in a fixed
 * order. It reads them back from an advancing offset and clones them by a round trip through a new
 * message.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// How a projectile flies: speed, homing, riding, ground shots and chaining. Field order in Serialize is the wire format.
    /// </summary>
    public class ProjectileParams
    {
        public void Serialize(Message message)
        {
            message.Add(this.speed);
            message.Add(this.miss);
            message.Add(this.follow);
            message.Add(this.ride);
            message.Add(this.shootGround);
            message.Add(this.groundTarget);
            message.Add(this.chain);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Every field is overwritten from the message, so the defaults below matter only for an
        /// instance that is never parsed.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.speed = message.GetFloat(offset++);
            this.miss = message.GetFloat(offset++);
            this.follow = message.GetBoolean(offset++);
            this.ride = message.GetBoolean(offset++);
            this.shootGround = message.GetBoolean(offset++);
            this.groundTarget = message.GetFloat(offset++);
            this.chain = message.GetBoolean(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public ProjectileParams Copy()
        {
            // Serialize starts at index 0 of the new message, which is where the one-argument
            // ParseFromMessage begins reading, so the clone reads back exactly the seven entries
            // just written.
            Message msg = Message.Create("ProjectileParams");
            this.Serialize(msg);
            ProjectileParams ret = new ProjectileParams();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public float speed = 20f;
        public float miss = 0f;
        public bool follow = false;
        public bool ride = false;
        public bool shootGround = true;
        public float groundTarget = 0f;
        public bool chain = false;
    }
}
