/*
 * Saves a move component as its state enum, a retreating flag and an optional shove state preceded
 * by a presence flag.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
    /// <summary>
    /// Saved MoveComponent. Field order in Serialize is the wire format.
    /// </summary>
    public class MoveComponentState
    {
        public void Serialize(Message message)
        {
            // The enum goes out as an int and is cast back on read without a range check.
            message.Add((int)this.state);
            message.Add(this.retreating);
            message.Add(this.shoveState != null);
            if (this.shoveState != null) this.shoveState.Serialize(message);
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.state = (Common.MoveComponent.State)message.GetInt(offset++);
            this.retreating = message.GetBoolean(offset++);
            // A false flag sets shoveState to null with nothing more read; a true flag creates a
            // ShoveState whose parser advances offset past its own values.
            this.shoveState = message.GetBoolean(offset++) ? new ShoveState() : null;
            if (this.shoveState != null) this.shoveState.ParseFromMessage(message, ref offset);
        }
        public Common.MoveComponent.State state = 0;
        public bool retreating = false;
        public ShoveState shoveState = null;
    }
}
