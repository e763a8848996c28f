/*
 * Shows one notification panel at a time for incoming friend requests and for online or offline
 * challenges, holding panels back while the gacha or a challenge is playing. A challenge that
 * arrives while another is on screen is queued in pendingRequests, at most once per friend. When
 * the shown challenge is answered or cancelled, the next queued one is shown after the end of the
 * frame, or the controller closes if none remain. Accepting a challenge rejects every queued
 * online challenge. isOpen marks a notice in progress, isHidden a panel held back by
 * SetActiveOnIdle, and activeObject the panel currently on screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using InGame.Utils;

public class NotificationController : MonoBehaviour
{
	private enum RequestType
	{
		Type_Friend = 0,
		Type_Challenge = 1,
		Type_ChallengeOffline = 2,
		Type_MissingComplete = 3
	}

	[HideInInspector]
	public GameObject PanelFriendRequest;
	[HideInInspector]
	public GameObject PanelFriendChallenge;
	[HideInInspector]
	public GameObject PanelCoopChallenge;
	[HideInInspector]
	public GameObject PanelOfflineChallenge;

	public UILabel LabelRequestUser;
	public UILabel LabelChallengeUser;
	public PlayerAvatarDisplay AvatarChallengeUser;
	public UILabel LabelOfflineChallengeUser;

	private GameObject activeObject = null;
	private bool isOpen = false;
	private bool isHidden = false;

	private string requestFriendId = string.Empty;
	private string challengeFriendId = string.Empty;
	private string challengeFriendName = string.Empty;
	private string challengeFriendAvatar = string.Empty;

	private List<PendingRequest> pendingRequests = new List<PendingRequest>();

	/// <summary>
	/// Panels stay hidden while this is true.
	/// </summary>
	private bool IsLocked()
	{
		return GatchaController.isPlaying || ChallengeClient.IsPlaying;
	}

	private void Update()
	{
		// If a lock starts while a panel is showing, it is hidden and shown again once the lock
		// ends.
		if (activeObject != null && !isHidden && IsLocked())
		{
			isHidden = true;
			StartCoroutine(SetActiveOnIdle(activeObject));
		}
	}

	/// <summary>
	/// Hides all panels, then waits one frame at a time while locked. If Close clears isOpen
	/// meanwhile, the target stays inactive and activeObject null; otherwise the target becomes the
	/// shown panel.
	/// </summary>
	private IEnumerator SetActiveOnIdle(GameObject targetObject)
	{
		Reset();
		isOpen = true;

		while (IsLocked() && isOpen)
		{
			yield return null;
		}

		isHidden = false;
		activeObject = isOpen ? targetObject : null;
		targetObject.SetActive(isOpen);
	}

	private void Reset()
	{
		activeObject = null;

		PanelFriendRequest.SetActive(false);
		PanelFriendChallenge.SetActive(false);
		PanelCoopChallenge.SetActive(false);
		PanelOfflineChallenge.SetActive(false);
	}

	/// <summary>
	/// Unlike Reset, this also clears isOpen, which ends any waiting SetActiveOnIdle loop and lets
	/// later notices show.
	/// </summary>
	private void Close()
	{
		Reset();

		isOpen = false;
		isHidden = false;
		activeObject = null;
	}

	public void OnFriendRequest(string publicId, string username)
	{
		if (Tutorial.Running) { return; }
		// A friend request neither interrupts nor queues behind an open notice; it is dropped.
		if (isOpen) { return; }
		gameObject.SetActive(true);

		requestFriendId = publicId;
		LabelRequestUser.text = username;

		Reset();
		PanelFriendRequest.SetActive(true);
	}

	/// <summary>
	/// Answers the request shown as the friends panel's accept and decline do, and closes the notice.
	/// </summary>
	public void OnButtonFriendRequestClick(bool accept)
	{
		FriendsController.Instance.RequestFriendId = requestFriendId;
		Lanes.ClientSession.instance.Send(accept ? Model.Friends.ACCEPT_REQUEST : Model.Friends.DECLINE_REQUEST, requestFriendId);
		Close();
	}

	private void EndChallengeRequest()
	{
		challengeFriendId = string.Empty;
		challengeFriendName = string.Empty;
		challengeFriendAvatar = string.Empty;

		StartCoroutine(CheckPendingRequests());
	}

	/// <summary>
	/// Takes the oldest queued request, or closes when none remain. Queued entries can only be
	/// challenge types, as only those get past the type check in OnChallengeNotification.
	/// </summary>
	private IEnumerator CheckPendingRequests()
	{
		yield return new WaitForEndOfFrame();

		if (pendingRequests.Count > 0)
		{
			PendingRequest request = pendingRequests.First();
			pendingRequests.Remove(request);

			if (request.type == RequestType.Type_Challenge)
			{
				OnChallengeRequest(request.friendId, request.friendName, request.friendAvatar);
			}
			else if (request.type == RequestType.Type_ChallengeOffline)
			{
				OnChallengeOfflineAvailable(request.friendId, request.friendName, request.friendAvatar);
			}
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Only online challenges get a reject call; queued offline entries are cleared without one.
	/// </summary>
	private void RejectPendingRequests()
	{
		foreach (PendingRequest p in pendingRequests)
		{
			if (p.type == RequestType.Type_Challenge)
			{
				ChallengeClient.Instance.OnRejectChallenge(p.friendId);
			}
		}

		pendingRequests.Clear();
	}

	public void OnChallengeRequest(string publicId, string username, string avatar)
	{
		OnChallengeNotification(publicId, username, avatar, RequestType.Type_Challenge);
	}

	private void OnChallengeNotification(string publicId, string username, string avatar, RequestType type)
	{
		Debug.Log(string.Format("OnChallengeNotification({0}, {1}, {2}, {3})", publicId, username, avatar, type));

		if (Tutorial.Running)
		{
			Debug.Log("Notification ignored because Tutorial.Running=true");
			return;
		}

		if (type != RequestType.Type_Challenge && type != RequestType.Type_ChallengeOffline)
		{
			Debug.Log("Notification ignored because type=" + type);
			return;
		}

		// A challenge is already on screen. This one is queued unless it comes from the shown
		// friend or that friend is already queued.
		if (isOpen && !string.IsNullOrEmpty(challengeFriendId))
		{
			if (pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault() == null)
			{
				if (challengeFriendId != publicId)
				{
					pendingRequests.Add(new PendingRequest() { type = type, friendId = publicId, friendName = username, friendAvatar = avatar });
				}
			}

			Debug.Log("Notification postponed because isOpen=" + isOpen + " challengeFriendId=" + challengeFriendId);
			return;
		}

		gameObject.SetActive(true);

		// A repeat from the friend already shown leaves the panel as it is.
		if (challengeFriendId != publicId)
		{
			challengeFriendId = publicId;
			challengeFriendName = username;
			challengeFriendAvatar = avatar;

			if (AvatarChallengeUser)
			{
				AvatarChallengeUser.SetAvatarName(avatar, true);
			}

			if (type == RequestType.Type_Challenge)
			{
				LabelChallengeUser.text = username;
				StartCoroutine(SetActiveOnIdle(PanelFriendChallenge));
			}
			else if (type == RequestType.Type_ChallengeOffline)
			{
				LabelOfflineChallengeUser.text = username;
				StartCoroutine(SetActiveOnIdle(PanelOfflineChallenge));
			}
		}
	}

	/// <summary>
	/// Cancelling the shown challenge moves on to the next queued one; cancelling a queued one only
	/// removes it from the queue.
	/// </summary>
	public void OnChallengeRequestCancel(string publicId)
	{
		if (challengeFriendId == publicId)
		{
			Reset();
			EndChallengeRequest();
		}
		else
		{
			PendingRequest request = pendingRequests.Where(p => p.friendId == publicId).FirstOrDefault();
			if (request != null)
			{
				pendingRequests.Remove(request);
			}
		}
	}

	public void OnButtonAcceptChallengeClick()
	{
		// The challenge fields are still set after Close, so the accept call gets the shown
		// friend; EndChallengeRequest clears them afterwards.
		Close();

		ChallengeClient.Instance.OnAcceptChallenge(challengeFriendId, challengeFriendName, challengeFriendAvatar);

		RejectPendingRequests();
		EndChallengeRequest();
	}

	public void OnButtonCancelChallengeClick()
	{
		Reset();

		ChallengeClient.Instance.OnRejectChallenge(challengeFriendId);
		EndChallengeRequest();
	}

	public void OnChallengeOfflineAvailable(string publicId, string username, string avatar)
	{
		OnChallengeNotification(publicId, username, avatar, RequestType.Type_ChallengeOffline);
	}

	public void OnButtonAcceptChallengeOfflineClick()
	{
		Close();

		ChallengeClient.Instance.ChallengeFriend(challengeFriendId);

		RejectPendingRequests();
		EndChallengeRequest();
	}

	public void OnButtonCancelChallengeOfflineClick()
	{
		Reset();
		EndChallengeRequest();
	}

	/// <summary>
	/// One queued challenge notice, holding what is needed to show it later.
	/// </summary>
	private class PendingRequest
	{
		public RequestType type;
		public string friendId;
		public string friendName;
		public string friendAvatar;
	}
}
