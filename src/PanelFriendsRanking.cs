/*
 * Horizontal scrolling panel of rank badges. It holds one BadgeLogic per rank, from the highest
 * reward index down to 1, followed by the elite badge for rank 0, so list index and rank run in
 * opposite directions. On enable it builds the badges, lights the stars the player has earned,
 * centres on the player after a short delay and places friends on their rank badges;
 * FRIENDS_REFRESH repeats the friend placement. Scroll start and stop callbacks swap tweens on the
 * rewards panel, the selection marker and the centred badge. A repeating coroutine resets badges
 * that are no longer centred.
 */
#pragma warning disable 168
#pragma warning disable 219
using System.Collections;
using UnityEngine;
using System;

public class PanelFriendsRanking : MonoBehaviour
{
    public GameObject grid;
    public GameObject scrollView;

    public GameObject badge_prefab;
    public GameObject badge_elite_prefab;
    public GameObject rank_selected;
    public GameObject rewards;
    int currentRank;
    int nStars;
    /// <summary>
    /// The highest rank index; OnEnable overwrites it with the RankStars count minus one.
    /// </summary>
    int nbadges = 25;
    UICenterOnChild centerOnchild;
    GameObject _badgeElite;
    /// <summary>
    /// Ensures only one checkSelected loop is started per enable.
    /// </summary>
    bool checkingSelected;

    System.Collections.Generic.List<GameObject> badges = new System.Collections.Generic.List<GameObject>();

