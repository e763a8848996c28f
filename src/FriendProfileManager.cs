using ServiceMessages;
using UnityEngine;

/// <summary>
/// Another player's profile panel, opened from a ranking row: the profile, and the friend request
/// button unless the player is already a friend.
/// </summary>
public class FriendProfileManager : MonoBehaviour
{
    public FillProfileFields profile;

    public AddFriend addFriend;

    public void InitWithProfile(PublicProfile pub, bool isFriend)
    {
        profile.UpdateProfile(pub);
        addFriend.gameObject.SetActive(!isFriend);
        if (!isFriend)
            addFriend.SetFriend(pub.id, "ranking");
    }
}
