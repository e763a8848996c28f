// Stand-in for the game's lobby server (the game's real server is not rebuilt here). It listens on 127.0.0.1,
// takes one game.GameRequest per frame (a 4-byte big-endian length, then the protobuf bytes, as
// LanesNetwork.AsynchronousClient sends them) and answers with game.GameReply frames. Each request type has a
// handler (Handle(type, handler)); Lobby adds the game's requests (session, profile, friends, challenges, ...).
// Every rule the project holds is left to the project's own code (Model.*); the rest is plain bookkeeping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using game;
using ServiceMessages;

namespace GameServer
{
	public class LobbyServer
	{
		public const int DEFAULT_PORT = 50051;

		private readonly TcpListener listener;
		private readonly Dictionary<string, Action<LobbyConnection, Message>> handlers = new Dictionary<string, Action<LobbyConnection, Message>>();
		private readonly List<LobbyConnection> connections = new List<LobbyConnection>();
		private volatile bool stopped;

		/// <summary>
		/// Taken by every handler call, so handlers and the project's rules they call see one request at a time.
		/// </summary>
		public readonly object Lock = new object();

		/// <summary>
		/// The server's clock is the machine's UTC clock moved by this much.
		/// </summary>
		public TimeSpan ClockOffset = TimeSpan.Zero;

		public DateTime Now { get { return DateTime.UtcNow + ClockOffset; } }

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public Action<string> Log = line => Console.WriteLine("[server] " + line);

		/// <summary>
		/// Called under Lock once a client's connection has ended.
		/// </summary>
		public Action<LobbyConnection> Closed;

		/// <summary>
		/// Port 0 takes any free port (read it back from Port).
		/// </summary>
		public LobbyServer(int port = DEFAULT_PORT)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public void Handle(string type, Action<LobbyConnection, Message> handler)
		{
			handlers[type] = handler;
		}

		public void Start()
		{
			listener.Start();
			Log("lobby listening on 127.0.0.1:" + Port);
			new Thread(AcceptLoop) { IsBackground = true, Name = "LobbyServer" }.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			lock (connections)
			{
				connections.ForEach(c => c.Close());
				connections.Clear();
			}
		}

		private void AcceptLoop()
		{
			try
			{
				while (!stopped)
				{
					LobbyConnection connection = new LobbyConnection(this, listener.AcceptTcpClient());
					lock (connections)
						connections.Add(connection);
					new Thread(() => Serve(connection)) { IsBackground = true, Name = "LobbyConnection" }.Start();
				}
			}
			catch (Exception e)
			{
				if (!stopped)
					Log("accept failed: " + e.Message);
			}
		}

		private void Serve(LobbyConnection connection)
		{
			try
			{
				byte[] body;
				while (!stopped && (body = connection.Receive()) != null)
				{
					GameRequest request = (GameRequest)new GameProtoSerializer().Deserialize(new MemoryStream(body), null, typeof(GameRequest));
					Message m = new Message(request);
					Action<LobbyConnection, Message> handler;
					if (!handlers.TryGetValue(m.Type, out handler))
					{
						Log("no handler for " + m.Type);
						continue;
					}
					lock (Lock)
						handler(connection, m);
				}
			}
			catch (Exception e)
			{
				if (!stopped)
					Log("connection of " + connection.DeviceId + " ended: " + e.Message);
			}
			connection.Close();
			lock (connections)
				connections.Remove(connection);
			if (Closed != null)
				lock (Lock)
					Closed(connection);
		}
	}

	/// <summary>
	/// One client's connection, and the device that logged in on it.
	/// </summary>
	public class LobbyConnection
	{
		public readonly LobbyServer Server;
		public string DeviceId;

		private readonly TcpClient tcp;
		private readonly NetworkStream stream;
		private readonly object sendLock = new object();

		public LobbyConnection(LobbyServer server, TcpClient tcp)
		{
			Server = server;
			this.tcp = tcp;
			tcp.NoDelay = true;
			stream = tcp.GetStream();
		}

		public void Send(string type, params object[] parameters)
		{
			Send(Message.Create(type, parameters));
		}

		public void Send(Message m)
		{
			MemoryStream body = new MemoryStream();
			new GameProtoSerializer().Serialize(body, m.ToGameReply());
			byte[] frame = new byte[4 + body.Length];
			BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)body.Length)).CopyTo(frame, 0);
			body.ToArray().CopyTo(frame, 4);
			// A client already gone takes nothing more; its own Serve loop ends its connection.
			lock (sendLock)
				try { stream.Write(frame, 0, frame.Length); }
				catch (Exception e) when (e is IOException || e is ObjectDisposedException) { tcp.Close(); }
		}

		/// <summary>
		/// The next frame's bytes, or null when the client closed the connection.
		/// </summary>
		public byte[] Receive()
		{
			byte[] header = new byte[4];
			if (!ReadFully(header))
				return null;
			byte[] body = new byte[IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0))];
			return ReadFully(body) ? body : null;
		}

		private bool ReadFully(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		public void Close()
		{
			tcp.Close();
		}
	}
}
