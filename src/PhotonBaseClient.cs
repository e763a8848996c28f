using System;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using game;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// A connection to the battle server (MasterAddress, "host:port", given by the lobby's login answer) and the
/// one room it joins there. Messages travel both ways as game.GameRequest / GameReply bytes in the peer's
/// frames. The peer is serviced in Update, so every callback and OnMessage runs on the main thread.
/// </summary>
public class PhotonBaseClient : MonoBehaviour, IPhotonPeerListener
{
	public static string MasterAddress = Lanes.Globals.PhotonMasterAddress;

	protected PhotonPeer connection;

	public event EventHandler<Message> OnMessage;

	public bool IsConnected { get; private set; }
	public bool IsError { get; private set; }
	public string ConnectedRoomId { get; private set; }

	public void Connect()
	{
		IsError = false;
		connection = new PhotonPeer(this);
		connection.Connect(MasterAddress);
	}

	public void Disconnect()
	{
		if (connection != null)
			connection.Disconnect();
	}

	/// <summary>
	/// Joins the room, creating it with these lobby tags, properties and size if it does not exist yet; the
	/// player joins as the loaded profile.
	/// </summary>
	protected void CreateJoinRoom(string roomId, List<string> lobby, Hashtable props, byte maxPlayers)
	{
		Message m = Message.Create("CreateJoinRoom", PlayerProfile.Instance.data.pub.id, roomId, (int)maxPlayers, lobby.Count);
		lobby.ForEach(m.Add);
		m.Add(props.Count);
		foreach (var prop in props)
		{
			m.Add(prop.Key.ToString());
			m.Add(prop.Value);
		}
		Send(m);
	}

	public void Send(string type, params object[] parameters)
	{
		Send(Message.Create(type, parameters));
	}

	public void Send(Message m)
	{
		MemoryStream stream = new MemoryStream();
		new GameProtoSerializer().Serialize(stream, m.ToGameRequest());
		connection.Send(stream.ToArray());
	}

	void Update()
	{
		if (connection != null)
			connection.Service();
	}

	void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode, string reason)
	{
		switch (statusCode)
		{
			case StatusCode.Connect:
				IsConnected = true;
				OnConnected();
				break;
			case StatusCode.Exception:
				OnError(reason);
				break;
			case StatusCode.Disconnect:
				IsConnected = false;
				ConnectedRoomId = null;
				OnDisconnect(reason);
				break;
		}
	}

	void IPhotonPeerListener.OnFrame(byte[] data)
	{
		Message m = new Message((GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(data), null, typeof(GameReply)));
		switch (m.Type)
		{
			case "RoomJoined":
				ConnectedRoomId = m.GetString(0);
				OnRoomJoined();
				break;
			case "RoomError":
				OnError(m.GetString(0));
				break;
			default:
				OnRoomMessage(m);
				if (OnMessage != null)
					OnMessage(this, m);
				break;
		}
	}

	protected virtual void OnConnected()
	{
	}

	protected virtual void OnRoomJoined()
	{
	}

	protected virtual void OnRoomMessage(Message m)
	{
	}

	protected virtual void OnDisconnect(string message)
	{
	}

	protected virtual void OnError(string error)
	{
		IsError = true;
	}
}
