/*
 * Shows the time left in the season as days and hours: once the session connects, it asks the
 * server for the remaining seconds and formats the reply.
 */
using System;
using System.Collections;
using ServiceMessages;
using UnityEngine;

public class TimeToEndSeason : MonoBehaviour {

	public UILabel label;
	private bool isInitialized = false;

	private IEnumerator Start(){
		while (!Lanes.ClientSession.IsConnected) {
			yield return null;
		}
		isInitialized = true;
		Lanes.ClientSession.instance.OnMessage += OnMessage;
		Lanes.ClientSession.instance.Send ("SesonRemainingSeconds");
		label.text = "";
	}

	private void OnDestroy(){
		// Unsubscribes only when Start got far enough to subscribe.
		if(isInitialized)
			Lanes.ClientSession.instance.OnMessage -= OnMessage;	
	}

	private void OnMessage(Message m){
		if(m.Type == "SesonRemainingSeconds") {
			int totalSeconds = m.GetInt (0);
			TimeSpan remaining = DateTime.Now.AddSeconds (totalSeconds) - DateTime.Now;
			// Only the whole days and hours are shown: 95400 seconds reads 1d 2h.
			label.text = remaining.Days + "d " + remaining.Hours + "h";
		}
	}
}
