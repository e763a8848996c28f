/*
 * Saves and restores a timed spawn task. An optional unit description goes behind a presence flag,
 * followed by the task's timings, state, position and lane as flat entries, and Copy clones the
 * whole task, description included, by writing and re-reading a new message.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// A timed bonus: counts down, is anticipated for its charge time, then spawns at posx on lane. Field order in Serialize is the wire format.
    /// </summary>
    public class SpawnBonusTask
    {
        public void Serialize(Message message)
        {
            // When description is null, only a false flag is written and originalTime follows at
            // index 1. When it is present, the description's own entries come in between.
            message.Add(this.description != null);
            if (this.description != null) this.description.Serialize(message);
            message.Add(this.originalTime);
            message.Add(this.timeLeft);
            message.Add(this.normalDist);
            message.Add(this.deviation);
            message.Add((int)this.state);
            message.Add(this.posx);
            message.Add(this.lane);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            // The description is built new and parsed from the shared offset, so the timing fields
            // that follow are read just past its last entry.
            this.description = message.GetBoolean(offset++) ? new UnitDescription() : null;
            if (this.description != null) this.description.ParseFromMessage(message, ref offset);
            this.originalTime = message.GetFloat(offset++);
            this.timeLeft = message.GetFloat(offset++);
            this.normalDist = message.GetBoolean(offset++);
            this.deviation = message.GetFloat(offset++);
            // state goes out as an int and is cast back to the task state enum.
            this.state = (Common.TaskState)message.GetInt(offset++);
            this.posx = message.GetFloat(offset++);
            this.lane = message.GetInt(offset++);
        }
        /// <summary>
        /// Deep copy via message round trip.
        /// </summary>
        public SpawnBonusTask Copy()
        {
            Message msg = Message.Create("SpawnBonusTask");
            this.Serialize(msg);
            SpawnBonusTask ret = new SpawnBonusTask();
            ret.ParseFromMessage(msg);
            return ret;
        }
        public UnitDescription description = null;
        public float originalTime = 0f;
        public float timeLeft = 0f;
        public bool normalDist = false;
        public float deviation = 0f;
        public Common.TaskState state = 0;
        public float posx = 0f;
        public int lane = 0;
    }
}
