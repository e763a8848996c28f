/*
 * Shows or hides an add-friend button for one player and sends the friend request when it is
 * pressed. Start waits one frame, hides everything, and then runs OnValueChanged. OnValueChanged
 * runs again whenever SetFriend supplies a new ID. Add sends two requests and subscribes OnMessage
 * to the session. OnMessage tracks the profile answer, using the source that SetFriend stored.
 * OnDestroy unsubscribes only when Add actually subscribed.
 */
using UnityEngine;
using Lanes;
using ServiceMessages;
using System.Collections;
using Common;
using GameObject = UnityEngine.GameObject;

public class AddFriend : MonoBehaviour {
    public string public_id;
	public GameObject content;
	public GameObject labelSent;
	public GameObject labelLocked;
	public GameObject labelFriend;
	[Comment("Show button for bots")]
	public bool pretendBotsAreReal;

    /// <summary>
    /// Passed to FriendsController.TrackRequestFriend. The default stays in use until SetFriend
    /// replaces it.
    /// </summary>
    private string source = "battle";

    /// <summary>
    /// Set only when Add subscribed OnMessage, so OnDestroy removes a handler only if one was
    /// added.
    /// </summary>
    bool isRequestSent;
	
	IEnumerator Start()
	{
        yield return new WaitForEndOfFrame();
		// Cant know if this button will sent a request for me
		labelSent.SetActive(false);
		// Disable the content (not the label sent)
		content.SetActive(false);
		OnValueChanged();
	}

	void OnDestroy()
	{
		if ( isRequestSent )
		{
			ClientSession.instance.OnMessage -= OnMessage;
		}
	}

	void OnValueChanged()
	{
		bool isMe          = public_id == PlayerProfile.Instance.data.pub.id;
		// This branch handles a real player who is not the local one. The button shows only when
		// that player is neither a friend nor blocked.
		if ( !string.IsNullOrEmpty( public_id ) && !isMe )
		{
			bool isFriend      = FriendsManager.Instance.IsFriend(public_id);
			bool isLocked      = FriendsManager.Instance.IsBlocked(public_id);

			if (labelLocked)
				labelLocked.SetActive(isLocked);
			if (labelFriend)
				labelFriend.SetActive(isFriend);
			if (labelSent)
				labelSent.SetActive(false);
			
			content.SetActive(!isFriend && !isLocked );
		}
		else
		{
			if (labelLocked)
				labelLocked.SetActive(false);
			if (labelFriend)
				labelFriend.SetActive(false);
			if (labelSent)
				labelSent.SetActive(false);

			// This branch covers an empty ID (a bot) or the local player's own ID. For the own ID
			// the content always stays hidden. For a bot it shows only when pretendBotsAreReal is
			// set and the next game mode is not a tutorial.
			bool shouldShow = pretendBotsAreReal && !EGameModeUtils.IsTutorial(GameManager.NextGameMode);
			content.SetActive( !isMe && ( shouldShow || !string.IsNullOrEmpty( public_id ) ) );
		}
	}

    public void SetFriend(string publicId, string source)
    {
        this.public_id = publicId;
        this.source = source;
        OnValueChanged();
    }

    public void Add()
    {
        // For a bot the request is only logged, but the UI below still switches to "sent".
        if(string.IsNullOrEmpty(public_id))
        {
            Debug.Log("No public_id, it was a bot");
        }
        else
        {
            ClientSession.instance.Send("FriendsRequest", public_id);
            ClientSession.instance.Send("FriendsProfile", public_id);
            ClientSession.instance.OnMessage += OnMessage;
            isRequestSent = true;
        }
        labelSent.SetActive(true);
		content.SetActive(false);
    }

    void OnMessage(Message m)
    {
        // Only the profile answer is used. It is parsed and tracked with the stored source.
        if(m.Type == "FriendsProfileAnswer")
        {
            var answer = new PublicProfile();
            answer.ParseFromMessage(m);
            
            FriendsController.TrackRequestFriend(answer, source);
        }
    }
}
