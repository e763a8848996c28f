// Part of the game server stand-in (the game's real server is not rebuilt here): friend challenges, under the names of
// Model.Challenge. A challenge is offered to the challenger's friends online (or to one of them); the first who accepts
// is given one battle room with the challenger (the battle server runs it as the Challenge room of the two, no bot) and
// the challenge is taken back from the others; a friend who rejects is off it and the challenger is told. Friends
// offline when challenged are announced to the challenger once they come online. Plain bookkeeping while the server runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using ServiceMessages;

namespace GameServer
{
	public partial class Lobby
	{
		/// <summary>
		/// Per challenger's public id: the friends offered the challenge who have not answered.
		/// </summary>
		public readonly Dictionary<string, HashSet<string>> Challenges = new Dictionary<string, HashSet<string>>();
		private readonly Dictionary<string, HashSet<string>> challengedOffline = new Dictionary<string, HashSet<string>>();

		private void FriendChallenges(LobbyServer server)
		{
			server.Handle(Model.Challenge.BROADCAST, (c, m) => {
				string id = IdOf(c);
				List<string> offered = FriendsOf(id).Where(online.ContainsKey).ToList();
				Set(challengedOffline, id).UnionWith(FriendsOf(id).Except(offered));
				offered.ForEach(friend => Offer(id, friend));
				c.Send(Model.Challenge.BROADCAST_ANSWER, new object[] { offered.Count }.Concat(offered).ToArray());
			});
			server.Handle(Model.Challenge.REQUEST, (c, m) => {
				string id = IdOf(c), friend = m.GetString(0);
				bool offer = FriendsOf(id).Contains(friend) && online.ContainsKey(friend);
				if (offer)
					Offer(id, friend);
				c.Send(Model.Challenge.REQUEST_ANSWER, offer, friend);
			});
			server.Handle(Model.Challenge.BROADCAST_CANCEL, (c, m) => {
				TakeBack(IdOf(c), null);
				c.Send(Model.Challenge.BROADCAST_CANCEL_ANSWER);
			});
			server.Handle(Model.Challenge.REQUEST_REJECTED, (c, m) => {
				string id = IdOf(c), challenger = m.GetString(0);
				if (Set(Challenges, challenger).Remove(id))
					Push(challenger, Model.Challenge.REQUEST_REJECTED, id);
				c.Send("Received");
			});
			server.Handle(Model.Challenge.REQUEST_ACCEPTED, ChallengeAccepted);
		}

		private static HashSet<string> Set(Dictionary<string, HashSet<string>> sets, string id)
		{
			if (!sets.ContainsKey(id))
				sets[id] = new HashSet<string>();
			return sets[id];
		}

		private void Offer(string challenger, string friend)
		{
			Set(Challenges, challenger).Add(friend);
			PublicProfile pub = PlayerOf(challenger).pub;
			Push(friend, Model.Challenge.REQUEST_NOTIFICATION, challenger, pub.username, pub.avatar);
		}

		/// <summary>
		/// The challenger's challenge taken back from every friend offered it but one (or all).
		/// </summary>
		private void TakeBack(string challenger, string but)
		{
			foreach (string friend in Set(Challenges, challenger).Where(f => f != but))
				Push(friend, Model.Challenge.REQUEST_CANCEL, challenger);
			Challenges.Remove(challenger);
		}

		/// <summary>
		/// A friend offline when challenged is online now: each challenger online is told, once.
		/// </summary>
		private void AnnounceAvailable(string id)
		{
			PublicProfile pub = PlayerOf(id).pub;
			foreach (string challenger in challengedOffline.Where(o => o.Value.Remove(id) && online.ContainsKey(o.Key)).Select(o => o.Key).ToList())
				Push(challenger, Model.Challenge.AVAILABLE, id, pub.username, pub.avatar);
		}

		/// <summary>
		/// An accepted challenge still open gives both players one room of a "Battle" scene; the challenges of both are
		/// taken back from the others. One no longer open is taken back from the friend.
		/// </summary>
		private void ChallengeAccepted(LobbyConnection c, Message m)
		{
			string id = IdOf(c), challenger = m.GetString(0);
			if (!Set(Challenges, challenger).Contains(id) || !online.ContainsKey(challenger))
			{
				c.Send(Model.Challenge.REQUEST_CANCEL, challenger);
				return;
			}
			TakeBack(challenger, id);
			TakeBack(id, null);
			List<string> scenes = Meta.scenes.Values.Where(s => s.group == "Battle").Select(s => s.id).ToList();
			MatchMakingResponse room = new MatchMakingResponse();
			room.roomId = Guid.NewGuid().ToString("N");
			room.config.sceneId = scenes[new Random().Next(scenes.Count)];
			Message assign = Message.Create(Model.Challenge.ASSIGN_ROOM);
			room.Serialize(assign);
			online[challenger].Send(assign);
			c.Send(assign);
			Server.Log("challenge of " + challenger + " accepted by " + id + ": room " + room.roomId);
		}
	}
}
