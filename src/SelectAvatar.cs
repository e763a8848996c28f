using UnityEngine;

/// <summary>
/// An avatar button of the profile panel; its frame shows the avatar in use.
/// </summary>
public class SelectAvatar : MonoBehaviour
{
	public string avatarName;
	public SetSelectedAvatar setSelected;
	public GameObject frame;

	public void frameOn()
	{
		setSelected.Frame(this);
	}

	void OnClick()
	{
		setSelected.Select(this);
	}
}
