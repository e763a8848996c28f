using UnityEngine;

/// <summary>
/// The avatar buttons' selection: one framed button, the avatar the player uses.
/// </summary>
public class SetSelectedAvatar : MonoBehaviour
{
	private SelectAvatar selected;

	public void Frame(SelectAvatar button)
	{
		if (selected != null)
			selected.frame.SetActive(false);
		selected = button;
		button.frame.SetActive(true);
	}

	public void Select(SelectAvatar button)
	{
		Frame(button);
		UserProfileController.Instance.SetAvatar(button.avatarName);
	}
}
