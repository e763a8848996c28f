using UnityEngine;

/// <summary>
/// A flag button of the profile panel: a click makes its flag the player's and marks it.
/// </summary>
public class SetFlag : MonoBehaviour
{
	public UserProfileController userProfileController;
	public string id;
	public GameObject flagMarker;

	void OnClick()
	{
		userProfileController.FlagId = id;
		userProfileController.CurrentFlagMarker = flagMarker;
	}
}
