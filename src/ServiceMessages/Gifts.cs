/*
 * Carries gift data through messages: a player's open request status and gifts waiting to be
 * claimed, each of which can also travel as a counted list. Every record writes its values in the
 * order its parse reads them and advances the caller's offset. The two list classes read from
 * offset 0 only, so each list must begin its message's values.
 */
using System.Collections.Generic;

namespace ServiceMessages
{
    /// <summary>
    /// A player's open gift request: which token, how many arrived out of the total, and when it
    /// was made.
    /// </summary>
    public class GiftStatus
    {
        public void Serialize(Message message)
        {
            message.Add(this.user_id);
            message.Add(this.gift_request);
            message.Add(this.gift_request_received);
            message.Add(this.gift_request_total);
            // The time travels as the long from DateTime.ToBinary, which keeps its Kind;
            // FromBinary turns it back into the same instant and gives local times in the reading
            // machine's zone.
            message.Add(this.last_gift_request.ToBinary());
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            this.ParseFromMessage(message, ref offset);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.user_id = message.GetString(offset++);
            this.gift_request = message.GetString(offset++);
            this.gift_request_received = message.GetInt(offset++);
            this.gift_request_total = message.GetInt(offset++);
            this.last_gift_request = System.DateTime.FromBinary(message.GetLong(offset++));
        }
        public string user_id = string.Empty;
        public string gift_request = string.Empty;
        public int gift_request_received = 0;
        public int gift_request_total = 0;
        public System.DateTime last_gift_request = System.DateTime.MinValue;
    }

    public class GiftStatusList
    {
        public void Serialize(Message message)
        {
            message.Add(this.giftStatus.Count);
            foreach (GiftStatus s in this.giftStatus)
            {
                s.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            // The count comes first; with a count of 0 the list is left empty and nothing more is
            // read.
            int count = message.GetInt(offset++);
            this.giftStatus = new List<GiftStatus>();
            for (int i = 0; i < count; i++)
            {
                GiftStatus s = new GiftStatus();
                s.ParseFromMessage(message, ref offset);
                this.giftStatus.Add(s);
            }
        }
        public List<GiftStatus> giftStatus = new List<GiftStatus>();
    }

    /// <summary>
    /// A gift waiting to be claimed: who sent it and the tokens.
    /// </summary>
    public class GiftReceived
    {
        public void Serialize(Message message)
        {
            // The sender's profile comes before the token, and each advances the offset by however
            // many values its own layout holds, so this order must match the parse below.
            this.profile.Serialize(message);
            this.token.Serialize(message);
        }
        public void ParseFromMessage(Message message, ref uint offset)
        {
            this.profile.ParseFromMessage(message, ref offset);
            this.token.ParseFromMessage(message, ref offset);
        }
        public PublicProfile profile = new PublicProfile();
        public Token token = new Token();
    }

    public class GiftReceivedList
    {
        public void Serialize(Message message)
        {
            message.Add(this.gifts.Count);
            foreach (GiftReceived g in this.gifts)
            {
                g.Serialize(message);
            }
        }
        public void ParseFromMessage(Message message)
        {
            uint offset = 0u;
            int count = message.GetInt(offset++);
            this.gifts = new List<GiftReceived>();
            for (int i = 0; i < count; i++)
            {
                // Each gift is parsed into a new GiftReceived, whose field initializers supply
                // fresh profile and token objects to fill.
                GiftReceived g = new GiftReceived();
                g.ParseFromMessage(message, ref offset);
                this.gifts.Add(g);
            }
        }
        public List<GiftReceived> gifts = new List<GiftReceived>();
    }
}
