/*
 * Builds one avatar selection button per unit in the player profile whenever the object is
 * enabled, then scrolls the view toward the current avatar. A unit counts as available when a
 * claimed achievement rewards an avatar name ending in that unit's name. Available units get the
 * colour atlas and an enabled button, the rest the black-and-white atlas and a disabled button.
 * Buttons are kept by name in a pool, so later enables reuse them instead of adding new children.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ServiceMessages;

using InGame.Utils;

public class FillAvatarSelectors : MonoBehaviour
{
	public GameObject avatarButtonPrefab;
	public UIScrollView scrollView;
	public SetSelectedAvatar setSelectedAvatar;
	public int childDepth;

	public UIAtlas atlasBW;
	public UIAtlas atlasColor;

	private List<GameObject> cardsPool = new List<GameObject>();
	private List<string> availableAvatars = new List<string>();

	private void Awake()
	{
		// Removes any children present at load, so each child from then on is a button created and
		// pooled below.
		NGUITools.DestroyChildren(transform);
    }
	
	void OnEnable ()
	{
		scrollView.ResetPosition (false);

		var userProfileController = UserProfileController.Instance;

		var avatarName = userProfileController.avatar.AvatarName;

		var index = 0;
        var selectedButtonIndex = 0;

		var profileData = PlayerProfile.Instance.data;
        availableAvatars.Clear();
        foreach (var a in profileData.achievements)
        {
            if (a.claimed)
            {
                var avatar = Lanes.Content.Achievements[a.id.ToString()].reward.avatar;
                if (avatar != string.Empty)
                {
                    availableAvatars.Add(avatar);
                }
            }
        }

        foreach (var data in profileData.units)
		{
			GameObject button = null;
			SelectAvatar selectButton;

            //Check if button from pool is reusable
			button = cardsPool.Find(delegate (GameObject u) { return u.name == "avatarSelect_" + data.name; });
			if (button == null)
			{
				button = NGUITools.AddChild(gameObject, avatarButtonPrefab);
				button.name = "avatarSelect_" + data.name;
				NGUITools.AdjustDepth (button, childDepth);
				cardsPool.Add(button);
			}else{
                button.transform.parent = gameObject.transform;
            }

            var unit = Model.Unit.FindUnit(data.name, profileData, false);
            var avatar = button.GetChildByName("sprite_avatar_circle").GetComponent<UISprite>();
            avatar.spriteName = unit.name + "_avatar_long";
            // Matching is by suffix only, so any claimed reward avatar whose name ends with the
            // unit's name makes that unit available.
            var available = availableAvatars.Exists(e => e.EndsWith(unit.name));
            avatar.atlas = available ? atlasColor : atlasBW;

			var buttonObj = button.GetComponent<UIButton>();
			buttonObj.isEnabled = available;

            selectButton = button.GetComponent<SelectAvatar>();
			selectButton.avatarName = unit.name;
			selectButton.setSelected = setSelectedAvatar;

			var buttonDrag = button.GetComponent<UIDragScrollView>();
			buttonDrag.scrollView = scrollView;

			if (avatarName == selectButton.avatarName)
			{
				selectButton.frameOn ();
                selectedButtonIndex = index;
			}

			index ++;
		}

		var grid = GetComponent<UIGrid>();
		grid.repositionNow = true;

        //position select on selected avatar
        scrollView.SetDragAmount(0.0f, 0.0f, true);
        scrollView.RestrictWithinBounds(true);

		// Integer division turns the item index into a row, e.g. index 9 with 4 per line is row 2.
		// The move is two rows less than that row, so rows 0 and 1 give a negative offset from the
		// zeroed drag position set above.
		selectedButtonIndex = selectedButtonIndex / grid.maxPerLine;
		scrollView.MoveRelative(new Vector3(0.0f, grid.cellHeight * (selectedButtonIndex-2), 0.0f));
	}
}
