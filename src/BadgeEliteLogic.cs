/*
 * Badge that the panel uses for rank 0. Initialize hides the friends area and the selection
 * marker, then spawns one friend-animation child whose controller collects friends through
 * addFriend. showFriends reveals the friends area only if at least one friend was added. A click
 * broadcasts the badge's rank so the panel can centre on it, and reset returns the flag's tweens
 * and transform to their starting state.
 */
using UnityEngine;
using ServiceMessages;

public class BadgeEliteLogic : MonoBehaviour {

    public UILabel label;
    int _rank;
    public GameObject friends_grid;
    public GameObject friends_prefab;
    GameObject friend;
    public GameObject myRankSelection;
    public GameObject flag;

    public bool isSelected  {
        get { return _isSelected; }
        set { _isSelected = value; }
    }

    bool _isSelected;

    public void Initialize(int pos)
    {
        friends_grid.SetActive(false);
        myRankSelection.SetActive(false);
        _rank = pos;
        // OnDisable destroys this child, so Initialize must run again after a re-enable before
        // addFriend or showFriends are called.
        friend = NGUITools.AddChild(friends_grid, friends_prefab);
    }
    
    void OnDisable()
    {
        Destroy(friend);
    }
    
    public void addFriend(PublicProfile friendprofile)
    {
        friend.GetComponent<AnimationFriendsController>().addFriend(friendprofile);
    }
    
    public void showFriends()
    {
        friends_grid.SetActive(friend.GetComponent<AnimationFriendsController>().hasFriends());
        friend.GetComponent<AnimationFriendsController>().showFriends();
    }
    
    public int rank()
    {
        return _rank;
    }
    
    public void setAsMyRank()
    {
        myRankSelection.SetActive(true);
    }

    public void setSelected()
    {
        isSelected = true;
    }

    public void setUnselected()
    {
        isSelected = false;
    }

    public void reset()
    {
        // Rewinds both tween groups that the panel plays on the centred badge: 28 when scrolling
        // starts and 29 when it stops.
        PlayTweens.ResetTweens(flag, 29);
        PlayTweens.ResetTweens(flag, 28);
        flag.transform.localPosition = new Vector3(0, 0, 0);
        flag.transform.localScale = new Vector3(1, 1, 1);
    }

    void OnClick()
    {
        Messenger<int>.Broadcast(MessengerEventsEnum.CENTER_BADGE_RANKING, rank());
    }
}
