/*
 * Loads the Resources path sent with the chosen message into this object's UITexture; the listener
 * is keyed by the message value as set at Awake.
 */
using UnityEngine;

public class Hud_SetUITextureOnMessage : MonoBehaviour
{
	public MessengerEventsEnum message;
	UITexture texture;

	void Awake()
	{
		Messenger<string>.AddListener(message, SetTextureEventCallback);
		texture = GetComponent<UITexture>();   
	}

	void SetTextureEventCallback(string newTexture)
	{
		texture.mainTexture = Resources.Load (newTexture) as Texture;
	}

	void OnDestroy()
	{
		Messenger<string>.RemoveListener(message, SetTextureEventCallback);
	}
}
