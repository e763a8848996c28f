/*
 * Holds lists of team unit names and moves them through messages as a count followed by that many
 * names; ArmyUpdate puts the army index before the same layout. Parsing continues from a caller's
 * offset so these records can sit inside larger messages, and the offset-free overloads start at
 * the first value.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// A team: unit names, the invoker (leader) first, then the heroes and the titan.
    /// </summary>
    public class Army
    {
        public Army()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.heroes.Count);
            foreach (string h in this.heroes)
            {
                message.Add(h);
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
            // A fresh list replaces the old one, so parsing into a used Army drops its previous
            // names instead of appending to them.
            this.heroes = new List<string>();
            for (int i = 0; i < count; i++)
            {
                this.heroes.Add(message.GetString(offset++));
            }
        }
        /// <summary>
        /// Copy via message round trip.
        /// </summary>
        public Army Copy()
        {
            // Serializing into a new message and parsing back from offset 0 gives the copy its own
            // list; the names are strings, so sharing them is harmless.
            Message msg = Message.Create("Army");
            this.Serialize(msg);
            Army ret = new Army();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }
        public List<string> heroes = new List<string>();
    }

    /// <summary>
    /// Request to replace the army at index with heroes.
    /// </summary>
    public class ArmyUpdate
    {
        public ArmyUpdate()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.index);
            message.Add(this.heroes.Count);
            foreach (string h in this.heroes)
            {
                message.Add(h);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.index = message.GetInt(offset++);
            // For index 2 and heroes a and b, the values read are 2, 2, a, b, and the offset moves
            // on by four.
            int count = message.GetInt(offset++);
            this.heroes = new List<string>();
            for (int i = 0; i < count; i++)
            {
                this.heroes.Add(message.GetString(offset++));
            }
        }
        public int index = 0;
        public List<string> heroes = new List<string>();
    }
}
