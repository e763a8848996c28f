using UnityEngine;

/// <summary>
/// The player's social login (Facebook). No social network is reached from here, so the player stays
/// logged out and no login is ever in progress. Like the other managers of GameFlow, it lives on through every scene.
/// </summary>
public class SocialManager : MonoBehaviour
{
	public static SocialManager Instance { get; private set; }
	public static bool LoginInProgress { get; private set; }

	public bool IsFacebookLoggedIn { get; private set; }

	void Awake()
	{
		// The first instance lives on; the copy a reloaded GameFlow makes goes.
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// A purchase is reported to Facebook only for a logged-in player.
	/// </summary>
	public void FacebookTrackPurchase(float amount, string currency)
	{
		if (IsFacebookLoggedIn)
			Debug.Log("SocialManager.FacebookTrackPurchase : " + amount + " " + currency);
	}

	/// <summary>
	/// No social network to log in to: the player stays logged out.
	/// </summary>
	public void FacebookLogin()
	{
		Debug.Log("SocialManager.FacebookLogin : no social network");
	}

	/// <summary>
	/// The logged-in player's Facebook friends (a list of dictionaries with an "id"); none without a social network.
	/// </summary>
	public void FacebookGetFriends(System.Action<object> onFriends)
	{
		onFriends(new System.Collections.Generic.List<object>());
	}

	public void FacebookSendInvites()
	{
		Debug.Log("SocialManager.FacebookSendInvites : no social network");
	}
}
