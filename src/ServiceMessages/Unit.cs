/*
 * Describes one owned unit by name, level, power_level, auto_level and the isNew flag. It converts
 * to and from a message and a database object, compares and hashes field by field, and copies
 * itself through a message.
 */
namespace ServiceMessages
{
    [System.Diagnostics.DebuggerDisplayAttribute("{name} lvl {level}")]
    public class Unit
    {
        public Unit()
        {
        }
        /// <summary>
        /// The fields are positional with no names, so this write order must match the read order
        /// in ParseFromMessage.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.name);
            message.Add(this.level);
            message.Add(this.power_level);
            message.Add(this.auto_level);
            message.Add(this.isNew);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads five values starting at offset and leaves offset advanced by five, ready for the
        /// next item in the same message.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.name = message.GetString(offset++);
            this.level = message.GetInt(offset++);
            this.power_level = message.GetInt(offset++);
            this.auto_level = message.GetInt(offset++);
            this.isNew = message.GetBoolean(offset++);
        }
        public Persistence.DatabaseObject ToDatabaseObject()
        {
            Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
            dbObject.Set("name", this.name);
            dbObject.Set("level", this.level);
            dbObject.Set("power_level", this.power_level);
            dbObject.Set("auto_level", this.auto_level);
            dbObject.Set("isNew", this.isNew);
            return dbObject;
        }
        /// <summary>
        /// Missing keys fall back to an empty name, zero levels and false.
        /// </summary>
        public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
        {
            this.name = dbObject.GetString("name", string.Empty);
            this.level = dbObject.GetInt("level", 0);
            this.power_level = dbObject.GetInt("power_level", 0);
            this.auto_level = dbObject.GetInt("auto_level", 0);
            this.isNew = dbObject.GetBool("isNew", false);
        }

        public override bool Equals(object other)
        {
            Unit t = other as Unit;
            if (t == null)
            {
                return false;
            }
            // Two units are equal only when all five fields match, so the same unit at different
            // levels is not equal.
            return this.name.Equals(t.name) && this.level.Equals(t.level) && this.power_level.Equals(t.power_level) && this.auto_level.Equals(t.auto_level) && this.isNew.Equals(t.isNew);
        }

        public override int GetHashCode()
        {
            // Starts from 13 and folds in each field in turn as h * 7 plus that field's hash.
            int h = 13;
            h = h * 7 + this.name.GetHashCode();
            h = h * 7 + this.level.GetHashCode();
            h = h * 7 + this.power_level.GetHashCode();
            h = h * 7 + this.auto_level.GetHashCode();
            h = h * 7 + this.isNew.GetHashCode();
            return h;
        }
        /// <summary>
        /// Copies by serializing into a new message and parsing it back.
        /// </summary>
        public Unit Copy()
        {
            Message msg = Message.Create("Unit");
            this.Serialize(msg);
            Unit ret = new Unit();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }
        public string name = string.Empty;
        public int level = 0;
        public int power_level = 0;
        public int auto_level = 0;
        public bool isNew = false;
    }
}
