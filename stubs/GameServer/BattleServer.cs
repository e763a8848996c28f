// Part of the game server stand-in (the game's real server is not rebuilt here): the battle rooms. Matchmaking assigns a
// room; a room builds its bot and start info with the project's own game mode, steps its own Simulation, plays the bot
// and echoes player input, and at the end updates the profiles through the mode's own rules.
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Messages;
using ServiceMessages;

namespace GameServer
{
	/// <summary>
	/// The battle server's rooms, on their own port (the address the lobby's login answer hands out), joined by
	/// the clients' PhotonBaseClient with CreateJoinRoom (player id, room id, size, lobby tags, properties) and
	/// answered with RoomJoined or RoomError. The "MatchMaking" room assigns each player a battle room of a
	/// "Battle" scene, which gets a bot when the player joins it. A battle room starts when full: the project's
	/// game mode builds the start info and the bots, and the room's own Simulation (the authority) is stepped by
	/// Step(), one 0.04 s frame per call (the host calls it once per frame of its own, so both sides keep
	/// step). Profiles are the lobby's: a room reads them and puts them back updated by the mode's rules.
	/// </summary>
	public class BattleServer
	{
		public const int DEFAULT_PORT = 5055;
		public const string MATCHMAKING_ROOM = "MatchMaking";
		/// <summary>A state update goes to the players every this many frames.</summary>
		public const int UPDATE_FRAMES = 50;

		public readonly LobbyServer Server;
		public readonly Lobby Lobby;
		public readonly ContentParser Content = ContentParser.Create();

		private readonly Dictionary<string, BattleRoom> rooms = new Dictionary<string, BattleRoom>();
		private readonly Dictionary<LobbyConnection, RoomPlayer> players = new Dictionary<LobbyConnection, RoomPlayer>();
		private readonly HashSet<string> botRooms = new HashSet<string>();

		public BattleServer(LobbyServer server, Lobby lobby)
		{
			Server = server;
			Lobby = lobby;
			server.Log = line => Console.WriteLine("[battle server] " + line);
			server.Handle("CreateJoinRoom", (c, m) => { lock (lobby.Server.Lock) CreateJoinRoom(c, m); });
			foreach (string type in new[] { "GameDataAck", "PlayerButtonClick", "BotButtonClick", "AskForDummyBot", "DevelopmentAskForBot",
				"DevelopmentSetTimeScale", "DevelopmentEndMatch", "DevelopmentKill", "DevelopmentRestore", "Surrender" })
			{
				server.Handle(type, (c, m) => {
					RoomPlayer player;
					if (players.TryGetValue(c, out player))
						lock (lobby.Server.Lock)
							player.Room.Handle(player, m);
				});
			}
			server.Closed = Leave;
		}

		public List<BattleRoom> Rooms
		{
			get { lock (Server.Lock) return rooms.Values.ToList(); }
		}

		/// <summary>
		/// One frame of every room that is playing.
		/// </summary>
		public void Step()
		{
			lock (Server.Lock)
				lock (Lobby.Server.Lock)
					foreach (BattleRoom room in rooms.Values.ToList())
						room.Step();
		}

		private void CreateJoinRoom(LobbyConnection c, Message m)
		{
			uint i = 0;
			string userId = m.GetString(i++), roomId = m.GetString(i++);
			int maxPlayers = m.GetInt(i++), lobbyTags = m.GetInt(i++);
			i += (uint)lobbyTags;
			Dictionary<string, object> props = new Dictionary<string, object>();
			for (int n = m.GetInt(i++); n > 0; n--)
				props[m.GetString(i++)] = m.ElementAt((int)i++);

			string deviceId = Lobby.Profiles.Where(p => p.Value.pub.id == userId).Select(p => p.Key).FirstOrDefault();
			if (deviceId == null)
			{
				c.Send("RoomError", "Unknown player " + userId);
				return;
			}
			if (roomId == MATCHMAKING_ROOM)
			{
				c.Send("RoomJoined", roomId);
				AssignRoom(c, userId);
				return;
			}

			BattleRoom room;
			if (!rooms.TryGetValue(roomId, out room))
			{
				BattleConfig config = new BattleConfig();
				config.DeserializeFromStrings(props, "cfg.");
				room = rooms[roomId] = new BattleRoom(this, roomId, (EGameMode)Enum.Parse(typeof(EGameMode), props["gamemode"].ToString()), config, maxPlayers);
			}
			if (room.Started || room.Players.Count >= maxPlayers)
			{
				c.Send("RoomError", "Room " + roomId + " is full");
				return;
			}
			RoomPlayer player = players[c] = new RoomPlayer(room, c, deviceId, Lobby.Profiles[deviceId], room.Players.Count + 1);
			Server.Log(player.GetProfile().pub.username + " joins " + room.Mode.Mode + " room " + roomId + " in " + room.Config.sceneId);
			c.Send("RoomJoined", roomId);
			room.Add(player);
			if (botRooms.Remove(roomId))
				room.AddBot(false);
		}

