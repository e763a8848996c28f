/*
 * Saves and restores a powerup component's state as message entries. The enums go out as ints, the
 * flag as a boolean, and targets as a count followed by its ids, and ParseFromMessage reads them
 * back in the same order from an advancing offset.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved PowerupComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class PowerupComponentState
    {
        public void Serialize(Message message)
        {
            // Enum values are cast to int here and cast back on parse, so changing an enum's
            // numbering changes what saved entries mean.
            message.Add((int)this.currentPowerup);
            message.Add((int)this.state);
            message.Add(this.depth);
            message.Add(this.nextStateFrame);
            message.Add(this.nextCooldownFrame);
            message.Add(this.mustDieAfterPowerup);
            message.Add(this.targets.Count);
            foreach (int v in this.targets) message.Add(v);
            message.Add(this.playerId);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.currentPowerup = (Common.PowerType)message.GetInt(offset++);
            this.state = (Common.PowerupComponent.State)message.GetInt(offset++);
            this.depth = message.GetInt(offset++);
            this.nextStateFrame = message.GetInt(offset++);
            this.nextCooldownFrame = message.GetInt(offset++);
            this.mustDieAfterPowerup = message.GetBoolean(offset++);
            this.targets = new List<int>();
            // The targets count sits between mustDieAfterPowerup and playerId, so playerId's index
            // shifts by the number of targets; with two targets it is read at index 9.
            for (int n = message.GetInt(offset++); n > 0; n--) this.targets.Add(message.GetInt(offset++));
            this.playerId = message.GetInt(offset++);
        }
        public Common.PowerType currentPowerup = 0;
        public Common.PowerupComponent.State state = 0;
        public int depth = 0;
        public int nextStateFrame = 0;
        public int nextCooldownFrame = 0;
        public bool mustDieAfterPowerup = false;
        public List<int> targets = new List<int>();
        public int playerId = 0;
    }
}
