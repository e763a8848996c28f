/*
 * Holds a scene's three lane measurements and five counted lists: tower entries, minion spawner
 * entries, bonus parameter strings, bonus pool strings and bonus spawn times. It writes and reads
 * them in that fixed order through one shared offset.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A battle scene: lane geometry, towers, minion spawners and the bonus settings. Field order in Serialize is the wire format.
    /// </summary>
    public class LevelData
    {
        public void Serialize(Message message)
        {
            message.Add(this.laneLength);
            message.Add(this.invokerOffset);
            message.Add(this.commonZone);
            // Towers and spawners are written by their own Serialize calls, while the string and
            // float lists take one slot per item.
            message.Add(this.towers.Count);
            foreach (LevelTower v in this.towers) v.Serialize(message);
            message.Add(this.spawn.Count);
            foreach (LevelMinionSpawner v in this.spawn) v.Serialize(message);
            message.Add(this.bonusParameters.Count);
            foreach (string v in this.bonusParameters) message.Add(v);
            message.Add(this.bonusPool.Count);
            foreach (string v in this.bonusPool) message.Add(v);
            message.Add(this.bonusSpawnTimes.Count);
            foreach (float v in this.bonusSpawnTimes) message.Add(v);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each list is replaced by a new one built from its count, and a count of zero or less
        /// leaves it empty. Example: three towers take 1 count slot plus 3 × 3 values, which is 10
        /// slots, before the spawner count is read.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.laneLength = message.GetFloat(offset++);
            this.invokerOffset = message.GetFloat(offset++);
            this.commonZone = message.GetFloat(offset++);
            this.towers = new List<LevelTower>();
            for (int n = message.GetInt(offset++); n > 0; n--) { LevelTower v = new LevelTower(); v.ParseFromMessage(message, ref offset); this.towers.Add(v); }
            this.spawn = new List<LevelMinionSpawner>();
            for (int n = message.GetInt(offset++); n > 0; n--) { LevelMinionSpawner v = new LevelMinionSpawner(); v.ParseFromMessage(message, ref offset); this.spawn.Add(v); }
            this.bonusParameters = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.bonusParameters.Add(message.GetString(offset++));
            this.bonusPool = new List<string>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.bonusPool.Add(message.GetString(offset++));
            this.bonusSpawnTimes = new List<float>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.bonusSpawnTimes.Add(message.GetFloat(offset++));
        }
        /// <summary>
        /// These lane defaults apply only to an unparsed instance; ParseFromMessage overwrites them
        /// with the message values.
        /// </summary>
        public float laneLength = 200f;
        public float invokerOffset = 40f;
        public float commonZone = 60f;
        public List<LevelTower> towers = new List<LevelTower>();
        public List<LevelMinionSpawner> spawn = new List<LevelMinionSpawner>();
        public List<string> bonusParameters = new List<string>();
        public List<string> bonusPool = new List<string>();
        public List<float> bonusSpawnTimes = new List<float>();
    }
}
