/*
 * Turns a passive power into a flat run of message entries and back, and clones it by doing both.
 * Serialize appends each scalar in turn and writes each string list as its count followed by its
 * items. ParseFromMessage reads the same entries from an offset it advances after each read, so
 * the two methods must keep the same order and the same types.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A passive power: an effect applied on its trigger (OnAttack or OnAttacked). Field order in Serialize is the wire format.
    /// </summary>
    public class PassivePower
    {
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.trigger);
            // Each list goes out as a count and then its items, so with attacker_tags ["a","b"]
            // the entries run id, trigger, 2, "a", "b", and the enemy_tags count lands at index 5.
            message.Add(this.attacker_tags.Count);
            foreach (string v in this.attacker_tags) message.Add(v);
            message.Add(this.enemy_tags.Count);
            foreach (string v in this.enemy_tags) message.Add(v);
            message.Add(this.effect);
            message.Add(this.parameters.Count);
            foreach (string v in this.parameters) message.Add(v);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.trigger = message.GetString(offset++);
            this.attacker_tags = new List<string>();
            // The post-increment reads the count and then each item at the current index, so a
            // count of zero or below leaves the list empty.
            for (int n = message.GetInt(offset++); n > 0; n--) this.attacker_tags.Add(message.GetString(offset++));
            this.enemy_tags = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.enemy_tags.Add(message.GetString(offset++));
            this.effect = message.GetString(offset++);
            this.parameters = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.parameters.Add(message.GetString(offset++));
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public PassivePower Copy()
        {
            // A fresh message is written and then read back from index 0, so the clone gets new
            // lists rather than sharing them with the source.
            Message msg = Message.Create("PassivePower");
            this.Serialize(msg);
            PassivePower ret = new PassivePower();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public string id = string.Empty;
        public string trigger = string.Empty;
        public List<string> attacker_tags = new List<string>();
        public List<string> enemy_tags = new List<string>();
        public string effect = string.Empty;
        public List<string> parameters = new List<string>();
    }
}
