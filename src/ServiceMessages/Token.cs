/*
 * Writes one token stack as two values, id then quantity. It parses them back either from offset 0
 * of its own message or from a shared offset when read inside a profile's token list.
 */
namespace ServiceMessages
{
    /// <summary>
    /// A stack of one unit's tokens (id is the unit's token_name).
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id} x{quantity}")]
    public class Token
    {
        public Token()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.quantity);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.quantity = message.GetInt(offset++);
        }
        public string id = string.Empty;
        public int quantity = 0;
    }
}
