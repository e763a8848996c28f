/*
 * Captures a whole battle snapshot: the frame and next id counter, followed by counted lists of
 * objects, attacks, traps and bonus tasks. Each element is serialized and parsed by its own class
 * in sequence, and Copy reuses this same pair of methods.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// The whole battle at the start of frame: objects, pending attacks, traps and bonus tasks. Field order in Serialize is the wire format.
    /// </summary>
    public class GameStateUpdate
    {
        /// <summary>
        /// Elements are written in list order and appended in that order when parsed, so list
        /// positions survive a round trip.
        /// </summary>
        public void Serialize(Message message)
        {
            message.Add(this.frame);
            message.Add(this.nextId);
            message.Add(this.units.Count);
            foreach (GameObjectState v in this.units) v.Serialize(message);
            message.Add(this.attacks.Count);
            foreach (AttackContextState v in this.attacks) v.Serialize(message);
            message.Add(this.traps.Count);
            foreach (TrapState v in this.traps) v.Serialize(message);
            message.Add(this.bonusTasks.Count);
            foreach (SpawnBonusTask v in this.bonusTasks) v.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Each list is rebuilt from scratch; a count of zero or below yields an empty list and
        /// consumes only the count slot.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.frame = message.GetInt(offset++);
            this.nextId = message.GetInt(offset++);
            this.units = new List<GameObjectState>();
            // Each GameObjectState parse advances offset by its full variable length, so the next
            // unit starts exactly where the previous one ended.
            for (int n = message.GetInt(offset++); n > 0; n--) { GameObjectState v = new GameObjectState(); v.ParseFromMessage(message, ref offset); this.units.Add(v); }
            this.attacks = new List<AttackContextState>();
            for (int n = message.GetInt(offset++); n > 0; n--) { AttackContextState v = new AttackContextState(); v.ParseFromMessage(message, ref offset); this.attacks.Add(v); }
            this.traps = new List<TrapState>();
            for (int n = message.GetInt(offset++); n > 0; n--) { TrapState v = new TrapState(); v.ParseFromMessage(message, ref offset); this.traps.Add(v); }
            this.bonusTasks = new List<SpawnBonusTask>();
            for (int n = message.GetInt(offset++); n > 0; n--) { SpawnBonusTask v = new SpawnBonusTask(); v.ParseFromMessage(message, ref offset); this.bonusTasks.Add(v); }
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public GameStateUpdate Copy()
        {
            // Builds a new Message, fills it from this snapshot and parses it from slot 0 into a
            // fresh instance. The copy's lists and list elements are all newly created by parsing,
            // so adding or removing items in one snapshot never changes the other.
            Message msg = Message.Create("GameStateUpdate");
            this.Serialize(msg);
            GameStateUpdate ret = new GameStateUpdate();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public int frame = 0;
        public int nextId = 0;
        public List<GameObjectState> units = new List<GameObjectState>();
        public List<AttackContextState> attacks = new List<AttackContextState>();
        public List<TrapState> traps = new List<TrapState>();
        public List<SpawnBonusTask> bonusTasks = new List<SpawnBonusTask>();
    }
}