		/// <summary>
		/// Every player gets a battle room of their own, in a scene of the "Battle" group, and meets a bot there.
		/// </summary>
		private void AssignRoom(LobbyConnection c, string userId)
		{
			List<string> scenes = Lobby.Meta.scenes.Values.Where(s => s.group == "Battle").Select(s => s.id).ToList();
			MatchMakingResponse response = new MatchMakingResponse();
			response.roomId = Guid.NewGuid().ToString("N");
			response.config.sceneId = scenes[new Random().Next(scenes.Count)];
			botRooms.Add(response.roomId);
			Message m = Message.Create("MatchMakingAssignRoom");
			response.Serialize(m);
			c.Send(m);
			Server.Log("matchmaking gives " + userId + " room " + response.roomId);
		}

		internal void Close(BattleRoom room)
		{
			rooms.Remove(room.Id);
			// A rematch joins the finished room's id again: the new battle there meets a bot where this one had one.
			if (room.Players.Any(p => p.IsBot()))
				botRooms.Add(room.Id);
		}

		private void Leave(LobbyConnection c)
		{
			RoomPlayer player;
			if (!players.TryGetValue(c, out player))
				return;
			players.Remove(c);
			lock (Lobby.Server.Lock)
				player.Room.Leave(player);
		}
	}

	/// <summary>
	/// One battle: its players (connections and bots) in joining order, Red first, and its simulation.
	/// </summary>
	public class BattleRoom
	{
		public readonly string Id;
		public readonly GameMode Mode;
		public readonly BattleConfig Config;
		public readonly List<LanePlayer> Players = new List<LanePlayer>();
		public Simulation Simulation { get; private set; }
		public bool Started { get { return info != null; } }

		private readonly BattleServer server;
		private readonly int maxPlayers;
		private GameStartInfo info;
		private int acks;
		private bool playing;
		private float timeScale = 1f;

		public BattleRoom(BattleServer server, string id, EGameMode mode, BattleConfig config, int maxPlayers)
		{
			this.server = server;
			Id = id;
			Mode = GameModeFactory.Create(mode);
			Config = config;
			this.maxPlayers = maxPlayers;
		}

		private IEnumerable<RoomPlayer> Humans
		{
			get { return Players.OfType<RoomPlayer>(); }
		}

		public PlayerTeam NextTeam
		{
			get { return Players.Count % 2 == 0 ? PlayerTeam.Red : PlayerTeam.Blue; }
		}

		public void Add(LanePlayer player)
		{
			Players.Add(player);
			if (Players.Count == maxPlayers)
				Begin();
		}

		/// <summary>
		/// A bot of the room's mode (or a dummy that never plays) in the next seat.
		/// </summary>
		public void AddBot(bool dummy)
		{
			if (Started)
				return;
			int id = Players.Count + 1;
			// A tutorial asks for a dummy bot too, and its mode makes the tutorial's own bot.
			Add(dummy && !Mode.Mode.IsTutorial() ? new DummyBot(server.Lobby.Meta, id, NextTeam) : Mode.CreateBot(server.Lobby.Meta, id, NextTeam));
		}

		private void Begin()
		{
			info = Mode.CreateGameStartInfo(new Random(), Config, Players, server.Content, server.Lobby.Meta);
			Simulation = new Simulation(info, Mode, true);
			Simulation.OnServerCommand += command => SendAll(Record("ServerCreateCommand", command.Serialize));
			new SimulationQuestTriggerListener(Simulation, Humans.Select(p => p.GetProfile()).ToList(), server.Lobby.Meta);
			Simulation.Start();

			SendAll(Record("GameStartInfo", info.Serialize));
			PlayerList list = new PlayerList();
			list.players = info.playersConfig.Select(p => p.connection).ToList();
			list.players.ForEach(p => p.username = Players.First(o => o.GetId() == p.id).GetProfile().pub.username);
			SendAll(Record("PlayerList", list.Serialize));
			server.Server.Log("room " + Id + " starts: " + string.Join(" vs ", list.players.Select(p => p.username + " (" + p.team + ")")));
		}

		public void Handle(RoomPlayer player, Message m)
		{
			PlayerCommand command = new PlayerCommand();
			switch (m.Type)
			{
				case "AskForDummyBot":
				case "DevelopmentAskForBot":
					AddBot(m.Type == "AskForDummyBot");
					break;
				case "GameDataAck":
					if (++acks == Humans.Count())
					{
						playing = true;
						SendAll(Message.Create("GameStart"));
					}
					break;
				case "PlayerButtonClick":
				case "BotButtonClick":
					command.ParseFromMessage(m);
					command.playerId = m.Type == "PlayerButtonClick" ? player.GetId() : Players.First(p => p.IsBot()).GetId();
					Inject(command);
					break;
				case "DevelopmentKill":
					command.buttonId = GameButton.KillUnit;
					command.playerId = player.GetId();
					command.objectId = m.GetInt(0);
					Inject(command);
					break;
				case "DevelopmentSetTimeScale":
					timeScale = m.GetFloat(0);
					SendAll(m);
					break;
				case "DevelopmentRestore":
					if (!playing)
						break;
					GameStateRestore restore = new GameStateRestore();
					restore.startInfo = info;
					restore.state = Simulation.GetState();
					player.Send(Record("GameStateRestore", restore.Serialize));
					break;
				case "DevelopmentEndMatch":
					MessageType.EndMatchResult result = (MessageType.EndMatchResult)Enum.Parse(typeof(MessageType.EndMatchResult), m.GetString(0));
					Finish(result == MessageType.EndMatchResult.Draw ? PlayerTeam.None : result == MessageType.EndMatchResult.Win ? player.GetTeam() : Other(player.GetTeam()));
					break;
				case "Surrender":
					SendAll(Message.Create("Surrender", player.GetProfile().pub.id));
					Finish(Other(player.GetTeam()));
					break;
			}
		}

