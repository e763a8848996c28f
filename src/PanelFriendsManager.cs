/*
 * Builds the friends screen from FriendsManager's friend, blocked and request lists, and drives
 * the gift request, gift collection and confirmation popups from session messages. OnEnable hides
 * the sub-panels, gives the three grids one shared sort, subscribes to refresh, online and session
 * events, rebuilds the rows, and asks the server for gift status, friends' gift status and the
 * received-gift list. Rows are kept in a dictionary keyed by profile id, and OnMessage uses it to
 * find the slot a reply refers to. Friend action answers read the pending friend id from
 * FriendsController, edit FriendsManager's lists and call NotifyRefresh. Update ticks the gift
 * request countdown each frame.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PanelFriendsManager : MonoBehaviour
{
    public GameObject grid_request;
    public GameObject grid_friends;
    public GameObject grid_blocked;

    public GameObject request_label;
    public GameObject friends_label;
    public GameObject blocked_label;

    public GameObject rowPrefab;
    public UIScrollView scrollView;
    public UITable table;

    public GameObject panelFriends;
    public GameObject panelConfirmation;
    public GameObject labelRequestAccepted;
    public GameObject labelFriendRemoved;
    public GameObject labelFriendBlocked;
    public GameObject labelFriendUnblocked;
    public GameObject labelGiftSent;

    public UIButton buttonGiftRequest;
    public UISprite iconGiftRequest;
    public UILabel labelGiftRequest;
    public UILabel labelGiftTimer;

    public GameObject panelGiftsRequest;
    public GameObject panelGiftsCollect;

    /// <summary>
    /// Selects which label the confirmation panel shows; None hides the whole panel.
    /// </summary>
    private enum ConfirmationType
    {
        None,
        RequestAccepted,
        FriendRemoved,
        FriendBlocked,
        FriendUnblocked,
        GiftSent
    };

    /// <summary>
    /// The player's own gift status from the last GiftsStatusAnswer; while it is null, GiftsRefresh
    /// treats the player as having no open request.
    /// </summary>
    private ServiceMessages.GiftStatus giftStatus;
    /// <summary>
    /// Held from GiftsListAnswer until CheckGiftsReceived shows it, so a list that arrives while
    /// the panel is inactive is shown on the next OnEnable.
    /// </summary>
    private ServiceMessages.GiftReceivedList receivedGifts;

    /// <summary>
    /// Sizes of the lists last read by OnUpdateList; UpdateLabels shows each section header only
    /// when its count is non-zero.
    /// </summary>
    private int n_friends;
    private int n_blocked;
    private int n_requests;

    /// <summary>
    /// Makes Initialize subscribe only once across repeated enables, and lets OnDestroy unsubscribe
    /// only after a subscription happened.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// giftRequestEnabled marks an open gift request; giftRequestTimerEnabled stays true only while
    /// the countdown to giftRequestEndTime is still running for GiftsUpdate.
    /// </summary>
    bool giftRequestEnabled;
    bool giftRequestTimerEnabled;
    DateTime giftRequestEndTime;

    /// <summary>
    /// One slot per profile id across all three grids; an id gets a row only once, so a profile in
    /// two lists appears only in the first grid built.
    /// </summary>
    Dictionary<string, FriendSlot> rows = new Dictionary<string, FriendSlot>();

    /// <summary>
    /// Runs the gift request countdown every frame while the component is enabled.
    /// </summary>
    void Update()
    {
        GiftsUpdate();
    }

    /// <summary>
    /// The order matters: the UI is reset, the sort hooks and subscriptions are set up, and then
    /// the rows are rebuilt. GiftsRefresh redraws from any giftStatus kept from an earlier answer,
    /// and CheckGiftsReceived shows gifts that arrived while the panel was inactive.
    /// </summary>
    void OnEnable()
    {
        panelFriends.SetActive(false);
        panelGiftsRequest.SetActive(false);
        panelGiftsCollect.SetActive(false);
        ShowConfirmationPopup(ConfirmationType.None);

        // All three grids use onCustomGridSort, so each Reposition orders rows by mode, then
        // online, then busy, then username.
        grid_request.GetComponent<UIGrid>().sorting = UIGrid.Sorting.Custom;
        grid_request.GetComponent<UIGrid>().onCustomSort = onCustomGridSort;
        grid_friends.GetComponent<UIGrid>().sorting = UIGrid.Sorting.Custom;
        grid_friends.GetComponent<UIGrid>().onCustomSort = onCustomGridSort;
        grid_blocked.GetComponent<UIGrid>().sorting = UIGrid.Sorting.Custom;
        grid_blocked.GetComponent<UIGrid>().onCustomSort = onCustomGridSort;

        Initialize();
        GiftsRefresh();
        FriendsRefresh();
        CheckGiftsReceived();
    }

    void Initialize()
    {
        if (!isInitialized)
        {
            Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
            FriendsManager.Instance.OnlineChanged += OnlineChanged;
            Lanes.ClientSession.instance.OnMessage += OnMessage;
            isInitialized = true;
        }
    }

    void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
            FriendsManager.Instance.OnlineChanged -= OnlineChanged;
            Lanes.ClientSession.instance.OnMessage -= OnMessage;
        }
    }

    /// <summary>
    /// Rebuilds every row from nothing. The dictionary is cleared first so that OnUpdateList's
    /// duplicate check does not skip profiles whose old rows are being destroyed. The three gift
    /// requests go out even when friends are not loaded, and their answers reach this panel through
    /// OnMessage.
    /// </summary>
    void FriendsRefresh()
    {
        rows.Clear();

        NGUITools.DestroyChildren(grid_request.transform);
        NGUITools.DestroyChildren(grid_friends.transform);
        NGUITools.DestroyChildren(grid_blocked.transform);

        request_label.SetActive(false);
        friends_label.SetActive(false);
        blocked_label.SetActive(false);

        if (FriendsManager.Instance.FriendsLoaded)
        {
            // Friends are built first, so a profile also listed as blocked or as a request keeps
            // its Friend row.
            OnUpdateList(FriendsManager.ProfileType.Friend);       
            OnUpdateList(FriendsManager.ProfileType.Blocked);
            OnUpdateList(FriendsManager.ProfileType.Request);

            // Waits until the end of the frame before choosing between the list and the no-friends
            // help panel.
            StartCoroutine(OnPanelUpdated());

            UpdateLabels();
        }

        Lanes.ClientSession.instance.Send("GiftsStatus"); 
        Lanes.ClientSession.instance.Send("GiftsFriendsStatus"); 
        Lanes.ClientSession.instance.Send("GiftsList"); 
    }

    /// <summary>
    /// A busy slot gets no online update, because busy overrides it. Only the friends grid is
    /// repositioned, since the sort compares online and busy state only for Friend-mode rows.
    /// </summary>
    void OnlineChanged()
    {
        foreach (KeyValuePair<string, FriendSlot> item in rows)
        {
            if (FriendsManager.Instance.IsFriendBusy(item.Key))
            {
                item.Value.SetBusy(true);
            }
            else
            {
                item.Value.SetBusy(false);
                item.Value.SetOnline(FriendsManager.Instance.IsFriendOnline(item.Key));
            }
        }
        grid_friends.GetComponent<UIGrid>().Reposition();           
    }

    /// <summary>
    /// An open request is one whose gift_request token id is non-empty. It ends at
    /// last_gift_request plus the GIFT_REQUEST_TIME global, read as seconds. For example, a request
    /// at 10:00 with GIFT_REQUEST_TIME of 3600 ends at 11:00.
    /// </summary>
    void GiftsRefresh()
    {
        giftRequestEnabled = (giftStatus != null) && !string.IsNullOrEmpty(giftStatus.gift_request);
        giftRequestTimerEnabled = giftRequestEnabled;
        if (giftRequestEnabled)
        {
            TimeSpan span = TimeSpan.FromSeconds(Lanes.Content.Parser.Globals.GetInt("GIFT_REQUEST_TIME"));
            giftRequestEndTime = giftStatus.last_gift_request + span;
        }

        // These defaults are overridden below when a request is open.
        labelGiftTimer.gameObject.SetActive(giftRequestEnabled);
        iconGiftRequest.gameObject.SetActive(giftRequestEnabled);

        if (giftRequestEnabled)
        {
            // If a new request is allowed, the button shows; otherwise the token icon and
            // countdown take its place.
            bool requestEnabled = Model.Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now());
        
            buttonGiftRequest.gameObject.SetActive(requestEnabled);
            iconGiftRequest.gameObject.SetActive(!requestEnabled);
            labelGiftTimer.gameObject.SetActive(!requestEnabled);
            iconGiftRequest.spriteName = giftStatus.gift_request + "_token2d";
            // Shows the open request's progress as received/total, for example 2/5.
            labelGiftRequest.text = string.Format("{0}/{1}", giftStatus.gift_request_received, giftStatus.gift_request_total);
        }
        else
        {
            // With no open request, the button is always shown and the token icon is hidden.
            buttonGiftRequest.gameObject.SetActive(true);
            iconGiftRequest.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the countdown reaches zero or less, the button comes back, the timer label hides, and
    /// the flag clears so that nothing more happens until GiftsRefresh starts it again.
    /// </summary>
    void GiftsUpdate()
    {
        if (giftRequestTimerEnabled)
        {
            TimeSpan countDown = giftRequestEndTime - CurrentServerTime.Instance.now();

            if (countDown.TotalSeconds > 0)
            {
                labelGiftTimer.text = DateTimeTools.countDownDHMS(countDown);
            }
            else
            {
                buttonGiftRequest.gameObject.SetActive(true);
                labelGiftTimer.gameObject.SetActive(false);
                giftRequestTimerEnabled = false;
            }
        }
    }

    public void OnGiftRequestClick()
    {
        // The check is repeated at click time, because the button's visibility is only updated on
        // status answers and on timer expiry.
        if (Model.Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now()))
        {
            panelGiftsRequest.SetActive(true);
        }
    }

    public void OnGiftRequested(string tokenId)
    {
        // Passes the local giftStatus to SetRequestGift before sending, then GiftsRefresh redraws
        // from that same object without waiting for the server's answer.
        Model.Gifts.SetRequestGift(Lanes.Content.Parser, PlayerProfile.Instance.data, giftStatus, tokenId, CurrentServerTime.Instance.now());
        Lanes.ClientSession.instance.Send("GiftsRequest", tokenId);
        panelGiftsRequest.SetActive(false);
        GiftsRefresh();
    }

    /// <summary>
    /// Shows a non-empty list, then asks the server to claim the gifts and send the profile again.
    /// The list is dropped in every case, so the same list is never shown twice.
    /// </summary>
    public void CheckGiftsReceived()
    {
        if (receivedGifts != null)
        {
            if (receivedGifts.gifts.Count > 0)
            {
                panelGiftsCollect.GetComponent<PanelGiftsReceived>().GiftList = receivedGifts;
                panelGiftsCollect.SetActive(true);
                Lanes.ClientSession.instance.Send("GiftsClaim");
                Lanes.ClientSession.instance.Send("ProfileRequest");
            }
            receivedGifts = null;
        }   
    }


    void ShowConfirmationPopup(ConfirmationType type)
    {
        if (type == ConfirmationType.None)
        {
            panelConfirmation.SetActive(false);
        }
        else
        {
            panelConfirmation.SetActive(true);
            labelRequestAccepted.SetActive(type == ConfirmationType.RequestAccepted);
            labelFriendRemoved.SetActive(type == ConfirmationType.FriendRemoved);
            labelFriendBlocked.SetActive(type == ConfirmationType.FriendBlocked);
            labelFriendUnblocked.SetActive(type == ConfirmationType.FriendUnblocked);
            labelGiftSent.SetActive(type == ConfirmationType.GiftSent);

            // Invoke calls HideConfirmationPopup by name after three seconds, so that method must
            // keep its name.
            Invoke("HideConfirmationPopup", 3.0f);
        }
    }

    void HideConfirmationPopup()
    {
        ShowConfirmationPopup(ConfirmationType.None);
    }

    /// <summary>
    /// Compares by PanelMode value first. Within Friend mode, online rows come before offline ones,
    /// and among online rows, idle ones come before busy ones. Any remaining tie falls back to the
    /// username. For example, two online friends where only one is busy put the idle one first
    /// whatever their names.
    /// </summary>
    static int onCustomGridSort(Transform t1, Transform t2)
    {
        FriendSlot a = t1.GetComponent<FriendSlot>();
        FriendSlot b = t2.GetComponent<FriendSlot>();

        if (a.CurrentMode < b.CurrentMode)
        {
            return -1;
        }

        if (a.CurrentMode > b.CurrentMode)
        {
            return 1;
        }

        if (a.CurrentMode == FriendSlot.PanelMode.Friend)
        {
            if (a.IsOnline && !b.IsOnline)
            {
                return -1;
            }

            if (!a.IsOnline && b.IsOnline)
            {
                return 1;
            }

            if (a.IsOnline && b.IsOnline)
            {
                if (!a.IsBusy && b.IsBusy)
                {
                    return -1;
                }

                if (a.IsBusy && !b.IsBusy)
                {
                    return 1;
                }
            }
        }

        // string.CompareTo is culture-sensitive, so the username order follows the current
        // culture.
        return a.profile.username.CompareTo(b.profile.username);
    }

    /// <summary>
    /// Does nothing for an empty or unknown id.
    /// </summary>
    public void ShowProcessing(string friendId, bool value = true)
    {
        FriendSlot f = findFriendSlot(friendId);
        if (f)
        {
            f.ShowProcessing(value);
        }
    }

    /// <summary>
    /// True only when a row exists and is in Friend mode; request and blocked rows give false.
    /// </summary>
    public bool IsFriend(string friendId)
    {
        FriendSlot f = findFriendSlot(friendId);
        return f && f.CurrentMode == FriendSlot.PanelMode.Friend;
    }

    /// <summary>
    /// Returns null for a null, empty or unlisted id, so callers have to test the result.
    /// </summary>
    FriendSlot findFriendSlot(string friendId)
    {
        if (!string.IsNullOrEmpty(friendId) && rows.ContainsKey(friendId))
        {
            return rows[friendId].GetComponent<FriendSlot>();
        }

        return null;
    }

    /// <summary>
    /// Picks the grid and source list for the type and records the list's count for UpdateLabels.
    /// It then adds a row, named by profile id, for each profile that has no row yet.
    /// </summary>
    void OnUpdateList(FriendsManager.ProfileType type)
    {
        List<ServiceMessages.PublicProfile> list = null;
        UIGrid grid = null;

        if (type == FriendsManager.ProfileType.Friend)
        {
            grid = grid_friends.GetComponent<UIGrid>();
            list = FriendsManager.Instance.Friends;
            n_friends = list.Count;
        }
        else if (type == FriendsManager.ProfileType.Request)
        {
            grid = grid_request.GetComponent<UIGrid>();
            list = FriendsManager.Instance.Requests;
            n_requests = list.Count;
        }
        else if (type == FriendsManager.ProfileType.Blocked)
        {
            grid = grid_blocked.GetComponent<UIGrid>();
            list = FriendsManager.Instance.Blocked;
            n_blocked = list.Count;
        }
        else
        {
            Debug.LogWarning("PanelFriendsManager.OnUpdateList : unhandled type : " + type); return;
        }
        
        foreach (ServiceMessages.PublicProfile p in list)
        {
            if (findFriendSlot(p.id) == null)
            {                
                GameObject row = NGUITools.AddChild(grid.gameObject, rowPrefab);
                row.name = p.id;
                // Sends drags on a row to the shared scroll view so the list scrolls when rows are
                // dragged.
                row.GetComponent<UIDragScrollView>().scrollView = scrollView;

                FriendSlot friendRow = row.GetComponent<FriendSlot>();
                friendRow.InitWithProfile(p);

                // Only busy state is set here; online state is updated through OnlineChanged.
                if (FriendsManager.Instance.IsFriendBusy(p.id))
                {
                    friendRow.SetBusy(true);
                }

                if (type == FriendsManager.ProfileType.Friend)
                {
                    friendRow.EnableMode(FriendSlot.PanelMode.Friend);
                }

                if (type == FriendsManager.ProfileType.Blocked)
                {
                    friendRow.EnableMode(FriendSlot.PanelMode.Blocked);
                }

                if (type == FriendsManager.ProfileType.Request)
                {
                    friendRow.EnableMode(FriendSlot.PanelMode.FriendRequest);
                }

                // The findFriendSlot check above keeps Add from receiving a duplicate key, which
                // would throw.
                rows.Add(p.id, friendRow);
            }
        }

        grid.Reposition();
    }

    IEnumerator OnPanelUpdated()
    {
        yield return new WaitForEndOfFrame();

        // rows.Count covers all three lists, so a player with only requests or blocked users still
        // sees the list panel.
        panelFriends.SetActive(rows.Count > 0);

        string action = rows.Count > 0 ? "disable_panel" : "show_nofriends";
        Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
    }

    /// <summary>
    /// Handles session replies. Types not listed return early without UpdateLabels, and handled
    /// ones refresh the section headers afterwards. Friend action answers depend on
    /// FriendsController.RequestFriendId holding the id of the action in flight, and they clear it.
    /// </summary>
    private void OnMessage(ServiceMessages.Message m)
    {
        Debug.Log("PanelFriendsManager.OnMessage : m.Type=" + m.Type);
        
        switch (m.Type)
        {
            case "FriendsRequestAnswer":
                {
                    if (m.GetBoolean(0))
                    {
                        Debug.Log("PanelFriendsManager.OnMessage : type=" + m.Type);
                    }
                    else
                    {
                        Debug.LogWarning("PanelFriendsManager.OnMessage : type=" + m.Type + ", error=" + m.GetString(1));
                    }

                    // Cleared on success and failure alike, so that it no longer refers to this
                    // request.
                    FriendsController.Instance.RequestFriendId = String.Empty;
                }
                break;

            case "FriendsAcceptRequestAnswer":
            case "FriendsBlock":
                {
                    // fp is used without a null check here, so the pending id's row must still
                    // exist when the answer arrives.
                    string friendId = FriendsController.Instance.RequestFriendId;
                    FriendsController.Instance.RequestFriendId = String.Empty;

                    if (!String.IsNullOrEmpty(friendId))
                    {
                        FriendSlot fp = findFriendSlot(friendId);
                        fp.ShowProcessing(false);

                        if (m.Type == "FriendsAcceptRequestAnswer")
                        {
                            ShowConfirmationPopup(ConfirmationType.RequestAccepted);
                            // Moves the profile between the manager's lists; Remove matches by the
                            // profile's equality with the list entry.
                            FriendsManager.Instance.Requests.Remove(fp.profile);
                            FriendsManager.Instance.Friends.Add(fp.profile);
                            FriendsManager.Instance.NotifyRefresh();
                        }
                        else if (m.Type == "FriendsBlock")
                        {
                            if (m.GetBoolean(0))
                            {
                                // FriendsBlock acts as a toggle: a Friend-mode row is blocked, and
                                // any other mode is treated as an unblock and moved to friends.
                                if (fp.CurrentMode == FriendSlot.PanelMode.Friend)
                                {
                                    ShowConfirmationPopup(ConfirmationType.FriendBlocked);
                                    FriendsManager.Instance.Blocked.Add(fp.profile);
                                    FriendsManager.Instance.Friends.Remove(fp.profile);
                                    // Also clears the challenged flag for the friend who is now
                                    // blocked.
                                    FriendsManager.Instance.SetFriendChallenged(fp.profile.id, false);
                                    FriendsManager.Instance.NotifyRefresh();
                                }
                                else
                                {
                                    ShowConfirmationPopup(ConfirmationType.FriendUnblocked);
                                    FriendsManager.Instance.Blocked.Remove(fp.profile);
                                    FriendsManager.Instance.Friends.Add(fp.profile);
                                    FriendsManager.Instance.NotifyRefresh();
                                }
                            }
                            else
                            {
                                Debug.LogWarning("PanelFriendsManager.OnMessage : type=" + m.Type + ", error=" + m.GetString(1));
                            }

                        }
                    }
                }
                break;

            case "FriendsDeclineRequestAnswer":
            case "FriendsUnfriendAnswer":
                {
                    string friendId = FriendsController.Instance.RequestFriendId;
                    FriendsController.Instance.RequestFriendId = String.Empty;

                    if (!String.IsNullOrEmpty(friendId))
                    {
                        FriendSlot fp = findFriendSlot(friendId);
                        // A decline shows no popup, while an unfriend shows FriendRemoved.
                        if (m.Type == "FriendsDeclineRequestAnswer")
                        {
                            FriendsManager.Instance.Requests.Remove(fp.profile);
                            FriendsManager.Instance.NotifyRefresh();
                        }
                        else if (m.Type == "FriendsUnfriendAnswer")
                        {
                            ShowConfirmationPopup(ConfirmationType.FriendRemoved);
                            FriendsManager.Instance.Friends.Remove(fp.profile);
                            FriendsManager.Instance.NotifyRefresh();
                        }
                    }
                }
                break;

            case "GiftsStatusAnswer":
                {
                    // Replaces the whole status with a fresh parse before redrawing.
                    this.giftStatus = new ServiceMessages.GiftStatus();
                    this.giftStatus.ParseFromMessage(m);
                    GiftsRefresh();
                }
                break;

            case "GiftsFriendsStatusAnswer":
                {
                    ServiceMessages.GiftStatusList all = new ServiceMessages.GiftStatusList();
                    all.ParseFromMessage(m);

                    // Applies each friend's gift status to that friend's row; statuses for ids
                    // with no row are ignored.
                    foreach (ServiceMessages.GiftStatus status in all.giftStatus)
                    {
                        FriendSlot fp = findFriendSlot(status.user_id);
                        if (fp)
                        {
                            fp.SetGiftStatus(status);
                        }
                    }
                    GiftsRefresh();
                }
                break;

            case "GiftsListAnswer":
                {
                    this.receivedGifts = new ServiceMessages.GiftReceivedList();
                    this.receivedGifts.ParseFromMessage(m);
                    Debug.Log("Gift List : count=" + receivedGifts.gifts.Count);

                    // Shown at once only while the panel is active in the hierarchy; otherwise it
                    // stays stored until OnEnable shows it.
                    if (gameObject.activeInHierarchy)
                    {
                        CheckGiftsReceived();
                    }
                }
                break;


            case "GiftsRequestAnswer":
                {
                    if (m.GetBoolean(0))
                    {
                        FriendsController.Instance.TrackGiftRequested(this.giftStatus);
                    }
                }
                break;

            case "GiftsSendAnswer":
                {
                    // Reply fields: success flag at index 0, friend id at 1, and an int at 2 that
                    // is passed on to the slot.
                    FriendSlot friendSlot = findFriendSlot(m.GetString(1));
                    if (friendSlot != null)
                    {
                        friendSlot.OnGiftSendResponse(Lanes.Content.Parser, m.GetBoolean(0), m.GetInt(2));
                    }

                    if (m.GetBoolean(0))
                    {
                        ShowConfirmationPopup(ConfirmationType.GiftSent);
                    }

                    Debug.Log("Gift SEND");
                }
                break;

            case "GiftsReceived":
                {
                    // Asks for fresh status only while visible; the reply comes back as
                    // GiftsStatusAnswer.
                    if (gameObject.activeInHierarchy)
                    {
                        Lanes.ClientSession.instance.Send("GiftsStatus");
                    }
                }
                break;

            case "GiftsUserRequest":
                {
                    // Queries the requesting user's gift status; GiftsUserStatusAnswer then
                    // updates that user's row.
                    if (gameObject.activeInHierarchy)
                    {
                        string userId = m.GetString(0);
                        Lanes.ClientSession.instance.Send("GiftsUserStatus", userId);
                    }
                }
                break;

            case "GiftsUserStatusAnswer":
                {
                    ServiceMessages.GiftStatus status = new ServiceMessages.GiftStatus();
                    status.ParseFromMessage(m);

                    FriendSlot fp = findFriendSlot(status.user_id);

                    if (fp)
                    {
                        fp.SetGiftStatus(status);
                    }
                }
                break;

            default: return;
        }

        UpdateLabels();
    }

    void UpdateLabels()
    {
        blocked_label.SetActive(n_blocked != 0);
        friends_label.SetActive(n_friends != 0);
        request_label.SetActive(n_requests != 0);

        // Asks the table to lay out again after header visibility changes.
        table.repositionNow = true;
    }
}
