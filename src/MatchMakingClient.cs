/*
 * Joins the "MatchMaking" room with the player's rank as a room property. It waits for an
 * assign-room message, then hands the room to FightLauncher. Connect must come first: it fetches
 * the TimeOut component and stores the result callback. That callback is invoked once, with true
 * on assignment or false on error, and is then cleared.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Lanes;
using Common;
using ServiceMessages;
using UnityEngine;

using Messages;

using System;

public class MatchMakingClient : PhotonBaseClient
{
	System.Action<bool> onTrackResult;
	DateTime timeStart;
	private TimeOut timeout;
	
	public MatchMakingClient()
	{
	}

	public void Connect ( System.Action<bool> onResult )
	{
		timeout = GetComponent<TimeOut> ();
		Connect ();
		timeStart   = System.DateTime.Now;
		onTrackResult = onResult; 
	}

	protected override void OnConnected()
	{
		timeout.Begin();
		PlayerProfile profile = PlayerProfile.Instance;
		// Rank defaults to 1 when there is no profile or its rank is 0 or below.
		int rank = 1;
		if ( profile != null && profile.data.pub.rank > 0 )
		{
			rank = profile.data.pub.rank;
		}

		List<string> tags = new List<string> ();
		Hashtable props = new Hashtable ();
		props.Add ( "rank", rank );
		CreateJoinRoom ( "MatchMaking", tags, props, 255 );
	}

	public int TimeElapsed()
	{
		// Whole seconds since Connect, truncated; for example, 12.9 s elapsed gives 12.
		return (int)( System.DateTime.Now - timeStart ).TotalSeconds;
	}

	protected override void OnRoomJoined ()
	{
		timeout.End ();
		base.OnRoomJoined ();
	}

	protected override void OnDisconnect (string message)
	{
		base.OnDisconnect (message);
		if (IsError)
		{
			ConnectionError.lastError = ConnectionError.ERROR_MATCHMAKING;
			Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_DISCONNECT,message);
		}
	}

	protected override void OnError ( string error )
	{
		timeout.End ();
		// When already in the error state, only the timeout is stopped, so the broadcast and the
		// callback are not repeated.
		if ( IsError )
			return;
		base.OnError ( error );

		ConnectionError.lastError = ConnectionError.ERROR_MATCHMAKING;
		Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR,error);
		
		if ( onTrackResult != null )
		{
			onTrackResult (false);
			onTrackResult = null;
		}
	}

	protected override void OnRoomMessage (ServiceMessages.Message m)
	{
		if ( m.Type == "MatchMakingAssignRoom" )
		{
			// The matchmaking connection is closed before the fight launches.
			connection.Disconnect ();
			MatchMakingResponse response = new MatchMakingResponse ();
			response.ParseFromMessage ( m );
			OnAssignRoom ( response.roomId, response.teamId, response.config );
		}			
	}

	public void OnAssignRoom( string roomId, string teamId, BattleConfig config )
	{
		Debug.Log ("Loading...");
		// Clearing the callback afterwards means a later OnError cannot report false for the same
		// attempt.
		onTrackResult(true);
		onTrackResult = null;

		FightLauncher.LaunchFight(roomId, teamId, config, false);
	}
}
