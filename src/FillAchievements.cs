using UnityEngine;
using ServiceMessages;
using Lanes;
using Model;

/// <summary>
/// Fills the achievements grid with either gem or avatar rewards and keeps the two unclaimed-reward
/// badges in step with the profile.
/// </summary>
public class FillAchievements : MonoBehaviour {

	public GameObject achievementPrefab;
	public UIScrollView scrollView;
	public UIGrid grid;
	public int childDepth;
	public GameObject ChallengeNotification;
	public GameObject AvatarNotification;

	private PlayerProfileData profile;
	private float prevDragX = 0f;
	private float prevDragY = 0f;
	private bool isAvatar = false;

	private GameServicesManager gps_manager;

	void Awake(){
		profile = PlayerProfile.Instance.data;
		gps_manager = FindObjectOfType<GameServicesManager>();
	}

	// Use this for initialization
	void Start () {
		prevDragX = 0f;
		prevDragY = 0f;
		isAvatar = false;
		notificationLogic ();
		PopulateGrid();
		gps_manager.UpdateAchievements();
	}

	/// <summary>
	/// Rebuilds the grid from scratch on every call; the scroll position is read before the
	/// children are destroyed and written back after repositioning, so switching filters keeps the
	/// list where it was.
	/// </summary>
	void PopulateGrid()
	{
		// save scroll position
		InGame.Utils.UnityUtils.GetDragAmount(scrollView, out prevDragX, out prevDragY);

		// clean
		NGUITools.DestroyChildren(grid.transform);

		for(int index = 0; index < profile.achievements.Count; ++index)
		{
			ServiceMessages.Achievement a = profile.achievements[index];
			// Throws if the profile holds an achievement id that is missing from the content
			// table.
			Lanes.Achievement achie = Content.Achievements[a.id];
			// Filter what kind of achievements we are displaying
			if(isAvatar && achie.reward.avatar == string.Empty){
				// An achievement with both a gem and an avatar reward appears under both filters;
				// one with neither appears under none.
				continue;
			}else if(!isAvatar && achie.reward.gems == 0){
				continue;
			}

			// Add child
			GameObject go = NGUITools.AddChild(grid.gameObject, achievementPrefab);
			UIDragScrollView uids = go.GetComponent<UIDragScrollView>();
			uids.scrollView = scrollView;
			UIWidget widget  = go.GetComponent<UIWidget>();
			widget.depth = childDepth;

			// Setup item
			AchievementWidgetController awc = go.GetComponent<AchievementWidgetController>();
			// The index passed is the position in the full achievements list, not in the filtered
			// grid.
			awc.Setup(this, profile, index, achie);

			// Zero-padded so alphabetic sorting matches numeric order, e.g. order 7 becomes
			// "Achievement_007" and sorts before "Achievement_012"; orders above 999 get four
			// digits and break that.
			go.name = "Achievement_" + achie.order.ToString("000");
		}

		// sort
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();

		// restore scroll
		scrollView.RestrictWithinBounds(true);

		// http://www.tasharen.com/forum/index.php?topic=10375.0
		scrollView.SetDragAmount(prevDragX, prevDragY, true);
	}

	/// <summary>
	/// Subscribes before sending the request so the reply cannot arrive unheard; the listener
	/// removes itself once it runs and is held once, so calls before a reply rebuild the grid once.
	/// </summary>
	public void Reload() 
	{
		// NOTE: reload profile data to refresh data
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
		Lanes.ClientSession.instance.Send("ProfileRequest");

		// Update player name
		Messenger<ServiceMessages.PublicProfile>.Broadcast(MessengerEventsEnum.UPDATE_PROFILE, profile.pub);
		// END NOTE
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);
	}

	void MsgReceiveProfileLoaded()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, MsgReceiveProfileLoaded);

		notificationLogic ();
		PopulateGrid();
	}

	public void showChallenges()
	{
		isAvatar = false;
		PopulateGrid();
	}

	public void showAvatars()
	{
		isAvatar = true;
		PopulateGrid ();
	}

	private void notificationLogic()
	{
		int challengesCount = 0;
		int avatarsCounts = 0;

		// Counts claimable achievements per tab with the same gem and avatar tests as the grid
		// filter, so a badge number equals the claimable rows on that tab.
		for(int index = 0; index < profile.achievements.Count; ++index)
		{
			ServiceMessages.Achievement a = profile.achievements[index];
			Lanes.Achievement achie = Content.Achievements[a.id];

			if(Achievements.CanClaim(a) && achie.reward.gems != 0){
				challengesCount += 1;
			}

			if(Achievements.CanClaim(a) && achie.reward.avatar != string.Empty){
				avatarsCounts += 1;
			}
		}

		ChallengeNotification.SetActive (challengesCount != 0 );
		ChallengeNotification.GetComponent<UILabel> ().text = "" + challengesCount;
		AvatarNotification.SetActive (avatarsCounts != 0);
		AvatarNotification.GetComponent<UILabel> ().text = "" + avatarsCounts;
	}
}
