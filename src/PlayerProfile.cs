using UnityEngine;
using Lanes;
using ServiceMessages;

/// <summary>
/// The player's profile as the lobby last sent it (ProfileLoaded). Scene singleton: the last one awoken is
/// Instance. Each ProfileLoaded is read into data and broadcasts PROFILE_LOADED. A session taking over the logged-in
/// client (GameFlow loaded again) broadcasts SESSION_REFRESH, on which the profile is asked for again.
/// </summary>
public class PlayerProfile : MonoBehaviour
{
	public static PlayerProfile Instance { get; private set; }

	public PlayerProfileData data;

	private ClientSession session;

	void Awake()
	{
		Instance = this;
		Messenger.AddListener(MessengerEventsEnum.SESSION_REFRESH, Refresh);
	}

	void Start()
	{
		session = ClientSession.instance;
		session.OnMessage += OnMessage;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.SESSION_REFRESH, Refresh);
		if (session != null)
			session.OnMessage -= OnMessage;
	}

	private void OnMessage(Message m)
	{
		if (m.Type == "ProfileLoaded")
		{
			// Read into the profile already held: the screens keep the object they were given.
			PlayerProfileData loaded = data ?? new PlayerProfileData();
			loaded.ParseFromMessage(m);
			data = loaded;
			Messenger.Broadcast(MessengerEventsEnum.PROFILE_LOADED);
		}
	}

	/// <summary>
	/// Asks the lobby for the profile again; the answer arrives as ProfileLoaded.
	/// </summary>
	public void Refresh()
	{
		ClientSession.instance.Send("ProfileRequest");
	}

	/// <summary>
	/// Sends the profile changed here (e.g. completed tutorials) to the lobby, which keeps it.
	/// </summary>
	public void Save()
	{
		Message m = Message.Create("ProfileSave");
		data.Serialize(m);
		ClientSession.instance.Send(m);
	}

	/// <summary>
	/// Save, then has the lobby write the profile to its storage.
	/// </summary>
	public void SaveAll()
	{
		Save();
		ClientSession.instance.Send("ProfileFlush");
	}
}
