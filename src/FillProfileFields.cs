using ServiceMessages;
using UnityEngine;

/// <summary>
/// Shows a public profile's name, rank and avatar in a row or panel; Clear empties them.
/// </summary>
public class FillProfileFields : MonoBehaviour
{
    public UILabel username;

    public UILabel rank;

    public GameObject avatar;

    public void UpdateProfile(PublicProfile profile)
    {
        if (username)
            username.text = profile.username;
        if (rank)
            rank.text = profile.rank.ToString();
        if (avatar && AvatarManager.Instance)
            AvatarManager.Instance.Show(avatar, profile.avatar);
    }

    public void Clear()
    {
        if (username)
            username.text = string.Empty;
        if (rank)
            rank.text = string.Empty;
    }
}
