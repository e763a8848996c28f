/*
 * Keeps one TCP connection to a lobby server. StartClient creates the socket and starts a
 * background thread; Run connects, calls connectedCallback, then loops reading a length header and
 * body and hands each body to receiveCallback. Send may be called from other threads and writes
 * whole frames under a lock. Errors from both the reader and Send go to Fail, which closes the
 * socket once and reports through errorCallback. The shutdown flag keeps ShutdownClient's own
 * close from being reported as an error.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LanesNetwork
{
	/// <summary>
	/// TCP client of the lobby. Each message travels in one frame: a 4-byte big-endian length, then that many
	/// bytes. Connecting and receiving run on the client's own thread, and the callbacks are called from there.
	/// </summary>
	public class AsynchronousClient
	{
		public string serverIP = "127.0.0.1";
		public string UserId;

		public Action connectedCallback;
		public Action<byte[]> receiveCallback;
		public Action<string> errorCallback;

		private readonly int port;
		private readonly object sendLock = new object();
		private TcpClient tcp;
		private NetworkStream stream;
		private volatile bool shutdown;

		public AsynchronousClient(int port, Action<byte[]> receiveCallback, Action<string> errorCallback)
		{
			this.port = port;
			this.receiveCallback = receiveCallback;
			this.errorCallback = errorCallback;
		}

		public bool IsConnected
		{
			// tcp stays null until StartClient runs, so reading this property earlier throws.
			get { return !shutdown && tcp.Connected; }
		}

		public void StartClient(Action connectedCallback)
		{
			this.connectedCallback = connectedCallback;
			tcp = new TcpClient();
			tcp.NoDelay = true;
			Thread thread = new Thread(Run) { IsBackground = true, Name = "AsynchronousClient" };
			thread.Start();
		}

		private void Run()
		{
			try
			{
				tcp.Connect(IPAddress.Parse(serverIP), port);
				stream = tcp.GetStream();
				// Each callback is copied to a local before it is checked, so another thread
				// clearing the field between the check and the call cannot cause a
				// NullReferenceException.
				Action connected = connectedCallback;
				if (connected != null)
					connected();

				byte[] header = new byte[4];
				while (!shutdown)
				{
					if (!ReadFully(header))
						throw new IOException("Connection closed by the server");
					// The header is big-endian: bytes 00 00 01 00 give a length of 256.
					int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
					byte[] body = new byte[length];
					// With a length of 0, ReadFully returns true at once and an empty body is
					// delivered.
					if (!ReadFully(body))
						throw new IOException("Connection closed by the server");
					Action<byte[]> receive = receiveCallback;
					if (receive != null)
						receive(body);
				}
			}
			catch (Exception e)
			{
				// Once ShutdownClient has closed the socket, Read throws and lands here, and Fail
				// then stays silent.
				Fail(e.Message);
			}
		}

		private bool ReadFully(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				// Read can return fewer bytes than asked for, so the loop continues until the
				// buffer is full. A return of 0 means the peer closed the connection.
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		public void Send(byte[] data)
		{
			try
			{
				byte[] frame = new byte[4 + data.Length];
				// A 5-byte message gets the header 00 00 00 05.
				BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)).CopyTo(frame, 0);
				data.CopyTo(frame, 4);
				// Without the lock, frames from two threads could interleave on the stream and
				// corrupt the framing.
				lock (sendLock)
				{
					stream.Write(frame, 0, frame.Length);
				}
			}
			catch (Exception e)
			{
				Fail(e.Message);
			}
		}

		public void ShutdownClient()
		{
			// The flag is set before Close, so the exception this causes in Run is not reported as
			// an error.
			shutdown = true;
			tcp.Close();
		}

		private void Fail(string message)
		{
			// Only the first failure is reported, even when both Send and the reader fail.
			if (shutdown)
				return;
			shutdown = true;
			tcp.Close();
			Action<string> error = errorCallback;
			if (error != null)
				error(message);
		}
	}
}
