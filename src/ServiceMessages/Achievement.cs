/*
 * Writes and reads one achievement's progress as five consecutive message values, in the same
 * order both ways, so a parse reads back exactly what Serialize wrote.
 */
namespace ServiceMessages
{
    /// <summary>
    /// The profile's progress on one content achievement.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id} {value}")]
    public class Achievement
    {
        public Achievement()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.value);
            message.Add(this.completed);
            message.Add(this.claimed);
            message.Add(this.seen);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Each read advances the shared offset, so a caller at offset 4 leaves it at 9, where
            // the next record in the message starts.
            this.id = message.GetString(offset++);
            this.value = message.GetInt(offset++);
            this.completed = message.GetBoolean(offset++);
            this.claimed = message.GetBoolean(offset++);
            this.seen = message.GetBoolean(offset++);
        }
        public string id = string.Empty;
        public int value = 0;
        public bool completed = false;
        public bool claimed = false;
        public bool seen = false;
    }
}
