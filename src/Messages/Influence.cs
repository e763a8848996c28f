/*
 * Serializes a power's reach settings as ten message values and parses them back in the same
 * order, sending enum fields as ints.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Who a power reaches: shape, distance ahead, radius, side, unit types, blockers and ordering. Field order in Serialize is the wire format.
    /// </summary>
    public class Influence
    {
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add((int)this.type);
            message.Add(this.distance);
            message.Add(this.radius);
            message.Add(this.count);
            // flags, side, units and block go out as ints, and the reader casts them back without
            // checking that each value is a defined member.
            message.Add((int)this.flags);
            message.Add((int)this.side);
            message.Add((int)this.units);
            message.Add((int)this.block);
            message.Add(this.sortFormula);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads ten values, with strings at both ends and floats, ints and enum ints between;
        /// starting at offset 3, it returns offset 13.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.type = (Common.InfluenceType)message.GetInt(offset++);
            this.distance = message.GetFloat(offset++);
            this.radius = message.GetFloat(offset++);
            this.count = message.GetInt(offset++);
            this.flags = (Common.InfluenceFlags)message.GetInt(offset++);
            this.side = (Common.InfluenceSide)message.GetInt(offset++);
            this.units = (Common.GameObjectType)message.GetInt(offset++);
            this.block = (Common.GameObjectType)message.GetInt(offset++);
            this.sortFormula = message.GetString(offset++);
        }
        public string id = string.Empty;
        public Common.InfluenceType type = 0;
        public float distance = 0f;
        public float radius = 0f;
        public int count = 0;
        public Common.InfluenceFlags flags = 0;
        public Common.InfluenceSide side = 0;
        /// <summary>
        /// units and block share the GameObjectType enum but occupy separate int slots, with units
        /// written first.
        /// </summary>
        public Common.GameObjectType units = 0;
        public Common.GameObjectType block = 0;
        public string sortFormula = string.Empty;
    }
}
