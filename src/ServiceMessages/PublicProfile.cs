/*
 * Writes a player's public profile as a fixed run of values followed by a counted list of bools,
 * and parses it back from a given offset. PublicProfileList repeats that layout after a leading
 * count, so many profiles travel in one message. Copy duplicates a profile through a fresh
 * message, which also gives it a new last_wins list.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// What other players see of a profile: id, name, avatar, wish, xp, rank, elo and the last
    /// ranked results (newest last). elo is a double, sent as its 64-bit pattern (a long).
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{username} ({id})")]
    public class PublicProfile
    {
        public PublicProfile()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.username);
            message.Add(this.avatar);
            message.Add(this.wish);
            message.Add(this.xp);
            message.Add(this.rank);
            // DoubleToInt64Bits keeps the exact bits, so the elo that Int64BitsToDouble reads back
            // equals the original, fractions included.
            message.Add(System.BitConverter.DoubleToInt64Bits(this.elo));
            // The count goes before the bools so parsing knows how many to read. last_wins true,
            // false, true adds 3, true, false, true.
            message.Add(this.last_wins.Count);
            foreach (bool w in this.last_wins)
            {
                message.Add(w);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Leaves offset right after the last bool, which lets RankingEntry, PlayerProfileData and
        /// PublicProfileList read whatever follows.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.username = message.GetString(offset++);
            this.avatar = message.GetString(offset++);
            this.wish = message.GetString(offset++);
            this.xp = message.GetInt(offset++);
            this.rank = message.GetInt(offset++);
            this.elo = System.BitConverter.Int64BitsToDouble(message.GetLong(offset++));
            int count = message.GetInt(offset++);
            // A new list replaces the old one instead of being appended to, so parsing twice does
            // not double the results.
            this.last_wins = new List<bool>();
            for (int i = 0; i < count; i++)
            {
                this.last_wins.Add(message.GetBoolean(offset++));
            }
        }
        /// <summary>
        /// Copy via message round trip.
        /// </summary>
        public PublicProfile Copy()
        {
            Message msg = Message.Create("PublicProfile");
            this.Serialize(msg);
            PublicProfile ret = new PublicProfile();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }
        public string id = string.Empty;
        public string username = string.Empty;
        public string avatar = string.Empty;
        public string wish = string.Empty;
        public int xp = 0;
        public int rank = 25;
        public double elo = 1200;
        public List<bool> last_wins = new List<bool>();
    }

    public class PublicProfileList
    {
        public PublicProfileList()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.profiles.Count);
            foreach (PublicProfile p in this.profiles)
            {
                p.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each profile's length depends on its last_wins count, so profiles can only be found by
        /// parsing them in order with the shared offset. A zero count yields an empty list.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            int count = message.GetInt(offset++);
            this.profiles = new List<PublicProfile>();
            for (int i = 0; i < count; i++)
            {
                PublicProfile p = new PublicProfile();
                p.ParseFromMessage(message, ref offset);
                this.profiles.Add(p);
            }
        }
        public List<PublicProfile> profiles = new List<PublicProfile>();
    }
}
