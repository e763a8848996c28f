/*
 * Writes a quest as a tree of counted lists. The quest's fields come first, then its stages; each
 * stage holds its completed flag and its conditions, and each condition its id, value and a
 * counted list of ints. Every level writes its count before its children. Parsing reads that count
 * and loops, passing one offset down through QuestStage and ConditionProgress. Copy rebuilds the
 * whole tree through a fresh message.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// A quest held by the profile: its stages' progress, whether it is locked (second row or
    /// claimed) and when its timer started (StringDate text, empty when none).
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id}")]
    public class QuestProgress
    {
        public QuestProgress()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.locked);
            // A null timestamp is written as an empty string because Add rejects null. After a
            // parse or a Copy it therefore reads back as empty rather than null.
            message.Add(this.timestamp ?? string.Empty);
            message.Add(this.seenNextReady);
            // As a worked size, one stage with two conditions and no results takes the 4 quest
            // fields, the stage count, 2 values for the stage and 3 per condition, 13 values in
            // all.
            message.Add(this.stages.Count);
            foreach (QuestStage s in this.stages)
            {
                s.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Expects the layout Serialize writes, starting at offset, and leaves offset after the
        /// last condition result, so PlayerProfileData can read the next quest from there.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.locked = message.GetBoolean(offset++);
            this.timestamp = message.GetString(offset++);
            this.seenNextReady = message.GetBoolean(offset++);
            int count = message.GetInt(offset++);
            this.stages = new List<QuestStage>();
            for (int i = 0; i < count; i++)
            {
                QuestStage s = new QuestStage();
                s.ParseFromMessage(message, ref offset);
                this.stages.Add(s);
            }
        }
        /// <summary>
        /// Copy via message round trip.
        /// </summary>
        public QuestProgress Copy()
        {
            Message msg = Message.Create("QuestProgress");
            this.Serialize(msg);
            QuestProgress ret = new QuestProgress();
            uint offset = 0;
            ret.ParseFromMessage(msg, ref offset);
            return ret;
        }
        public string id = string.Empty;
        public bool locked = false;
        public string timestamp = string.Empty;
        public bool seenNextReady = false;
        public List<QuestStage> stages = new List<QuestStage>();
    }

    public class QuestStage
    {
        public QuestStage()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.completed);
            // Each condition's length depends on its results, so conditions can only be located by
            // parsing them one after another.
            message.Add(this.conditions.Count);
            foreach (ConditionProgress c in this.conditions)
            {
                c.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.completed = message.GetBoolean(offset++);
            int count = message.GetInt(offset++);
            this.conditions = new List<ConditionProgress>();
            for (int i = 0; i < count; i++)
            {
                ConditionProgress c = new ConditionProgress();
                c.ParseFromMessage(message, ref offset);
                this.conditions.Add(c);
            }
        }
        public bool completed = false;
        public List<ConditionProgress> conditions = new List<ConditionProgress>();
    }

    /// <summary>
    /// Progress of one condition: the running total and the recent per-event results.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("{id} {value}")]
    public class ConditionProgress
    {
        public ConditionProgress()
        {
        }
        public void Serialize(Message message)
        {
            message.Add(this.id);
            message.Add(this.value);
            message.Add(this.results.Count);
            foreach (int r in this.results)
            {
                message.Add(r);
            }
        }
        /// <summary>
        /// Reads id, value, then count ints. With results 2 and 5 the values are id, value, 2, 2,
        /// 5.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.id = message.GetString(offset++);
            this.value = message.GetInt(offset++);
            int count = message.GetInt(offset++);
            this.results = new List<int>();
            for (int i = 0; i < count; i++)
            {
                this.results.Add(message.GetInt(offset++));
            }
        }
        public string id = string.Empty;
        public int value = 0;
        public List<int> results = new List<int>();
    }
}
