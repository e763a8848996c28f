/*
 * Searches for friends by friend code or through Facebook friends, and lists the results as
 * FriendSlot rows. Start waits for the session to connect before subscribing to its messages. The
 * search buttons send requests and show the searching panel, and OnMessage replaces the rows with
 * each answer. The state of the help panel is broadcast through Messenger with action strings such
 * as "instructions" and "disable_panel".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PanelSearchFriendsManager : MonoBehaviour
{
    public GameObject grid;
    public GameObject rowPrefab;
    public UIScrollView scrollView;

    public UILabel labelFriendCode;
    public UILabel labelFacebookSearch;
    public UILabel labelFacebookConnect;

    public UIButton buttonUsernameSearch;

    public GameObject panelSearching;
    public GameObject panelResults;
    public GameObject panelInvite;

    /// <summary>
    /// Result rows currently in the grid; kept in step with the grid's children whenever they are
    /// destroyed or added.
    /// </summary>
    List<GameObject> rows = new List<GameObject>();

    /// <summary>
    /// Polls once per frame until the session is connected; messages sent before the subscription
    /// are not seen here.
    /// </summary>
    IEnumerator Start()
    {
        while (!Lanes.ClientSession.IsConnected)
        {
            yield return null;
        }

        panelSearching.SetActive(false);
        Lanes.ClientSession.instance.OnMessage += OnMessage;
    }

    void OnDestroy()
    {
        Lanes.ClientSession.instance.OnMessage -= OnMessage;
    }

    void OnEnable()
    {
        // Every enable starts from an empty search: the field, the search button, the results and
        // the panels are reset.
        Reset();

        if (rows != null)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].GetComponent<FriendSlot>().FriendRequestSent)
                {
                    Destroy(rows[i]);
                    rows.RemoveAt(i);
                }
            }
        }

        string action = rows.Count == 0 ? "instructions" : "disable_panel";
        showHelpPanel(action);
        this.grid.GetComponent<UIGrid>().repositionNow = true;
    }

    void Reset()
    {
        rows.Clear();
        NGUITools.DestroyChildren(grid.transform);

        // The search button stays disabled until OnInputSearchChange sees text in the field.
        buttonUsernameSearch.isEnabled = false;
        labelFriendCode.text = string.Empty;
           
        panelInvite.SetActive(true);
        panelResults.SetActive(false);
        panelSearching.SetActive(false);
        showHelpPanel("instructions");
    }

    private void OnMessage(ServiceMessages.Message m)
    {
        // Hides the searching panel for any session message, not only for search answers.
        panelSearching.SetActive(false);

        switch (m.Type)
        {
            case "FriendsSearchAnswer":
                {
                    NGUITools.DestroyChildren(grid.transform);
                    rows.Clear();

                    // An answer with more than one field is parsed as a found profile; an answer
                    // with one field or fewer shows "no_players_found".
                    if (m.Count() > 1)
                    {
                        UIGrid grid = this.grid.GetComponent<UIGrid>();

                        GameObject row = NGUITools.AddChild(this.grid, rowPrefab);
                        ServiceMessages.PublicProfile p = new ServiceMessages.PublicProfile();
                        p.ParseFromMessage(m);
                        row.GetComponent<FriendSlot>().InitWithSearchResult(p, "friendcode");
                        rows.Add(row);

                        grid.Reposition();

                        this.panelResults.SetActive(true);
                        this.panelInvite.SetActive(true);
                    }
                    else
                    {
                        showHelpPanel("no_players_found");
                    }
                }
                break;

            case "FriendsSearchFacebookAnswer":
                {
                    NGUITools.DestroyChildren(grid.transform);
                    rows.Clear();

                    ServiceMessages.PublicProfileList all = new ServiceMessages.PublicProfileList();
                    all.ParseFromMessage(m);

                    if (all.profiles.Count > 0)
                    {
                        UIGrid grid = this.grid.GetComponent<UIGrid>();
                        
                        foreach (ServiceMessages.PublicProfile p in all.profiles)
                        {
                            // Facebook profiles who are already friends are skipped, so the
                            // results panel can appear with no rows.
                            if (!FriendsController.Instance.IsFriend(p.id))
                            {
                                GameObject row = NGUITools.AddChild(this.grid, rowPrefab);
                                row.GetComponent<FriendSlot>().InitWithSearchResult(p, "facebook");
                                rows.Add(row);
                            }
                        }

                        grid.Reposition();

                        this.panelResults.SetActive(true);
                        // Unlike a friend-code result, a Facebook result hides the invite panel.
                        this.panelInvite.SetActive(false);                        
                    }
                    else
                    {
                        showHelpPanel("no_players_found");
                    }
                }
                break;

            case "FriendsRefresh":
                {
                    // A friends refresh message wipes the current search back to its starting
                    // state.
                    Reset();
                }
                break;

       }
    }
    
    public void OnInputSearchChange()
    {
        this.buttonUsernameSearch.isEnabled = !string.IsNullOrEmpty(labelFriendCode.text);
    }

    public void OnButtonSearchClick()
    {
        string tosearch = labelFriendCode.text;
        
        if (!string.IsNullOrEmpty(tosearch))
        {
            Lanes.ClientSession.instance.Send("FriendsSearch", tosearch);

            this.panelResults.SetActive(false);
            this.panelSearching.SetActive(true);
            showHelpPanel("disable_panel");

            FriendsController.Instance.TrackSearchFriend(tosearch, "friendcode");
        }
    }

    public void OnButtonFacebookClick()
    {
        // When the player is not logged in, this only starts the login, and a second press is
        // needed to search.
        if (SocialManager.Instance.IsFacebookLoggedIn)
        {
            SocialManager.Instance.FacebookGetFriends(OnFacebookGetFriends);
            this.panelResults.SetActive(false);
            this.panelSearching.SetActive(true);
            showHelpPanel("disable_panel");

            FriendsController.Instance.TrackSearchFriend(string.Empty, "facebook");
        }
        else
        {
            SocialManager.Instance.FacebookLogin();
        }
    }

    /// <summary>
    /// Expects a list of dictionaries that each hold an "id". The ids are joined with commas, so 12
    /// and 34 become "12,34", and sent in one FriendsSearchFacebook request.
    /// </summary>
    private void OnFacebookGetFriends(object response)
    {
        List<object> friendsList = response as List<object>;
        List<string> list = new List<string>();

        foreach (object dict in friendsList)
        {
            Dictionary<string, object> data = dict as Dictionary<string, object>;
            list.Add(data["id"].ToString());
        }

        string toSearch = string.Join(",", list.ToArray());
        Lanes.ClientSession.instance.Send("FriendsSearchFacebook", toSearch);         
    }

    public void OnButtonSendInvitesClick()
    {
        SocialManager.Instance.FacebookSendInvites();

        TrackingClient.trackCustomEvent("social_action", Tracking.Parameters(new string[] { "action_id", "facebook_invite", "action_sub_id", string.Empty }));
    }
   

    void showHelpPanel(string action)
    {        
        Messenger<string>.Broadcast(MessengerEventsEnum.FRIENDS_LIST_HELP_PANEL, action);
    }
}
