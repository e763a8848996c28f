/*
 * Connects a second client to the test server over TCP and exchanges length-prefixed protobuf
 * frames with it. A background thread started by the constructor reads GameReply frames into a
 * shared list for as long as the connection lives. Send writes GameRequest frames from the
 * caller's thread, and Last reads the list under the same lock the reader takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using game;
using ServiceMessages;

namespace Lanes.Tests.Friends
{
	/// <summary>
	/// Another player's client on a server: it sends requests and keeps what comes back.
	/// </summary>
	internal sealed class Peer : IDisposable
	{
		private readonly TcpClient tcp;
		private readonly List<Message> received = new List<Message>();

		public Peer(int port)
		{
			tcp = new TcpClient("127.0.0.1", port);
			new Thread(() => {
				BinaryReader reader = new BinaryReader(tcp.GetStream());
				try
				{
					// The loop ends only on an exception, such as the one a read throws once
					// Dispose closes the connection.
					for (;;)
					{
						// Each frame is a 4-byte length in network byte order followed by that
						// many body bytes; Send writes the same layout.
						byte[] body = reader.ReadBytes(IPAddress.NetworkToHostOrder(reader.ReadInt32()));
						Message m = new Message((GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(body), null, typeof(GameReply)));
						lock (received)
							received.Add(m);
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Logs in on the lobby as the player of device name, named name.
		/// </summary>
		public void Login(string name)
		{
			// The same name serves as both device id and username, and the language is always en.
			Send("LoginExtended", Lanes.MiniJSON.Json.Serialize(new Dictionary<string, object> { { "deviceId", name }, { "language", "en" }, { "username", name } }));
		}

		public void Send(string type, params object[] parameters)
		{
			MemoryStream body = new MemoryStream();
			new GameProtoSerializer().Serialize(body, Message.Create(type, parameters).ToGameRequest());
			tcp.GetStream().Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)body.Length)), 0, 4);
			tcp.GetStream().Write(body.ToArray(), 0, (int)body.Length);
		}

		public Message Last(string type)
		{
			lock (received)
				return received.LastOrDefault(m => m.Type == type);
		}

		public void Dispose() => tcp.Close();
	}
}
