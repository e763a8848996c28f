/*
 * Packs battle setup into a message and reads it back through a shared offset, so each nested
 * parser continues where the previous one stopped. The data is player configs, optional level
 * data, a list of strings, a list of floats and bonus spawn tasks.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Everything both sides need to start the same battle. Field order in Serialize is the wire format.
    /// </summary>
    public class GameStartInfo
    {
        public void Serialize(Message message)
        {
            // Every list is written as a count followed by its items, and each list must be
            // non-null or reading Count throws.
            message.Add(this.playersConfig.Count);
            foreach (PlayerConfig v in this.playersConfig) v.Serialize(message);
            // Level data is optional: a false flag is written alone, and parsing then sets
            // levelData to null.
            message.Add(this.levelData != null);
            if (this.levelData != null) this.levelData.Serialize(message);
            message.Add(this.globalParams.Count);
            foreach (string v in this.globalParams) message.Add(v);
            message.Add(this.globalValues.Count);
            foreach (float v in this.globalValues) message.Add(v);
            message.Add(this.spawnBonusTasks.Count);
            foreach (SpawnBonusTask v in this.spawnBonusTasks) v.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.playersConfig = new List<PlayerConfig>();
            for (int n = message.GetInt(offset++); n > 0; n--) { PlayerConfig v = new PlayerConfig(); v.ParseFromMessage(message, ref offset); this.playersConfig.Add(v); }
            this.levelData = message.GetBoolean(offset++) ? new LevelData() : null;
            if (this.levelData != null) this.levelData.ParseFromMessage(message, ref offset);
            this.globalParams = new List<string>();
            // Strings and floats take one slot each, and the two global lists carry separate
            // counts, so nothing here forces them to the same length.
            for (int n = message.GetInt(offset++); n > 0; n--) this.globalParams.Add(message.GetString(offset++));
            this.globalValues = new List<float>();
            for (int n = message.GetInt(offset++); n > 0; n--) this.globalValues.Add(message.GetFloat(offset++));
            this.spawnBonusTasks = new List<SpawnBonusTask>();
            // Each task parser advances offset by however many values a task uses, so the loop
            // needs no fixed size per element.
            for (int n = message.GetInt(offset++); n > 0; n--) { SpawnBonusTask v = new SpawnBonusTask(); v.ParseFromMessage(message, ref offset); this.spawnBonusTasks.Add(v); }
        }
        public List<PlayerConfig> playersConfig = new List<PlayerConfig>();
        public LevelData levelData = null;
        public List<string> globalParams = new List<string>();
        public List<float> globalValues = new List<float>();
        public List<SpawnBonusTask> spawnBonusTasks = new List<SpawnBonusTask>();
    }
}
