using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// An unopened box in the profile's queue: type is a content box id, or "Guaranteed" with the
    /// guaranteed box id and tier it was bought at.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{type}")]
    public class Gacha
    {
        public Gacha()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.type);
            message.Add(this.guaranteed_id);
            message.Add(this.guaranteed_tier);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.type = message.GetString(offset++);
            this.guaranteed_id = message.GetInt(offset++);
            this.guaranteed_tier = message.GetInt(offset++);
        }
        public string type = string.Empty;
        public int guaranteed_id = 0;
        public int guaranteed_tier = 0;
    }

    /// <summary>
    /// Reply to GachaThrow: every bundle the opened boxes granted.
    /// </summary>
    public class GachaAnswer
    {
        public GachaAnswer()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.rewards.Count);
            foreach (Bundle b in this.rewards)
            {
                b.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            int count = message.GetInt(offset++);
            this.rewards = new List<Bundle>();
            for (int i = 0; i < count; i++)
            {
                Bundle b = new Bundle();
                b.ParseFromMessage(message, ref offset);
                this.rewards.Add(b);
            }
        }
        public List<Bundle> rewards = new List<Bundle>();
    }
}
