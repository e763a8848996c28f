/*
 * Badge for one non-elite rank in the friends ranking panel. It shows the rank number, a row of
 * star slots, the friends at that rank, and a notification when that rank's reward is unlocked but
 * not yet claimed. Initialize must run first, because it stores the profile, rebuilds the star
 * children and spawns the friend-animation child that addFriend and showFriends use. The panel
 * then lights stars with activateAll or activateStars. While the badge is enabled, the
 * notification is re-evaluated each time the gacha box counter event fires.
 */
using UnityEngine;
using System.Collections.Generic;
using ServiceMessages;

public class BadgeLogic : MonoBehaviour {

    public UILabel label;
    public UIGrid grid;
    public GameObject badge_star_prefab;
    int _rank;
    int maxStars;
    public GameObject friends_grid;
    public GameObject friends_prefab;
    GameObject friend;
    public GameObject myRankSelection;
    public GameObject flag;
    public GameObject notification;
    /// <summary>
    /// Kept so that updateNotification can read the reward state for this badge's rank.
    /// </summary>
    PlayerProfile profile;

    public bool isSelected
    {
        get { return _isSelected; }
        set { _isSelected = value; }
    }
 
    bool _isSelected;

	public void Initialize(int pos, int stars, PlayerProfile profile)
    {
        this.profile = profile;
        friends_grid.SetActive(false);
		myRankSelection.SetActive(false);
        // Clearing the list and destroying the old grid children means re-initialising leaves
        // exactly stars star objects.
        starsList.Clear();
        maxStars = stars;
        _rank = pos;
        label.text = pos.ToString();
        NGUITools.DestroyChildren(grid.transform);
        for (int i = 0; i < maxStars; ++i)
        {
            GameObject star = NGUITools.AddChild(grid.gameObject, badge_star_prefab);
            starsList.Add(star);
        }
        friend = NGUITools.AddChild(friends_grid, friends_prefab);
        updateNotification();
    }

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
    }
    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER, updateNotification);
        // Star references are dropped and the friend child is destroyed, so Initialize must run
        // again after a re-enable.
        starsList.Clear();
        Destroy(friend);
    }

    void updateNotification()
    {
        // ranking_rewards is indexed by rank, so every rank that has a badge needs an entry there.
        notification.SetActive(profile.data.ranking_rewards[_rank].unlocked && (!profile.data.ranking_rewards[_rank].claimed));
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
		// The rank label turns opaque white on the player's own badge.
		label.color = new Color (1,1,1,1);
    }

    public void activateAll()
    {
        foreach (GameObject star in starsList)
        {
            // A star counts as lit when its child named "won" is active.
            star.GetChildByName("won").gameObject.SetActive(true);    
        }
    }

    public void activateStars(int nstars)
    {
        // Asking for more stars than exist lights none at all. For example, with 3 slots and
        // nstars 4, nothing changes.
        if (nstars > starsList.Count)
        {
            return;
        }

        for (int i = 0; i < nstars; ++i)
        {
            starsList[i].GetChildByName("won").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Star objects in grid order, filled by Initialize and used by both activate methods.
    /// </summary>
    List<GameObject> starsList = new List<GameObject>();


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
