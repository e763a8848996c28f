/*
 * Checks that a session start requested from TrackingClient is tracked with country_code "none"
 * when the country lookup's answer carries only an ip.
 */
using System.Linq;
using System.Text;
using OmniataSDK;
using UnityEngine;
using Xunit;

namespace Lanes.Tests.Session
{
	/// <summary>
	/// The analytics client of the start's session (TrackingClient) in Main_Menu, against the lobby stand-in.
	/// </summary>
	public class AnalyticsTests : MenuFixture
	{
		private static int SessionStarts()
		{
			// Track adds under this same lock, so the count cannot race an event being added.
			lock (Omniata.Events)
				return Omniata.Events.Count(e => e.Key == "start_session" && e.Value["country_code"] == "none");
		}

		[Fact]
		public void TheSessionStartIsTrackedWhenTheCountryLookupAnswersWithoutACountry()
		{
			// Lets earlier tracking settle first, so only the call below can raise the count past
			// before.
			UnityHost.RunFrames(100);
			int before = SessionStarts();
			UnityHost.WebResponder = url => url == TrackingClient.countryLookupURL ? Encoding.UTF8.GetBytes("{\"ip\": \"127.0.0.1\"}") : null;

			TrackingClient.instance.TrackStartSession();
			Assert.True(UnityHost.RunUntil(() => SessionStarts() > before, 100));
		}
	}
}