		private void Inject(PlayerCommand command)
		{
			if (!playing)
				return;
			command.frame = Simulation.GetFrame();
			Simulation.InjectInput(command);
		}

		public void Step()
		{
			if (!playing || timeScale <= 0f)
				return;
			foreach (LanePlayer bot in Players.Where(p => p.IsBot()))
			{
				PlayerCommand command = bot.GetCommand(Simulation);
				if (command != null)
					Simulation.InjectInput(command);
			}
			Simulation.Step();
			if (Simulation.Finished())
				Finish(Simulation.GetWinner());
			else if (Simulation.GetFrame() % BattleServer.UPDATE_FRAMES == 0)
				SendAll(Record("GameStateUpdate", Simulation.GetState().Serialize));
		}

		/// <summary>
		/// Each player's profile gets the mode's winner, loser or draw update (and Elo where the mode keeps it),
		/// goes back to the lobby and comes with the result.
		/// </summary>
		private void Finish(PlayerTeam winner)
		{
			if (!playing)
				return;
			playing = false;
			server.Close(this);
			server.Server.Log("room " + Id + " ends at frame " + Simulation.GetFrame() + ", winner " + winner);
			foreach (RoomPlayer player in Humans)
			{
				PlayerProfileData profile = player.GetProfile();
				if (winner == PlayerTeam.None)
					Mode.UpdateDraftProfile(profile, server.Lobby.Meta, Simulation);
				else if (winner == player.GetTeam())
					Mode.UpdateWinnerProfile(profile, server.Lobby.Meta, Simulation);
				else
					Mode.UpdateLoserProfile(profile, server.Lobby.Meta, Simulation);
			}
			if (winner != PlayerTeam.None && Mode.Mode.UpdatesElo())
				Mode.UpdateELO(ProfileOf(winner), ProfileOf(Other(winner)));
			foreach (RoomPlayer player in Humans)
			{
				PlayerProfileData profile = player.GetProfile();
				profile.numBattles++;
				server.Lobby.Profiles[player.DeviceId] = profile;
				GameResult result = new GameResult();
				result.winner = winner;
				result.profile = profile;
				player.Send(Record("GameFinished", result.Serialize));
			}
		}

		private PlayerProfileData ProfileOf(PlayerTeam team)
		{
			return Humans.Where(p => p.GetTeam() == team).Select(p => p.GetProfile()).FirstOrDefault();
		}

		private static PlayerTeam Other(PlayerTeam team)
		{
			return team == PlayerTeam.Red ? PlayerTeam.Blue : PlayerTeam.Red;
		}

		/// <summary>
		/// A player who leaves a battle is told to the others; a room with nobody left closes.
		/// </summary>
		public void Leave(RoomPlayer player)
		{
			Players.Remove(player);
			if (!Humans.Any())
			{
				playing = false;
				server.Close(this);
				return;
			}
			SendAll(Message.Create("UserLeft", player.GetProfile().pub.username));
		}

		private void SendAll(Message m)
		{
			foreach (RoomPlayer player in Humans)
				player.Send(m);
		}

		private static Message Record(string type, Action<Message> serialize)
		{
			Message m = Message.Create(type);
			serialize(m);
			return m;
		}
	}

	/// <summary>
	/// A player connected to a room, playing with the lobby's profile of their device and its current army.
	/// </summary>
	public class RoomPlayer : LanePlayer
	{
		public readonly BattleRoom Room;
		public readonly string DeviceId;

		private readonly LobbyConnection connection;
		private readonly int id;
		private readonly PlayerTeam team;
		private readonly PlayerProfileData profile;

		public RoomPlayer(BattleRoom room, LobbyConnection connection, string deviceId, PlayerProfileData profile, int id)
		{
			Room = room;
			this.connection = connection;
			DeviceId = deviceId;
			this.profile = profile;
			this.id = id;
			team = room.NextTeam;
		}

		public int GetId() { return id; }
		public PlayerTeam GetTeam() { return team; }
		public PlayerProfileData GetProfile() { return profile; }
		public Army GetArmy() { return profile.armies[profile.currentArmy]; }
		public EGameMode GameMode() { return Room.Mode.Mode; }
		public PlayerCommand GetCommand(Simulation simulation) { return null; }
		public bool IsBot() { return false; }

		public void Send(object message)
		{
			connection.Send((Message)message);
		}

		public void Send(string type, params object[] parameters)
		{
			connection.Send(type, parameters);
		}
	}
}
