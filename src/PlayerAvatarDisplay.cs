using UnityEngine;

/// <summary>
/// A player's avatar shown by name (AvatarManager) on the sprite or texture below this object.
/// </summary>
public class PlayerAvatarDisplay : MonoBehaviour
{
	/// <summary>
	/// Shows avatarName, or hides the display when show is false.
	/// </summary>
	public void SetAvatarName(string avatarName, bool show)
	{
		gameObject.SetActive(show);
		if (show)
			AvatarManager.Instance.Show(gameObject, avatarName);
	}
}
