using System.Collections.Generic;
using OmniataSDK;

/// <summary>
/// The game's analytics: events and their parameters go to Omniata when it is enabled for this player.
/// </summary>
public class Tracking
{
	public bool OmniataEnabled;
	public bool AppsFlyerEnabled;

	private string userId;

	/// <summary>
	/// Parameters from alternating keys and values.
	/// </summary>
	public static Dictionary<string, string> Parameters(params string[] keysAndValues)
	{
		var parameters = new Dictionary<string, string>();
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			parameters[keysAndValues[i]] = keysAndValues[i + 1];
		return parameters;
	}

	public void Initialize(string userId)
	{
		this.userId = userId;
		if (OmniataEnabled)
			Omniata.Initialize(userId);
	}

	/// <summary>
	/// Ties the player's id to the install that AppsFlyer counts.
	/// </summary>
	public void InitializeAlias()
	{
		if (AppsFlyerEnabled)
			trackCustomEvent("alias", "user_id", userId);
	}

	public void trackCustomEvent(string eventType, Dictionary<string, string> parameters)
	{
		if (OmniataEnabled)
			Omniata.Track(eventType, parameters);
	}

	public void trackCustomEvent(string eventType, string key, string value)
	{
		trackCustomEvent(eventType, Parameters(key, value));
	}

	public void trackRevenueEvent(double total, string currencyCode, Dictionary<string, string> parameters)
	{
		var revenue = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
		revenue["total"] = total.ToString(System.Globalization.CultureInfo.InvariantCulture);
		revenue["currency_code"] = currencyCode;
		trackCustomEvent("revenue", revenue);
	}

	public void trackLoadEvent()
	{
		trackCustomEvent("load", new Dictionary<string, string>());
	}
}
