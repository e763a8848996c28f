/*
 * Holds one material stack as four strings and an int, and turns it into five consecutive message
 * arguments in a fixed order and back. Copy builds an independent instance by writing into a fresh
 * message and parsing it again from offset 0.
 */
namespace ServiceMessages
{
    /// <summary>
    /// A stack of one material; content holds one entry per material (quantity 0) that rewards copy.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id} x{quantity}")]
    public class Material
    {
        public Material()
        {
        }
        /// <summary>
        /// Appends exactly five values, id first and quantity last, and ParseFromMessage reads them
        /// back in the same order.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.tid_name);
            message.Add(this.icon);
            message.Add(this.element);
            message.Add(this.quantity);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads the five values starting at offset and leaves offset just past them, so
        /// PlayerProfileData's list reader can parse the next material from there. A non-string in
        /// a string slot throws InvalidCastException.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.tid_name = message.GetString(offset++);
            this.icon = message.GetString(offset++);
            this.element = message.GetString(offset++);
            this.quantity = message.GetInt(offset++);
        }
        /// <summary>
        /// Copy via message round trip.
        /// </summary>
        public Material Copy()
        {
            Message msg = Message.Create("Material");
            this.Serialize(msg);
            Material ret = new Material();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }
        public string id = string.Empty;
        public string tid_name = string.Empty;
        public string icon = string.Empty;
        public string element = string.Empty;
        public int quantity = 0;
    }
}
