/*
 * One row of a scrolling ranking list driven by TopRanking. A slot is either cleared, with ranking
 * -1 and the loading indicator on, or holds an entry set through InitWithProfile, and Clear resets
 * it so it can be reused. While it holds an entry, Update checks each frame whether its widget is
 * visible in the controller's scroll panel and reports OnHidden when it goes from visible to
 * hidden. A click on another player's row asks the server whether that player is a friend and
 * opens the profile panel with the reply; the player's own row follows the controller's
 * playerRankVariation.
 */
using Lanes;
using ServiceMessages;
using UnityEngine;

public class RankingSlot : MonoBehaviour
{
    public FillProfileFields profile;

    public UILabel position;

    public UILabel prevPosition;

    public GameObject highlight;

    public GameObject loading;

    public GameObject[] hideOnLoading;

    public UIButton button;

    public GameObject rankUp;

    public GameObject rankSame;

    public GameObject rankDown;

    /// <summary>
    /// Visibility seen in the previous frame, so only the change from visible to hidden is
    /// reported.
    /// </summary>
    private bool prevVisible = false;

    [HideInInspector]
    internal UIWidget widget;

    [HideInInspector]
    internal TopRanking mainController;

    [HideInInspector]
    internal long ranking;

    private PublicProfile publicProfile;

    /// <summary>
    /// Clear sets ranking to -1, which marks the slot as holding no entry.
    /// </summary>
    public bool Cleared { get { return ranking < 0; } }

    internal bool Visible
    {
        get
        {
            return mainController != null && mainController.scroll.panel.IsVisible(widget);
        }
    }

    void Awake()
    {
        // Uses the widget on this object, or else the first one among its children, inactive ones
        // included.
        widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(true);
        // A new slot starts cleared, showing only the loading indicator until an entry arrives.
        Clear();
    }

    void Update()
    {
        if (ranking >= 0 && mainController)
        {
            var visible = Visible;
            if (prevVisible && !visible)
            {
                // Reports the entry's ranking, not the slot, since the same slot may later hold
                // another entry.
                mainController.OnHidden(ranking);
            }
            prevVisible = visible;
        }
    }

    /// <summary>
    /// mainController must be set before this call whenever a button is assigned, because its
    /// handler is removed below.
    /// </summary>
    internal void InitWithProfile(RankingEntry entry, bool isPlayer)
    {
        publicProfile = entry.pub;
        ranking = entry.ranking;
        foreach (var v in hideOnLoading)
        {
            v.SetActive(true);
        }
        if (loading)
        {
            loading.SetActive(false);
        }
        if (profile)
        {
            profile.UpdateProfile(entry.pub);
        }
        if (position)
        {
            position.text = entry.ranking.ToString();
        }
        if (prevPosition)
        {
            // The second label shows where this entry stood last season.
            prevPosition.text = entry.last_season_ranking.ToString();
        }
        if (highlight)
        {
            highlight.SetActive(isPlayer);
        }
        if (button)
        {
            // A recycled slot drops the click of the entry it held before.
            EventDelegate.Remove(button.onClick, GoToProfile);
            EventDelegate.Remove(button.onClick, mainController.GoToPlayerRanks);
        }
        if (isPlayer)
        {
            // Any variation other than GoToPlayerRanks leaves the player's own row unclickable.
            switch (mainController.playerRankVariation)
            {
                default:
                    if (button)
                    {
                        button.isEnabled = false;
                    }
                    break;

                case TopRanking.PlayerRankVariation.GoToPlayerRanks:
                    if (button)
                    {
                        button.isEnabled = true;
                        EventDelegate.Add(button.onClick, mainController.GoToPlayerRanks);
                    }
                    break;
            }
        }
        else
        {
            if (button)
            {
                button.isEnabled = true;
                EventDelegate.Add(button.onClick, GoToProfile);
            }
        }
    }

    internal void Clear()
    {
        ranking = -1;
        prevVisible = false;
        foreach (var v in hideOnLoading)
        {
            v.SetActive(false);
        }
        if (button)
        {
            button.isEnabled = false;
        }
        if (profile)
        {
            profile.Clear();
        }
        if (position)
        {
            position.text = string.Empty;
        }
        if (highlight)
        {
            highlight.SetActive(false);
        }
        if(rankUp)
        {
            rankUp.SetActive(false);
        }
        if(rankSame)
        {
            rankSame.SetActive(false);
        }
        if(rankDown)
        {
            rankDown.SetActive(false);
        }
        if (loading)
        {
            loading.SetActive(true);
        }
    }

    public void GoToProfile()
    {
        // The reply arrives as a separate message, handled by OnIsFriendGoToProfile.
        Lanes.ClientSession.instance.Send("FriendsIsFriend", publicProfile.id);
        Lanes.ClientSession.instance.OnMessage += OnIsFriendGoToProfile;
    }

    private void OnIsFriendGoToProfile(Message m)
    {
        // Other message types pass through untouched; the first FriendsIsFriend reply removes the
        // handler before opening the profile, so later replies do not reopen it.
        if(m.Type == "FriendsIsFriend")
        {
            Lanes.ClientSession.instance.OnMessage -= OnIsFriendGoToProfile;
            mainController.panelProfile.SetActive(true);
            FriendProfileManager manager = mainController.panelProfile.GetComponent<FriendProfileManager>();
            // The reply's first value tells the profile panel whether the player is a friend.
            manager.InitWithProfile(publicProfile, m.GetBoolean(0));
        }
    }
}
