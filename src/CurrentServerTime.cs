/*
 * Estimates the server's current time by asking the server for its clock once and then adding the
 * device time that has passed since the reply. Start waits for a connection, subscribes a message
 * handler and sends the request. It retries every five seconds until a timestamp arrives. Update
 * refreshes the estimate each frame, and now() returns it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CurrentServerTime : MonoBehaviour {

	public static CurrentServerTime Instance { get; private set; }
	DateTime serverTimeStamp = DateTime.MinValue;
	DateTime deviceCurrentTime = DateTime.MinValue;
	DateTime currentServerTime = DateTime.MinValue;

	void Awake() {
		Instance = this;
	}

	private IEnumerator Start () {
		while (!Lanes.ClientSession.IsConnected)
			yield return null;
		
		Lanes.ClientSession.instance.OnMessage += getServerCurrentTime;
		Lanes.ClientSession.instance.Send ("QuestsNow");
		StartCoroutine (isServerTimeLoaded ());
	}

	IEnumerator isServerTimeLoaded(){
		yield return new WaitForSeconds (5);
		// Retries only while no timestamp has been parsed, and each retry starts its own
		// five-second wait.
		if(serverTimeStamp == DateTime.MinValue){
			Lanes.ClientSession.instance.Send ("QuestsNow");
			StartCoroutine (isServerTimeLoaded ());
		}
	}

	void Update() {
		// Example: a server stamp of 12:00 received at device time 09:00 and read at device time
		// 09:05 gives 12:05.
		currentServerTime = serverTimeStamp + (DateTime.Now - deviceCurrentTime);
	}

	void getServerCurrentTime(ServiceMessages.Message m){
	if (m.Type == "QuestsNow") {
				serverTimeStamp = Common.StringDate.DateTime (m.GetString (0));
				// The handler unsubscribes, so only the first QuestsNow reply sets the baseline.
				Lanes.ClientSession.instance.OnMessage -= getServerCurrentTime;
				deviceCurrentTime = DateTime.Now;
                Debug.Log("serverTimeStamp: " + serverTimeStamp.ToString() + "   deviceCurrentTime: " + deviceCurrentTime.ToString());
		}
	}

		public DateTime now(){
			// Before any reply, now() returns DateTime.MinValue rather than the Update result, so
			// callers can tell the time isn't loaded yet.
			if (serverTimeStamp == DateTime.MinValue){
				currentServerTime = serverTimeStamp;
			}
			return currentServerTime;
		}

	}
