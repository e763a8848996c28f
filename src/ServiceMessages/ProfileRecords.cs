using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// A season rank reward slot: unlocked when the rank is reached, claimed once paid.
    /// </summary>
    public class RankingRewards
    {
        public void Serialize(Message message)
        {
            message.Add(this.unlocked);
            message.Add(this.claimed);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.unlocked = message.GetBoolean(offset++);
            this.claimed = message.GetBoolean(offset++);
        }
        public bool unlocked = false;
        public bool claimed = false;
    }

    /// <summary>
    /// The one running hero upgrade: which unit and when it started.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{unit}")]
    public class UnitUpgrade
    {
        public void Serialize(Message message)
        {
            message.Add(this.unit);
            message.Add(this.started.ToBinary());
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.unit = message.GetString(offset++);
            this.started = System.DateTime.FromBinary(message.GetLong(offset++));
        }
        public string unit = string.Empty;
        public System.DateTime started = System.DateTime.MinValue;
    }

    /// <summary>
    /// Score gathered over battles towards the result screen's reward box.
    /// </summary>
    public class AccumulatedScore
    {
        public void Serialize(Message message)
        {
            message.Add(this.score);
            message.Add(this.last_box);
            message.Add(this.started.ToBinary());
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.score = message.GetInt(offset++);
            this.last_box = message.GetInt(offset++);
            this.started = System.DateTime.FromBinary(message.GetLong(offset++));
        }
        public int score = 0;
        public int last_box = 0;
        public System.DateTime started = System.DateTime.MinValue;
    }

    /// <summary>
    /// The guaranteed box on offer: content box id (0 for none yet), tier, image index and when
    /// the offer started.
    /// </summary>
    public class ProfileGuaranteedBox
    {
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.tier);
            message.Add(this.image);
            message.Add(this.started.ToBinary());
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetInt(offset++);
            this.tier = message.GetInt(offset++);
            this.image = message.GetInt(offset++);
            this.started = System.DateTime.FromBinary(message.GetLong(offset++));
        }
        public int id = 0;
        public int tier = 0;
        public int image = 0;
        public System.DateTime started = System.DateTime.MinValue;
    }

    /// <summary>
    /// What the next level of a unit costs: the hero level-up (cost, time in seconds, reaching
    /// level), its power-up level-up and its totem minions' level-up; null costs when at the top.
    /// </summary>
    public class Upgrade
    {
        public int level = 0;
        public int time = 0;
        public Bundle cost = null;
        public Bundle powerup_cost = null;
        public Bundle auto_cost = null;
    }

    /// <summary>
    /// One row of the season leaderboard.
    /// </summary>
    public class RankingEntry
    {
        public void Serialize(Message message)
        {
            message.Add(this.ranking);
            message.Add(this.last_season_ranking);
            this.pub.Serialize(message);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.ranking = message.GetLong(offset++);
            this.last_season_ranking = message.GetInt(offset++);
            this.pub.ParseFromMessage(message, ref offset);
        }
        public long ranking = 0;
        public int last_season_ranking = 0;
        public PublicProfile pub = new PublicProfile();
    }

    public class RankingList
    {
        public void Serialize(Message message)
        {
            message.Add(this.entries.Count);
            foreach (RankingEntry e in this.entries)
            {
                e.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            int count = message.GetInt(offset++);
            this.entries = new List<RankingEntry>();
            for (int i = 0; i < count; i++)
            {
                RankingEntry e = new RankingEntry();
                e.ParseFromMessage(message, ref offset);
                this.entries.Add(e);
            }
        }
        public List<RankingEntry> entries = new List<RankingEntry>();
    }
}
