// Part of the game server stand-in (the game's real server is not rebuilt here): the friends and gifts requests. Friend
// requests, blocked players and gifts waiting are kept as plain bookkeeping while the server runs; the gift rules are
// the project's own (Model.Gifts). A player's friend code is their public id.
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace GameServer
{
	public partial class Lobby
	{
		/// <summary>
		/// Per public id: who asked to be their friend, whom they blocked, their gift request, the gifts waiting for them,
		/// and their lobby connection once they asked about friends (online for their friends; not busy: battles are not
		/// followed here).
		/// </summary>
		public readonly Dictionary<string, List<string>> FriendRequests = new Dictionary<string, List<string>>();
		public readonly Dictionary<string, HashSet<string>> Blocked = new Dictionary<string, HashSet<string>>();
		public readonly Dictionary<string, GiftStatus> GiftStatuses = new Dictionary<string, GiftStatus>();
		public readonly Dictionary<string, List<ServiceMessages.GiftReceived>> GiftsWaiting = new Dictionary<string, List<ServiceMessages.GiftReceived>>();
		private readonly Dictionary<string, LobbyConnection> online = new Dictionary<string, LobbyConnection>();

		private void FriendsAndGifts(LobbyServer server)
		{
			server.Closed += c => {
				foreach (string id in online.Where(o => o.Value == c).Select(o => o.Key).ToList())
				{
					online.Remove(id);
					foreach (string friend in FriendsOf(id))
						Push(friend, Model.Friends.ONLINE_STATUS, id, false, false);
				}
			};
			server.Handle(Model.Friends.LIST_REQUESTS, (c, m) => SendProfiles(c, Model.Friends.LIST_REQUESTS_ANSWER, RequestsOf(IdOf(c))));
			server.Handle(Model.Friends.LIST_BLOCKED, (c, m) => SendProfiles(c, Model.Friends.LIST_BLOCKED_ANSWER, BlockedOf(IdOf(c))));
			server.Handle(Model.Friends.REQUEST, FriendRequest);
			server.Handle(Model.Friends.ACCEPT_REQUEST, (c, m) => {
				bool asked = RequestsOf(IdOf(c)).Remove(m.GetString(0));
				if (asked)
					MakeFriends(IdOf(c), m.GetString(0), true);
				c.Send(Model.Friends.ACCEPT_REQUEST_ANSWER, asked);
			});
			server.Handle(Model.Friends.DECLINE_REQUEST, (c, m) => c.Send(Model.Friends.DECLINE_REQUEST_ANSWER, RequestsOf(IdOf(c)).Remove(m.GetString(0))));
			server.Handle(Model.Friends.UNFRIEND, (c, m) => { MakeFriends(IdOf(c), m.GetString(0), false); c.Send(Model.Friends.UNFRIEND_ANSWER, true); });
			server.Handle(Model.Friends.BLOCK, FriendBlock);
			server.Handle(Model.Friends.PROFILE, (c, m) => SendProfile(c, Model.Friends.PROFILE_ANSWER, m.GetString(0)));
			server.Handle(Model.Friends.SEARCH, (c, m) => SendProfile(c, Model.Friends.SEARCH_ANSWER, m.GetString(0)));
			server.Handle(Model.Gifts.STATUS, (c, m) => SendStatus(c, Model.Gifts.STATUS_ANSWER, IdOf(c)));
			server.Handle(Model.Gifts.USER_STATUS, (c, m) => SendStatus(c, Model.Gifts.USER_STATUS_ANSWER, m.GetString(0)));
			server.Handle(Model.Gifts.FRIENDS_STATUS, (c, m) => {
				Message answer = Message.Create(Model.Gifts.FRIENDS_STATUS_ANSWER);
				new GiftStatusList { giftStatus = FriendsOf(IdOf(c)).Select(GiftStatusOf).ToList() }.Serialize(answer);
				c.Send(answer);
			});
			server.Handle(Model.Gifts.LIST, (c, m) => {
				Message answer = Message.Create(Model.Gifts.LIST_ANSWER);
				new GiftReceivedList { gifts = GiftsOf(IdOf(c)) }.Serialize(answer);
				c.Send(answer);
			});
			server.Handle(Model.Gifts.CLAIM, (c, m) => {
				foreach (ServiceMessages.GiftReceived gift in GiftsOf(IdOf(c)))
					Model.Gifts.AddGiftToProfile(ProfileOf(c), gift.token.id, gift.token.quantity);
				GiftsWaiting.Remove(IdOf(c));
				c.Send("Received");
			});
			server.Handle(Model.Gifts.REQUEST, (c, m) => {
				bool set = Model.Gifts.SetRequestGift(Meta, ProfileOf(c), GiftStatusOf(IdOf(c)), m.GetString(0), server.Now);
				c.Send(Model.Gifts.REQUEST_ANSWER, set);
				if (set)
					foreach (string friend in FriendsOf(IdOf(c)))
						Push(friend, Model.Gifts.USER_REQUEST, IdOf(c));
			});
			server.Handle(Model.Gifts.SEND, GiftSend);
		}

		private string IdOf(LobbyConnection c)
		{
			string id = ProfileOf(c).pub.id;
			if (!online.ContainsKey(id))
			{
				// Now online: their friends online are told (and they of them with the friends list).
				online[id] = c;
				foreach (string friend in FriendsOf(id).Where(online.ContainsKey))
					Push(friend, Model.Friends.ONLINE_STATUS, id, true, false);
				AnnounceAvailable(id);
			}
			return id;
		}

		private List<string> RequestsOf(string id)
		{
			if (!FriendRequests.ContainsKey(id))
				FriendRequests[id] = new List<string>();
			return FriendRequests[id];
		}

		private HashSet<string> BlockedOf(string id)
		{
			if (!Blocked.ContainsKey(id))
				Blocked[id] = new HashSet<string>();
			return Blocked[id];
		}

		private GiftStatus GiftStatusOf(string id)
		{
			if (!GiftStatuses.ContainsKey(id))
				GiftStatuses[id] = new GiftStatus { user_id = id };
			return GiftStatuses[id];
		}

		private List<ServiceMessages.GiftReceived> GiftsOf(string id)
		{
			if (!GiftsWaiting.ContainsKey(id))
				GiftsWaiting[id] = new List<ServiceMessages.GiftReceived>();
			return GiftsWaiting[id];
		}

		private PlayerProfileData PlayerOf(string id)
		{
			return Profiles.Values.FirstOrDefault(p => p.pub.id == id);
		}

		private void Push(string id, string type, params object[] parameters)
		{
			if (online.ContainsKey(id))
				online[id].Send(type, parameters);
		}

		/// <summary>
		/// Friends both ways (or no more), the other player told to reload their lists; both online, each sees the other
		/// online (or no more).
		/// </summary>
		private void MakeFriends(string id, string other, bool friends)
		{
			if (friends) { FriendsOf(id).Add(other); FriendsOf(other).Add(id); }
			else { FriendsOf(id).Remove(other); FriendsOf(other).Remove(id); }
			Push(other, Model.Friends.REFRESH);
			if (online.ContainsKey(id) && online.ContainsKey(other))
			{
				Push(other, Model.Friends.ONLINE_STATUS, id, friends, false);
				Push(id, Model.Friends.ONLINE_STATUS, other, friends, false);
			}
		}

		/// <summary>
		/// A request to a player who exists, is not yet a friend nor asked already, and has not blocked the sender.
		/// </summary>
		private void FriendRequest(LobbyConnection c, Message m)
		{
			string id = IdOf(c), to = m.GetString(0);
			string error = PlayerOf(to) == null || to == id ? "not_found" : FriendsOf(id).Contains(to) ? "already_friends"
				: RequestsOf(to).Contains(id) ? "already_requested" : BlockedOf(to).Contains(id) ? "blocked" : string.Empty;
			if (error.Length == 0)
			{
				RequestsOf(to).Add(id);
				Push(to, Model.Friends.REQUEST_RECEIVED, id, ProfileOf(c).pub.username);
			}
			c.Send(Model.Friends.REQUEST_ANSWER, error.Length == 0, error);
		}

		/// <summary>
		/// Blocks a friend (no more friends), or unblocks a blocked player (friends again).
		/// </summary>
		private void FriendBlock(LobbyConnection c, Message m)
		{
			string id = IdOf(c), other = m.GetString(0);
			bool unblock = BlockedOf(id).Remove(other);
			if (!unblock)
				BlockedOf(id).Add(other);
			MakeFriends(id, other, unblock);
			c.Send(Model.Friends.BLOCK_ANSWER, true, string.Empty);
		}

		/// <summary>
		/// One token of the friend's open request, if the sender holds it: the rules take it from the sender and count
		/// what the request still takes; that waits for the friend to claim.
		/// </summary>
		private void GiftSend(LobbyConnection c, Message m)
		{
			string to = m.GetString(0), token = m.GetString(1);
			int amount = 0;
			if (FriendsOf(IdOf(c)).Contains(to) && Model.Gifts.CanSendGift(ProfileOf(c), token, 1))
				amount = Model.Gifts.ReceiveGift(GiftStatusOf(to), token, 1);
			if (amount > 0)
			{
				Model.Gifts.SendGift(ProfileOf(c), Meta, token, 1);
				GiftsOf(to).Add(new ServiceMessages.GiftReceived { profile = ProfileOf(c).pub, token = new Token { id = token, quantity = amount } });
				Push(to, Model.Gifts.RECEIVED);
			}
			c.Send(Model.Gifts.SEND_ANSWER, amount > 0, to, amount);
		}

		private void SendProfiles(LobbyConnection c, string type, IEnumerable<string> ids)
		{
			Message answer = Message.Create(type);
			new PublicProfileList { profiles = ids.Select(PlayerOf).Where(p => p != null).Select(p => p.pub).ToList() }.Serialize(answer);
			c.Send(answer);
		}

		private void SendProfile(LobbyConnection c, string type, string id)
		{
			Message answer = Message.Create(type);
			if (PlayerOf(id) != null)
				PlayerOf(id).pub.Serialize(answer);
			c.Send(answer);
		}

		private void SendStatus(LobbyConnection c, string type, string id)
		{
			Message answer = Message.Create(type);
			GiftStatusOf(id).Serialize(answer);
			c.Send(answer);
		}
	}
}
