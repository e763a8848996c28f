/*
 * Singleton MonoBehaviour that turns game actions into analytics events sent through a static
 * Tracking object. Tracking is created only after content has downloaded and profile data exists;
 * until then, custom events wait in a static queue. The queue is flushed after the first
 * start_session event, which itself waits for the friends list (directly or on FRIENDS_REFRESH)
 * and a country lookup. Unity errors become client_error events. The static track helpers read
 * instance.playerProfile.data, so they need a live instance with loaded profile data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Lanes.MiniJSON;
using Model;
using ServiceMessages;
using Common;

public class TrackingClient : MonoBehaviour
{
	/// <summary>
	/// An event held in eventsQueue until Tracking exists.
	/// </summary>
	public class TrackingEvent
	{
		public string type;
		public Dictionary<string, string> parameters;
	}

	/// <summary>
	/// Set by the first TrackingClient to wake; any later one destroys its own GameObject.
	/// </summary>
	public static TrackingClient instance = null;
	// The country lookup service: a setting, pointed at this machine, where none answers (country "none").
	public static string countryLookupURL = "http://127.0.0.1:1/api";
	/// <summary>
	/// Null until InitTracking runs. trackCustomEvent checks it to decide between sending and
	/// queueing.
	/// </summary>
	private static Tracking Tracking;
	private float samplingRate;
	private bool isInitialized;

	/// <summary>
	/// Once Tracking is set, new events go out directly, so anything tracked before the flush in
	/// TrackStartSessionCoroutine is sent ahead of the queued events.
	/// </summary>
	public static List<TrackingEvent> eventsQueue = new List<TrackingEvent>();

	/// <summary>
	/// Set by trackTimedCustomEventImpl and cleared by OnMsgServerTime, which also stores
	/// serverTime.
	/// </summary>
	private bool waitingForServerTime;
	private System.DateTime serverTime;

	/// <summary>
	/// startManually leaves the Omniata component idle so that Tracking can start it. The object
	/// survives scene loads, and the log hook reports errors for the whole session.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;

		var omniata = NGUITools.AddMissingComponent<OmniataSDK.Omniata>(gameObject);
		omniata.startManually = true;
		DontDestroyOnLoad(gameObject);
		Application.logMessageReceived += this.handleUnityLog;
	}

	/// <summary>
	/// ProfileLoaded is called directly because the profile may have loaded before the listener was
	/// added.
	/// </summary>
	void Start()
	{
		ProfileLoaded();
		Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger.AddListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);

	}

	void OnDestroy()
	{
		Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
		Messenger.RemoveListener(MessengerEventsEnum.FRIENDS_REFRESH, FriendsRefresh);
	}


	/// <summary>
	/// On resume only, and only once tracking exists, a load event is tracked.
	/// </summary>
	void OnApplicationPause(bool pause) {
		if (!pause) {
			if (Tracking != null)
				Tracking.trackLoadEvent ();
		}
	}

	/// <summary>
	/// isInitialized is set as soon as the coroutine starts, so further PROFILE_LOADED events start
	/// no second InitTracking.
	/// </summary>
	private void ProfileLoaded()
	{
		if (!isInitialized && playerProfile.data != null)
		{
			StartCoroutine(InitTracking());
			isInitialized = true;
		}
	}

	/// <summary>
	/// Only errors and exceptions are tracked, with the stack trace cut to 256 characters. They go
	/// through trackCustomEvent, so errors before initialization are queued.
	/// </summary>
	void handleUnityLog(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception)
		{
			string stackTrace_cut = stackTrace.Length <= 256 ? stackTrace : stackTrace.Substring (0, 256);
			trackCustomEvent("client_error",
				Tracking.Parameters(
					"error_id", type.ToString(),
					"error_details", logString,
					"stack_trace", stackTrace_cut
				)
			);
		}
	}


    private PlayerProfile _playerProfile;
    public PlayerProfile playerProfile
    {
        // Falls back to PlayerProfile.Instance until a profile is assigned.
        get { return _playerProfile ?? (PlayerProfile.Instance); }
        set { _playerProfile = value; }
    }

	/// <summary>
	/// Retries a start session that TrackStartSession put off because friends were not yet loaded.
	/// </summary>
	private void FriendsRefresh()
	{
		if (Tracking != null)
		{
			if (trackingStartSession)
			{
				TrackStartSession();
			}
		}
	}

	/// <summary>
	/// Polls once per frame until content is downloaded and login has filled the profile, then
	/// configures Tracking from the content globals. It waits one second between Initialize and
	/// InitializeAlias before tracking the first session.
	/// </summary>
	private IEnumerator InitTracking()
	{
		while (!Content.Downloaded)
		{
			yield return null;
		}

		while (PlayerProfile.Instance.data == null) // Login has not been made
		{
			yield return null;
		}

		Debug.Log("TrackingClient.ProfileLoaded : initializing...");

		Tracking = new Tracking();
		Tracking.OmniataEnabled = Content.Parser.Globals.GetInt("OMNIATA_ENABLED") == 1;
		samplingRate = Content.Parser.Globals.GetFloat("OMNIATA_SAMPLING_RATE");

		Tracking.AppsFlyerEnabled = Content.Parser.Globals.GetInt("APPSFLYER_ENABLED") == 1;

		Tracking.Initialize(PlayerProfile.Instance.data.pub.id);

		yield return new WaitForSeconds(1f);
		Tracking.InitializeAlias ();

		TrackStartSession();
	}

	/// <summary>
	/// Only the first session after launch reports the push-notification launch type.
	/// </summary>
	private bool firstStartSession = true;
	private bool trackingStartSession = false;
	/// <summary>
	/// If friends are not loaded, trackingStartSession stays true and FriendsRefresh calls this
	/// again later. The friends list is needed because start_session reports friends_count.
	/// </summary>
	public void TrackStartSession()
	{
		trackingStartSession = true;
		if (FriendsManager.Instance != null && FriendsManager.Instance.FriendsLoaded) {
			trackingStartSession = false;
			StartCoroutine (TrackStartSessionCoroutine ());
		}
	}

	private IEnumerator TrackStartSessionCoroutine() {
		string country_code = "none";			
		// On a failed lookup, or a reply without country.code, country_code stays "none".
		WWW www = new WWW (countryLookupURL);

		yield return www;
		if (string.IsNullOrEmpty(www.error)) {
			var dict = Json.Deserialize(www.text) as Dictionary<string, object>;
			var country = dict != null && dict.ContainsKey("country") ? dict["country"] as Dictionary<string, object> : null;
			if (country != null && country.ContainsKey("code"))
				country_code = country ["code"].ToString ();
		}

		var profile = this.playerProfile.data;
		int level = Profile.GetLevel(profile, Content.Parser);

		// Later sessions report "default".
		string notificationType = (PushNotificationClient.Instance != null && firstStartSession) ? PushNotificationClient.Instance.LaunchType : "default";
		firstStartSession = false;

		// Prepare the parameters of the event
		var parameters = Tracking.Parameters(
			"country_code", (country_code),
			"user_level", level.ToString(),
			"friends_count", FriendsManager.Instance.Friends.Count.ToString(),
			"current_rank", profile.pub.rank.ToString(),
			"elo", profile.pub.elo.ToString(),
			"session_number", profile.numSessions.ToString(),
			"characters_unlocked", profile.units.Where(o => o.level > 0).Count().ToString(),
			"is_spender", profile.has_purchased ? System.Boolean.TrueString : System.Boolean.FalseString,
			"last_spent_date", profile.has_purchased ? profile.last_purchase.ToString() : "never",
			"currency_gems", profile.gems.ToString(),
			"currency_tokens", profile.tokens.Sum (o => o.quantity).ToString(),
			"currency_materials", profile.materials.Sum (o => o.quantity).ToString(),
			"unlock_preset", profile.unlock_preset.ToString(),
			"notification_type", notificationType
		);

		Tracking.trackCustomEvent("start_session", parameters);

		int hashCodeProfile = profile.pub.id.GetHashCode ();
		// Profiles whose id hash is a multiple of 1/samplingRate also send a balance snapshot;
		// with rate 0.05 that is one hash value in twenty, and a rate of 0 sends none (but for a zero hash).
		if (hashCodeProfile % (1 / samplingRate) == 0) {
			parameters = Tracking.Parameters();
			Tracking.trackCustomEvent("balance_snapshot", parameters);
		}

		// post queued events
		foreach( var ev in eventsQueue ) {
			Tracking.trackCustomEvent(ev.type, ev.parameters);
		}

		eventsQueue.Clear();
	}

	/// <summary>
	/// Sends right away once Tracking exists, and otherwise queues the event for
	/// TrackStartSessionCoroutine.
	/// </summary>
	public static void trackCustomEvent(string eventType, Dictionary<string, string> parameters)
	{
		if (Tracking != null)
			Tracking.trackCustomEvent(eventType, parameters);
		else {
			eventsQueue.Add( new TrackingEvent() { type = eventType, parameters = parameters } );
		}
	}

	public static void trackCustomEvent(string eventType, string key, string value)
	{
		if (Tracking != null)
			Tracking.trackCustomEvent(eventType, key, value);
		else {
			var dict = new Dictionary<string, string>() { { key, value } };
			eventsQueue.Add( new TrackingEvent() { type = eventType, parameters = dict } );
		}
	}

	/// <summary>
	/// Unlike custom events, revenue events are dropped rather than queued while Tracking is null.
	/// </summary>
	public static void trackRevenueEvent(double total, string currency_code, Dictionary<string, string> parameters = null) {
		if (Tracking != null) {
			Tracking.trackRevenueEvent (total, currency_code, parameters);
		}
	}

	public static void trackClick(string actionId, string currentScreen)
	{
		trackCustomEvent(
			"click_on",
			Tracking.Parameters(
				"action_id", actionId,
				"current_screen", currentScreen,
				"user_level", Profile.GetLevel (instance.playerProfile.data, Lanes.Content.Parser).ToString()
			)
		);
	}

	public static void trackGetCurrency(string currencyId, int amount, string target, string subTarget = "")
	{
		var eventType = "get_currency";
		var parameters = new Dictionary<string, string>{
				{ "target_id", target },
				{ "target_sub_id", subTarget },
				{ "user_level", Profile.GetLevel (instance.playerProfile.data, Lanes.Content.Parser).ToString() },
				{ "currency_id", currencyId },
				{ "currency_count", amount.ToString() },
				{ "is_spender", instance.playerProfile.data.has_purchased ? Boolean.TrueString : Boolean.FalseString }
			};

		trackCustomEvent (eventType, parameters);
	}

	public static void trackSpendCurrency(string currencyId, int cost, string category, string target, string subTarget = "")
	{
		var eventType = "spend_currency";
		var parameters = new Dictionary<string, string>{
				{ "currency_id", currencyId },
				{ "category_id", category },
				{ "target_id", target },
				{ "target_sub_id", subTarget },
				{ "quantity_spent", cost.ToString() },
				{ "user_level", Profile.GetLevel (instance.playerProfile.data, Lanes.Content.Parser).ToString() },
				{ "is_spender", instance.playerProfile.data.has_purchased ? Boolean.TrueString : Boolean.FalseString }
			};

		trackCustomEvent (eventType, parameters);
	}

	/// <summary>
	/// time_given is truncated to whole seconds, so 90.7s is reported as "90".
	/// </summary>
	public static void trackSkipTimer(TimeSpan timeLeft, string category, string target, int cost)
	{
		var eventType = "skip_timer";
		var parameters = new Dictionary<string, string>{
				{ "user_level", Profile.GetLevel (instance.playerProfile.data, Lanes.Content.Parser).ToString() },
				{ "category_id", category },
				{ "time_given", ((int)timeLeft.TotalSeconds).ToString() },
				{ "quantity_spent", cost.ToString() },
				{ "target_id", target }
			     };

		trackCustomEvent (eventType, parameters);
	}

	/// <summary>
	/// Sends one get_currency event per positive token, material, xp or gem amount, with token ids
	/// prefixed "token_". Gachas are grouped by type and counted, so three of type a and one of
	/// type b give two events with counts 3 and 1.
	/// </summary>
	public static void trackReward(ServiceMessages.Bundle reward, string targetId, string subTargetId)
	{
		if (reward != null)
		{
			foreach (var token in reward.tokens.Where(token => token.quantity > 0))
			{
				trackGetCurrency("token_" + token.id, token.quantity, targetId, subTargetId);
			}

			foreach (var material in reward.materials.Where(material => material.quantity > 0))
			{
				trackGetCurrency(material.id, material.quantity, targetId, subTargetId);
			}

			foreach (var group in reward.gachas.GroupBy(gacha => gacha.type))
			{
				trackGetCurrency(group.Key, group.Count(), targetId, subTargetId);
			}

			if (reward.xp > 0)
			{
				trackGetCurrency("xp", reward.xp, targetId, subTargetId);
			}

			if (reward.gems > 0)
			{
				trackGetCurrency("gems", reward.gems, targetId, subTargetId);
			}
		}
	}

	/// <summary>
	/// Spending counterpart of trackReward, covering tokens, materials and gems only.
	/// </summary>
	public static void trackCost(Bundle cost, string category, string target_id, string target_subid)
	{
		if (cost == null)
			return;

		foreach (var token in cost.tokens)
		{
			if (token.quantity > 0)
				trackSpendCurrency("token_" + token.id, token.quantity, category, target_id, target_subid);
		}

		foreach (var material in cost.materials)
		{
			if (material.quantity > 0)
				trackSpendCurrency(material.id, material.quantity, category, target_id, target_subid);

		}

		if (cost.gems > 0)
			trackSpendCurrency("gems", cost.gems, category, target_id, target_subid);
	}

	/// <summary>
	/// Describes the current hero; its id must be a key in Content.UnitsData.
	/// </summary>
	public static void trackLevelUp(string level, string level_up_id) {
		Dictionary<string, string> parameters = Tracking.Parameters (
			"user_level", Profile.GetLevel(instance.playerProfile.data, Lanes.Content.Parser).ToString(),
			"character_id", CurrentHero.id,
			"character_type", Lanes.Content.UnitsData[CurrentHero.id].category.ToString(),
			"character_level", level,
			"level_up_id", level_up_id
		);
		trackCustomEvent ("character_level_up", parameters);
	}

	/// <summary>
	/// Here characters_unlocked counts every unit in the profile, whereas start_session counts only
	/// units above level 0.
	/// </summary>
	public static void trackPlayerLevelUpXP() {
		var profile = instance.playerProfile.data;
		var parameters = new Dictionary<string, string> {
			{ "user_level", Profile.GetLevel (instance.playerProfile.data, Lanes.Content.Parser).ToString() },
			{ "friends_count", FriendsManager.Instance.Friends.Count.ToString() },
			{ "elo", profile.pub.elo.ToString() },
			{ "characters_unlocked", profile.units.Count.ToString() },
			{ "is_spender", profile.has_purchased ? System.Boolean.TrueString : System.Boolean.FalseString },
			{ "last_spent_date", profile.has_purchased ? profile.last_purchase.ToString() : "never" },
		};
		instance.AddInventoryItems( parameters );

		trackCustomEvent ("player_level_up", parameters);
	}

	/// <summary>
	/// Adds one entry per held item. Dictionary.Add throws if an item key matches a key already in
	/// parameters.
	/// </summary>
	private void AddInventoryItems(Dictionary<string, string> parameters) {
		foreach (var token in playerProfile.data.tokens)
		{
			if (token.quantity > 0)
				parameters.Add("token_" + token.id, token.quantity.ToString());
		}

		foreach (var material in playerProfile.data.materials)
		{
			if (material.quantity > 0)
				parameters.Add(material.id, material.quantity.ToString());
		}

		if (playerProfile.data.gems > 0)
		{
			parameters.Add("gems", playerProfile.data.gems.ToString());
		}
	}

	/// <summary>
	/// Asks the server for its time and builds the parameters from that reply. The event goes
	/// straight to Tracking without queueing, so Tracking must exist by the time the reply arrives.
	/// </summary>
	public static void trackTimedCustomEvent(string eventType, Func<DateTime, Dictionary<string, string>> buildParams) {
		instance.StartCoroutine (instance.trackTimedCustomEventImpl(eventType, buildParams));
	}
	private IEnumerator trackTimedCustomEventImpl(string eventType, Func<DateTime, Dictionary<string, string>> buildParams) {
		// Subscribing before Send makes sure the reply cannot arrive unhandled.
		ClientSession.instance.OnMessage += OnMsgServerTime;
		ClientSession.instance.Send("QuestsNow");
		waitingForServerTime = true;
		while (waitingForServerTime)
			yield return null;

		Tracking.trackCustomEvent (eventType, buildParams (serverTime));
	}

	/// <summary>
	/// Messages other than "QuestsNow" are ignored and leave the handler subscribed; the matching
	/// reply unsubscribes it and releases the waiting coroutine.
	/// </summary>
	public void OnMsgServerTime(Message m)
	{
		if (m.Type == "QuestsNow")
		{
			serverTime = StringDate.DateTime(m.GetString(0));

			ClientSession.instance.OnMessage -= OnMsgServerTime;
			waitingForServerTime = false;
		}
	}
}
