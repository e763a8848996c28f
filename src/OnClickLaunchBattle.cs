/*
 * Starts a casual fight through the scene's PanelWarLobbyManager when clicked.
 */
using UnityEngine;

using Common;

public class OnClickLaunchBattle : MonoBehaviour {

	void OnClick () {
		PanelWarLobbyManager lb = FindObjectOfType<PanelWarLobbyManager>();
		lb.OnButtonCasualPressed();
	}
}
