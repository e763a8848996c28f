// Stand-in for the Omniata analytics plug-in, written for this project. There is no analytics service here: the
// component receives the events and keeps them (Events) for whoever wants to look.
using System.Collections.Generic;
using UnityEngine;

namespace OmniataSDK
{
	public class Omniata : MonoBehaviour
	{
		public bool startManually;

		public static string UserId { get; private set; }
		public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public static void Initialize(string userId)
		{
			UserId = userId;
		}

		public static void Track(string eventType, Dictionary<string, string> parameters)
		{
			lock (Events)
				Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventType, parameters));
		}
	}
}
