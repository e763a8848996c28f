using ServiceMessages;
using Lanes;
using Model;
using UnityEngine;

/// <summary>
/// One of the three mission tabs; its badges are recomputed every frame from the profile for
/// mission index id.
/// </summary>
public class QuestButtonController : MonoBehaviour
{
	[Tooltip("Mission number")]
	public int id;
	[Tooltip("idle color of the button")]
	public GameObject idle;
	[Tooltip("Activated before the quest is locked")]
	public GameObject container_selected;
	[Tooltip("Activated when the quest can be claimed")]
	public GameObject claimable_notification;
	[Tooltip("Activated when there's a new quest available")]
	public GameObject new_notification;
	[Tooltip("Activated when you can skip the mission")]
	public GameObject skippable_notification;
	[Tooltip("Activated when mission is completed")]
	public GameObject completed_notification;
	
	bool selected;
	internal bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			selected = value;
			UpdateButtonState();
		}
	}
	
	PlayerProfileData playerProfileData;
	
	void OnEnable()
	{ 
		playerProfileData = PlayerProfile.Instance.data;
	}
	
	void UpdateButtonState()
	{ 
		idle.SetActive(!selected);
		container_selected.SetActive(selected);
	}

	void Update()
	{
		var claimable 	= Model.Quests.CanClaim(playerProfileData, Content.Parser, id);
		var newReady 	= Model.Quests.CanGetNext(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());
		var skippable 	= Model.Quests.CanPass(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());
		var completed 	= Model.Quests.Completed(playerProfileData, Content.Parser, id, CurrentServerTime.Instance.now());
		claimable_notification.SetActive(claimable);
		new_notification.SetActive(newReady);
		// The skip badge gives way to the claim badge when both apply.
		skippable_notification.SetActive(skippable && !claimable);
		completed_notification.SetActive(completed);
	}

	/// <summary>
	/// Empty; calls to it and to SetNewLabel have no effect.
	/// </summary>
	internal void Setup(PlayerProfileData profileData, System.DateTime now, bool newReady)
	{
	}

	internal void SetNewLabel(bool b)
	{
	}
}
