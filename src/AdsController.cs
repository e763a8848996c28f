using Lanes;
using ServiceMessages;
using UnityEngine;

/// <summary>
/// Video adverts. No advert network is reached from here: no advert is ever loaded, so none is available or playing
/// unless advertLoaded is set. A watched advert makes its sponsored hero ready to equip on the server.
/// </summary>
public class AdsController : MonoBehaviour
{
	public static AdsController instance;

	public static bool IsPlaying { get; private set; }

	/// <summary>The sponsored hero whose advert was watched last.</summary>
	public string heroName;

	public bool advertLoaded;

	void Awake()
	{
		instance = this;
	}

	public bool isAdvertAvailable()
	{
		return advertLoaded;
	}

	/// <summary>
	/// Plays the advert for the sponsored hero of player userId; with no advert it reports no video and nothing else
	/// happens. Once watched, the server makes the hero ready to equip and the reloaded profile brings VIDEO_AD_WATCHED.
	/// </summary>
	public void PlayAd(string userId, string heroName)
	{
		if (!isAdvertAvailable())
		{
			Debug.Log("AdsController: no video for " + userId + " / " + heroName);
			return;
		}
		advertLoaded = false;
		this.heroName = heroName;
		ClientSession.instance.Send(Model.Sponsored.IS_READY_TO_EQUIP, heroName);
		ClientSession.instance.OnMessage += ProfileLoaded;
		ClientSession.instance.Send("ProfileRequest");
	}

	void ProfileLoaded(Message m)
	{
		if (m.Type == "ProfileLoaded")
		{
			ClientSession.instance.OnMessage -= ProfileLoaded;
			Messenger.Broadcast(MessengerEventsEnum.VIDEO_AD_WATCHED);
		}
	}
}
