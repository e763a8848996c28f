/*
 * Keeps one persistent object that sets up the Helpshift support SDK on Android and iOS, sends
 * player metadata to it and opens its FAQ screen. Setup runs the first time a profile-loaded or
 * settings-closed event arrives: it installs the SDK and starts a coroutine that waits for the
 * social manager and the profile before sending the metadata. Later events refresh the unread
 * notification count, but only after that metadata step has finished. IsOpen reports whether the
 * FAQ has been opened since the app last resumed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Helpshift;

public class HelpShiftManager : MonoBehaviour {

	public HelpshiftSdk help;

	private string API_KEY      = "YOUR_HELPSHIFT_API_KEY";
	private string DOMAIN_NAME  = "support.example";
	private string APP_ID       = "YOUR_HELPSHIFT_APP_ID";
	private string gmcSenderId = "YOUR_GCM_SENDER_ID";
	public static HelpShiftManager instance;
	public int notif_count = 0;
	private bool bInitialized = false;
	private bool bInitComplete = false;

	private bool isOpen = false;

	public static bool IsOpen {
		get { return instance != null && instance.isOpen; }
	}

	void Awake(){
		// A second instance destroys its own GameObject. The listeners it still adds below are
		// removed again by its OnDestroy.
		if(instance != null){
			Destroy(this.gameObject);
		}
		else{
			instance = this;
		}
		DontDestroyOnLoad (this.gameObject);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, UpdateValue);
        Messenger.AddListener(MessengerEventsEnum.PANEL_SETTINGS_CLOSED, UpdateValue);
	}


	void OnApplicationPause(bool pause) {
		// Only resuming clears the flag, so after ShowFAQ sets it, IsOpen stays true until the
		// next resume.
		if (!pause) {
			isOpen = false;
		}
	}

	void UpdateValue () {

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			// bInitialized makes install and registration run only once. On other platforms these
			// events do nothing at all.
			if (!bInitialized) {
				help = HelpshiftSdk.getInstance ();
				help.install (API_KEY, DOMAIN_NAME, APP_ID);
				help.registerForPush (gmcSenderId);
				help.registerDelegates ();
				StartCoroutine (FillMetadata ());
				bInitialized = true;
			}
			// The notification count is read only after FillMetadata finishes. Events that arrive
			// earlier leave notif_count unchanged.
			if (bInitComplete)
				notif_count = help.getNotificationCount (false);
		}
	}

	void OnDestroy () {
        Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, UpdateValue);
        Messenger.RemoveListener(MessengerEventsEnum.PANEL_SETTINGS_CLOSED, UpdateValue);
	}

	private IEnumerator FillMetadata(){
		// Both singletons are awaited because the metadata below reads from them.
		while (SocialManager.Instance == null) {
			yield return null;
		}
		while (PlayerProfile.Instance.data == null) {
			yield return null;
		}
		help.setUserIdentifier (PlayerProfile.Instance.data.pub.id);
		Dictionary<string, object> configMap = new Dictionary<string, object>();
		configMap.Add("enableInAppNotification", true);
		configMap.Add("App Version", Application.version);
		configMap.Add ("Number of Sessions", PlayerProfile.Instance.data.numSessions);
		// A stored language preference wins; otherwise the system language name is sent.
		configMap.Add ("Language", (!PlayerPrefs.HasKey ("Language")) ? Application.systemLanguage.ToString () : PlayerPrefs.GetString ("Language"));
		configMap.Add ("Facebook Login", SocialManager.Instance.IsFacebookLoggedIn.ToString ());
		configMap.Add ("Install Date", PlayerPrefs.GetString ("install_date"));
		configMap.Add ("Gems Value", PlayerProfile.Instance.data.gems);
		configMap.Add ("XP Level", Model.Profile.GetLevel (PlayerProfile.Instance.data, Lanes.Content.Parser));
		configMap.Add ("Total purchases", PlayerPrefs.GetFloat ("total_purchases"));
		help.updateMetaData(configMap);
		bInitComplete = true;
	}
	
	public void ShowFAQ () {
		// Does nothing until UpdateValue has installed the SDK on a mobile platform.
		if (help == null)
			return;
		Dictionary<string, object> config = new Dictionary<string, object>();
		isOpen = true;
		config.Add ("enableContactUs", "always");
		string language = InGame.Utils.LocUtils.GetLanguage();
		help.setSDKLanguage(language);
		help.showFAQs(config);
	}
}
