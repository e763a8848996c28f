using Lanes;
using UnityEngine;

/// <summary>
/// The player's own profile panel: the avatar shown, picked among the heroes whose avatar the player owns, and the
/// country flag marked. The avatar is the public profile's (pub.avatar, kept by the server through ProfileSetAvatar);
/// the profile holds no flag, so the flag picked lives only here.
/// </summary>
public class UserProfileController : MonoBehaviour
{
	public static UserProfileController Instance { get; private set; }

	public UserAvatar avatar;

	public string FlagId = string.Empty;

	private GameObject currentFlagMarker;

	/// <summary>Marks the current flag's button, unmarking the one before.</summary>
	public GameObject CurrentFlagMarker
	{
		set
		{
			if (currentFlagMarker != null)
				currentFlagMarker.SetActive(false);
			currentFlagMarker = value;
			currentFlagMarker.SetActive(true);
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void OnEnable()
	{
		avatar.Show();
	}

	/// <summary>
	/// The player's avatar becomes avatarName, here and on the server.
	/// </summary>
	public void SetAvatar(string avatarName)
	{
		PlayerProfile.Instance.data.pub.avatar = avatarName;
		ClientSession.instance.Send("ProfileSetAvatar", avatarName);
		avatar.Show();
	}
}

/// <summary>
/// The player's avatar on the profile panel.
/// </summary>
public class UserAvatar : MonoBehaviour
{
	public UISprite sprite;
	public UITexture texture;

	public string AvatarName { get { return PlayerProfile.Instance.data.pub.avatar; } }

	public void Show()
	{
		AvatarManager.Instance.Show(sprite, null, texture, AvatarName);
	}
}
