/*
 * Writes the full profile into one flat Message by calling each nested record's Serialize in turn.
 * It parses the profile back by moving a single shared offset through the same sequence. Lists go
 * through WriteList, ReadList and ReadStrings, which write or expect a count before the entries.
 * The three optional records each sit behind a bool flag. Every nested record advances the same
 * ref offset, so one misaligned read shifts every field after it. Copy yields a deep, independent
 * profile by serializing into a fresh message and parsing it from offset 0.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// The whole player profile as the server keeps it and sends it in ProfileLoaded; field order
    /// in Serialize is the wire format. unit_upgrade, accumulatedScore and sponsored may be null
    /// and are written as a presence flag followed by the record.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{pub.username}")]
    public class PlayerProfileData
    {
        public PlayerProfileData()
        {
        }
        /// <summary>
        /// pub comes first and takes eight values plus one per last_wins entry. With three recent
        /// results, pub fills offsets 0 to 10 and device_id lands at 11. A null list throws in
        /// WriteList when its Count is read.
        /// </summary>
        public void Serialize(Message message)
        {
            this.pub.Serialize(message);
            message.Add(this.device_id);
            message.Add(this.gems);
            message.Add(this.stars);
            message.Add(this.season);
            message.Add(this.new_season);
            message.Add(this.initial_season_rank);
            message.Add(this.last_season_rank);
            message.Add(this.numBattles);
            message.Add(this.numSessions);
            message.Add(this.has_purchased);
            // DateTimes are sent as their ToBinary long, which keeps the Kind, and FromBinary
            // restores them on parse.
            message.Add(this.last_purchase.ToBinary());
            message.Add(this.currentArmy);
            message.Add(this.gacha_unlocker_throws);
            message.Add(this.unlock_preset);
            message.Add(this.last_free_gacha.ToBinary());
            message.Add(this.xp_level_up);
            message.Add(this.xp_level_up_nlevels);
            // Each lambda appends to the message captured from this method, so entries follow
            // their count directly. questRegister, read_feeds and completed_tutorials add plain
            // strings instead of records.
            WriteList(message, this.units, u => u.Serialize(message));
            WriteList(message, this.totem_units, u => u.Serialize(message));
            WriteList(message, this.armies, a => a.Serialize(message));
            WriteList(message, this.tokens, t => t.Serialize(message));
            WriteList(message, this.materials, m => m.Serialize(message));
            WriteList(message, this.gachas, g => g.Serialize(message));
            WriteList(message, this.quests, q => q.Serialize(message));
            WriteList(message, this.questRegister, s => message.Add(s));
            WriteList(message, this.achievements, a => a.Serialize(message));
            WriteList(message, this.ranking_rewards, r => r.Serialize(message));
            WriteList(message, this.read_feeds, s => message.Add(s));
            WriteList(message, this.completed_tutorials, s => message.Add(s));
            // guaranteed_box has no presence flag, so it must not be null here; it always writes
            // its four values.
            this.guaranteed_box.Serialize(message);
            // An optional record is written as a single false when null, or as true followed by
            // its values. A running upgrade, for example, adds true, the unit name and the start
            // time as a long.
            message.Add(this.unit_upgrade != null);
            if (this.unit_upgrade != null) this.unit_upgrade.Serialize(message);
            message.Add(this.accumulatedScore != null);
            if (this.accumulatedScore != null) this.accumulatedScore.Serialize(message);
            message.Add(this.sponsored != null);
            if (this.sponsored != null) this.sponsored.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Must read in the same order and types as Serialize writes.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // pub and guaranteed_box are replaced with fresh instances and every list is rebuilt,
            // so nothing from this object's earlier state survives a parse.
            this.pub = new PublicProfile();
            this.pub.ParseFromMessage(message, ref offset);
            this.device_id = message.GetString(offset++);
            this.gems = message.GetInt(offset++);
            this.stars = message.GetInt(offset++);
            this.season = message.GetInt(offset++);
            this.new_season = message.GetBoolean(offset++);
            this.initial_season_rank = message.GetInt(offset++);
            this.last_season_rank = message.GetInt(offset++);
            this.numBattles = message.GetInt(offset++);
            this.numSessions = message.GetInt(offset++);
            this.has_purchased = message.GetBoolean(offset++);
            this.last_purchase = System.DateTime.FromBinary(message.GetLong(offset++));
            this.currentArmy = message.GetInt(offset++);
            this.gacha_unlocker_throws = message.GetInt(offset++);
            this.unlock_preset = message.GetInt(offset++);
            this.last_free_gacha = System.DateTime.FromBinary(message.GetLong(offset++));
            this.xp_level_up = message.GetBoolean(offset++);
            this.xp_level_up_nlevels = message.GetInt(offset++);
            // The lambdas match RecordReader so each record's ParseFromMessage can advance the
            // caller's offset by reference. ReadList creates each record with new() before parsing
            // into it.
            this.units = ReadList<Unit>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.totem_units = ReadList<Unit>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.armies = ReadList<Army>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.tokens = ReadList<Token>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.materials = ReadList<Material>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.gachas = ReadList<Gacha>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.quests = ReadList<QuestProgress>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.questRegister = ReadStrings(message, ref offset);
            this.achievements = ReadList<Achievement>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.ranking_rewards = ReadList<RankingRewards>(message, ref offset, (r, m, ref o) => r.ParseFromMessage(m, ref o));
            this.read_feeds = ReadStrings(message, ref offset);
            this.completed_tutorials = ReadStrings(message, ref offset);
            this.guaranteed_box = new ProfileGuaranteedBox();
            this.guaranteed_box.ParseFromMessage(message, ref offset);
            // Cleared first so that a false flag leaves the field null even if this object held a
            // record before the parse.
            this.unit_upgrade = null;
            if (message.GetBoolean(offset++))
            {
                this.unit_upgrade = new UnitUpgrade();
                this.unit_upgrade.ParseFromMessage(message, ref offset);
            }
            this.accumulatedScore = null;
            if (message.GetBoolean(offset++))
            {
                this.accumulatedScore = new AccumulatedScore();
                this.accumulatedScore.ParseFromMessage(message, ref offset);
            }
            this.sponsored = null;
            if (message.GetBoolean(offset++))
            {
                this.sponsored = new SponsoredHeroes();
                this.sponsored.ParseFromMessage(message, ref offset);
            }
        }
        /// <summary>
        /// The round trip rebuilds every list and nested record, so later changes to the copy never
        /// reach this profile. A null sponsored stays null, because only its false flag is written.
        /// </summary>
        public PlayerProfileData Copy()
        {
            Message msg = Message.Create("PlayerProfileData");
            this.Serialize(msg);
            PlayerProfileData ret = new PlayerProfileData();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }

        /// <summary>
        /// A named delegate is needed because System.Action and System.Func cannot declare ref
        /// parameters, and each reader must move the shared offset.
        /// </summary>
        delegate void RecordReader<T>(T record, Message message, ref uint offset);

        /// <summary>
        /// A list is written as its count, then each entry.
        /// </summary>
        static void WriteList<T>(Message message, List<T> list, System.Action<T> write)
        {
            // An empty list writes only its 0 count, which ReadList turns back into an empty list.
            message.Add(list.Count);
            list.ForEach(write);
        }

        static List<T> ReadList<T>(Message message, ref uint offset, RecordReader<T> parse) where T : new()
        {
            // The count is read first, then parse runs once per entry, each call leaving offset at
            // the start of the next entry. A negative count makes the List constructor throw
            // ArgumentOutOfRangeException.
            int count = message.GetInt(offset++);
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                T record = new T();
                parse(record, message, ref offset);
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// Uses the same count-then-entries layout as ReadList, but for strings that each advance
        /// offset by exactly one. read_feeds with two ids, for example, takes three values.
        /// </summary>
        static List<string> ReadStrings(Message message, ref uint offset)
        {
            int count = message.GetInt(offset++);
            List<string> list = new List<string>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(message.GetString(offset++));
            }
            return list;
        }

        public PublicProfile pub = new PublicProfile();
        public string device_id = string.Empty;
        public int gems = 0;
        public int stars = 0;
        public int season = 0;
        public bool new_season = false;
        public int initial_season_rank = 0;
        public int last_season_rank = 0;
        public int numBattles = 0;
        public int numSessions = 0;
        public bool has_purchased = false;
        public System.DateTime last_purchase = System.DateTime.MinValue;
        public int currentArmy = 0;
        public int gacha_unlocker_throws = 0;
        public int unlock_preset = 0;
        public System.DateTime last_free_gacha = System.DateTime.MinValue;
        public bool xp_level_up = false;
        public int xp_level_up_nlevels = 0;
        public List<Unit> units = new List<Unit>();
        public List<Unit> totem_units = new List<Unit>();
        public List<Army> armies = new List<Army>();
        public List<Token> tokens = new List<Token>();
        public List<Material> materials = new List<Material>();
        public List<Gacha> gachas = new List<Gacha>();
        public List<QuestProgress> quests = new List<QuestProgress>();
        public List<string> questRegister = new List<string>();
        public List<Achievement> achievements = new List<Achievement>();
        public List<RankingRewards> ranking_rewards = new List<RankingRewards>();
        public List<string> read_feeds = new List<string>();
        public List<string> completed_tutorials = new List<string>();
        public ProfileGuaranteedBox guaranteed_box = new ProfileGuaranteedBox();
        public UnitUpgrade unit_upgrade = null;
        public AccumulatedScore accumulatedScore = null;
        public SponsoredHeroes sponsored = null;
    }
}
