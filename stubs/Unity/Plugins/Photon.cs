// Stand-in for the Photon client library (the realtime networking plug-in the game's PhotonBaseClient speaks
// through), written for this project. There is no Photon cloud or server here: the peer opens a plain TCP
// connection to the "host:port" it is given (the game server stand-in's battle port) and carries opaque frames
// (a 4-byte big-endian length, then the bytes; the game fills them). As with the real peer, nothing is called
// back from the network thread: Service(), called from the game's Update, hands the queued status changes and
// frames to the listener on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// The library's property table (room and player properties).
	/// </summary>
	public class Hashtable : Dictionary<object, object>
	{
	}

	public enum StatusCode
	{
		Connect,
		Disconnect,
		/// <summary>The connection could not be made or was lost; the reason comes with it.</summary>
		Exception
	}

	public interface IPhotonPeerListener
	{
		void OnStatusChanged(StatusCode statusCode, string reason);
		void OnFrame(byte[] data);
	}

	public class PhotonPeer
	{
		private readonly IPhotonPeerListener listener;
		private readonly Queue<Action> callbacks = new Queue<Action>();
		private readonly object sendLock = new object();
		private TcpClient tcp;
		private NetworkStream stream;
		private bool connected, closed;

		public PhotonPeer(IPhotonPeerListener listener)
		{
			this.listener = listener;
		}

		/// <summary>
		/// Connects on the peer's own thread to "host:port"; the outcome comes through Service().
		/// </summary>
		public void Connect(string serverAddress)
		{
			new Thread(() => Run(serverAddress)) { IsBackground = true, Name = "PhotonPeer" }.Start();
		}

		private void Run(string serverAddress)
		{
			try
			{
				string[] hostPort = serverAddress.Split(':');
				tcp = new TcpClient { NoDelay = true };
				tcp.Connect(hostPort[0], int.Parse(hostPort[1]));
				stream = tcp.GetStream();
				lock (callbacks)
				{
					if (closed)
					{
						tcp.Close();
						return;
					}
					connected = true;
					callbacks.Enqueue(() => listener.OnStatusChanged(StatusCode.Connect, string.Empty));
				}
				byte[] header = new byte[4];
				while (ReadFully(header))
				{
					byte[] body = new byte[IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0))];
					if (!ReadFully(body))
						break;
					lock (callbacks)
						callbacks.Enqueue(() => listener.OnFrame(body));
				}
				Lost("Connection closed by the server");
			}
			catch (Exception e)
			{
				Lost(e.Message);
			}
		}

		private bool ReadFully(byte[] buffer)
		{
			for (int read = 0, n; read < buffer.Length; read += n)
			{
				if ((n = stream.Read(buffer, read, buffer.Length - read)) <= 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// An exception, then a disconnect if the connection had been made; nothing once Disconnect was called.
		/// </summary>
		private void Lost(string reason)
		{
			lock (callbacks)
			{
				if (closed)
					return;
				closed = true;
				callbacks.Enqueue(() => listener.OnStatusChanged(StatusCode.Exception, reason));
				if (connected)
					callbacks.Enqueue(() => listener.OnStatusChanged(StatusCode.Disconnect, reason));
			}
			if (tcp != null)
				tcp.Close();
		}

		public void Send(byte[] data)
		{
			byte[] frame = new byte[4 + data.Length];
			BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)).CopyTo(frame, 0);
			data.CopyTo(frame, 4);
			try
			{
				lock (sendLock)
					stream.Write(frame, 0, frame.Length);
			}
			catch (Exception e)
			{
				Lost(e.Message);
			}
		}

		public void Disconnect()
		{
			lock (callbacks)
			{
				if (closed)
					return;
				closed = true;
				callbacks.Enqueue(() => listener.OnStatusChanged(StatusCode.Disconnect, string.Empty));
			}
			if (tcp != null)
				tcp.Close();
		}

		/// <summary>
		/// Delivers what arrived since the last call, in order, on the calling thread.
		/// </summary>
		public void Service()
		{
			while (true)
			{
				Action callback;
				lock (callbacks)
				{
					if (callbacks.Count == 0)
						return;
					callback = callbacks.Dequeue();
				}
				callback();
			}
		}
	}
}