    void OnDisable()
    {
        for (int i = 0; i < badges.Count; ++i)
        {
            // For i below badges.Count, getBadge returns badges[i], so the elite badge is
            // destroyed separately on the next line.
            Destroy(getBadge(i));
        }
        Destroy(_badgeElite);
        badges.Clear();
        checkingSelected = false;
        Messenger<int>.RemoveListener(MessengerEventsEnum.CENTER_BADGE_RANKING, centerBadge);
        Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, onFriendsRefresh);
    }

    void OnEnable()
    {
        centerOnchild = grid.GetComponent<UICenterOnChild>();
        scrollView.GetComponent<UIScrollView>().onStoppedMoving = scrollStopped;
        scrollView.GetComponent<UIScrollView>().onDragStarted = scrollStart;
        badges.Capacity = PlayerProfile.Instance.data.ranking_rewards.Count;
        nbadges = Lanes.Content.RankStars.Count-1;
        NGUITools.DestroyChildren(grid.GetComponent<UIGrid>().transform);
        badges.Clear();

        // The loop runs in reverse so index 0 holds the highest rank. For example, with 26 reward
        // entries, ranks 25 down to 1 occupy indices 0 to 24 and the elite badge follows at index
        // 25.
        for (int i = PlayerProfile.Instance.data.ranking_rewards.Count - 1; i > 0; --i)
        {
            addBadge(badge_prefab, i);
        }

        // The elite badge is added last and is not stored in badges, so it sits at index
        // badges.Count, which getBadge maps to it.
        _badgeElite = NGUITools.AddChild(grid.gameObject, badge_elite_prefab);
        _badgeElite.GetComponent<BadgeEliteLogic>().Initialize(0);

        // Sorting None keeps insertion order, so a badge's grid position matches its list index.
        grid.GetComponent<UIGrid>().sorting = UIGrid.Sorting.None;
        grid.GetComponent<UIGrid>().repositionNow = true;
        centerOnchild.springStrength = 10.0f;
        // This starts as a list index. For example, with nbadges 25 and player rank 3 it is 22,
        // the badge named "Badge3". It matches the build order only when RankStars and
        // ranking_rewards have the same count. scrollStopped later overwrites it with the value
        // from getCenteredBadged.
        currentRank = nbadges - PlayerProfile.Instance.data.pub.rank;
        nStars = PlayerProfile.Instance.data.stars;
        validateBadges();
        StartCoroutine(SetInitialPosition());
        // Called directly as well as registered, so friends that are already loaded appear without
        // waiting for a refresh.
        onFriendsRefresh();

        Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, onFriendsRefresh);
        Messenger<int>.AddListener(MessengerEventsEnum.CENTER_BADGE_RANKING, centerBadge);
    }

    void addBadge(GameObject prefab, int pos)
    {
        int stars = Lanes.Content.RankStars[pos.ToString()].stars;
        GameObject badge = NGUITools.AddChild(grid.gameObject, prefab);
        badge.GetComponent<BadgeLogic>().Initialize(pos, stars, PlayerProfile.Instance);
        badge.name = "Badge" + pos.ToString();
        badges.Add(badge);
    }

    void validateBadges()
    {
        foreach (GameObject badge in badges)
        {
            // Badges with a rank number greater than the player's get all stars, and the player's
            // own badge gets nStars. Smaller numbers stay empty, and the elite badge is never
            // starred here.
            if (badge.GetComponent<BadgeLogic>().rank() > PlayerProfile.Instance.data.pub.rank)
            {
                badge.GetComponent<BadgeLogic>().activateAll();
            }
            if (badge.GetComponent<BadgeLogic>().rank() == PlayerProfile.Instance.data.pub.rank)
            {
                badge.GetComponent<BadgeLogic>().activateStars(nStars);
            }
        }
    }

    IEnumerator SetInitialPosition()
    {
        yield return new WaitForSeconds(0.1f);
        centerOnchild.onFinished = scrollStopped;
        centerOnchild.CenterOn(getBadge(currentRank).transform);
        
        GameObject badge = getBadge(currentRank);
        // getBadge returns the elite badge when the index equals badges.Count, which is the case
        // for player rank 0.
        if (badge == _badgeElite)
        {
            badge.GetComponent<BadgeEliteLogic>().setAsMyRank();
        } 
        else
        {
            badge.GetComponent<BadgeLogic>().setAsMyRank();
        }
    }

    /// <summary>
    /// Rechecks every 0.4s, resetting selected badges other than the centred one, and restarts
    /// itself without end; scrollStart starts it once while the panel is enabled.
    /// </summary>
    IEnumerator checkSelected()
    {
        yield return new WaitForSeconds(0.4f);
        int current = getCenteredBadged();
        foreach (GameObject badge in badges)
        {
            
            if (badge.GetComponent<BadgeLogic>().rank() == current)
            {
                continue;
            }
            else if (badge.GetComponent<BadgeLogic>().isSelected)
            {
                badge.GetComponent<BadgeLogic>().reset();
            }
        }
        StartCoroutine(checkSelected());
    }

    void centerBadge(int rank)
    {
        // If that rank is already centred, no tweens play and the view does not move.
        if (getCenteredBadged() == rank)
        {
            return;
        }
        
        scrollStart();

        // Converts a rank to a list index. For example, with a RankStars count of 26, rank 10 maps
        // to index 15.
        int pos = Lanes.Content.RankStars.Count - rank - 1;
        centerOnchild.CenterOn(getBadge(pos).transform);
    }

    void scrollStopped()
    {
        currentRank = getCenteredBadged();
        rewards.GetComponent<RankingReward>().show(currentRank, PlayerProfile.Instance);
        PlayTweens.ResetAndPlay(rewards, 23);
        PlayTweens.ResetAndPlay(rank_selected, 29);
        // nbadges minus the centred rank gives its list index; for example, 25 minus 10 is 15.
        PlayTweens.ResetAndPlay(getBadge(nbadges - currentRank), 29);
    }

    void scrollStart()
    {
        if (!checkingSelected)
        {
            checkingSelected = true;
            StartCoroutine(checkSelected());
        }
        PlayTweens.ResetAndPlayReverse(rewards, 23);
        PlayTweens.ResetAndPlayReverse(rank_selected, 29);
        PlayTweens.ResetAndPlay(getBadge(nbadges - currentRank), 28);
    }

    int getCenteredBadged()
    {
        float distance = grid.GetComponent<UIGrid>().cellWidth;
        // grid_width is minus half the span of the grid. The result maps the clip offset to a
        // rank. For example, with cellWidth 200 and nbadges 25, grid_width is -2500: a clip x of
        // -2500 gives 0 + 25 = 25, and a clip x of 2500 gives -25 + 25 = 0. The cast truncates
        // toward zero.
        float grid_width = -((nbadges) * distance) / 2 ;
        float clipping = scrollView.GetComponent<UIPanel>().clipOffset.x;
        return (int)((grid_width - clipping)/distance) + nbadges;
    }

    void onFriendsRefresh()
    {
        if (FriendsManager.Instance.FriendsLoaded)
        {
            var friends = FriendsManager.Instance.Friends;
            foreach (var friend in friends)
            {
                setPlayerInRank(friend.rank, friend);
            }
            foreach(GameObject badge in badges){
                badge.GetComponent<BadgeLogic>().showFriends();
            }
            _badgeElite.GetComponent<BadgeEliteLogic>().showFriends();
        }
    }

    void setPlayerInRank(int rank, ServiceMessages.PublicProfile player)
    {
		// Rank 0 maps to index nbadges. That index returns the elite badge only when it equals
		// badges.Count, which is why that branch reads BadgeEliteLogic.
		if(rank == 0)
		{         
			getBadge(Lanes.Content.RankStars.Count - rank - 1).GetComponent<BadgeEliteLogic>().addFriend(player);
		}
		else
		{
			getBadge(Lanes.Content.RankStars.Count - rank - 1).GetComponent<BadgeLogic>().addFriend(player);
		}
    }

    GameObject getBadge(int rank)
    {
        // The index one past the list is the elite badge.
        if (rank == badges.Count)
        {
            return _badgeElite;
        }

        return badges[rank];
    }
}
