/*
 * Holds the friend profiles added for one rank badge and shows them in one of five prebuilt
 * layouts, chosen by how many friends there are. showFriends activates the layout for that count.
 * renderFriendsInfo then writes the first friend's name and hands the whole list to that layout's
 * AnimationFriendsLogic. rotatePics moves the first friend to the end and renders again, so
 * repeated calls cycle through the names.
 */
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class AnimationFriendsController : MonoBehaviour
{
	public UILabel friendname;
	public GameObject friend1;
	public GameObject friend2;
	public GameObject friend3;
	public GameObject friend4;
	public GameObject friend5;
	GameObject container;
    private List<PublicProfile> friendsList = new List<PublicProfile>();

	public void addFriend(PublicProfile Friend)
	{
		friendsList.Add(Friend);
	}
	
	public bool hasFriends()
	{
		return friendsList.Count != 0;
	}
	
	public void showFriends()
	{
		friend1.SetActive(false);
		friend2.SetActive(false);
		friend3.SetActive(false);
		friend4.SetActive(false);
		friend5.SetActive(false);
		// A count of five or more uses the fifth layout.
		switch(friendsList.Count)
		{
		case 0:
			container = null;
			break;
		case 1:
			container = friend1;
			break;
		case 2:
			container = friend2;
			break;
		case 3:
			container = friend3;
			break;
		case 4:
			container = friend4;
			break;
		default:
			container = friend5;
			break;
		}
		// With no friends, every layout stays hidden and nothing is rendered.
		if(container == null) return;
		container.SetActive(true);
		renderFriendsInfo(friendsList);
	}
	
	void renderFriendsInfo(List<PublicProfile> friendsList)
	{
		// The list is non-empty here, because showFriends returns before rendering when the count
		// is zero.
		friendname.text = friendsList[0].username;
		container.GetComponent<AnimationFriendsLogic>().showFriendList(friendsList);
	}
	
	void OnClick()
	{
		PlayTweens.ResetAndPlay(container, 5);
	}

	public void rotatePics()
	{
		PlayTweens.ResetTweens(container, 5);
		PublicProfile profile = friendsList[0];
		// Rotation example: [A, B, C] becomes [B, C, A], so B's name is shown next.
		friendsList.RemoveAt(0);
		friendsList.Add(profile);

		renderFriendsInfo(friendsList);
	}
	
	void OnDisable()
	{
		// The list is emptied on disable, so friends must be added again after the object is
		// re-enabled.
		friendsList.Clear();
	}
}
