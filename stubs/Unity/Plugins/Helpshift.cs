// Stand-in for the Helpshift support plug-in, written for this project. There is no support service here: the
// SDK keeps what it is given (user, metadata, language) and its FAQ screen only logs that it was opened.
using System.Collections.Generic;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk instance;
		public string userIdentifier, language;
		public Dictionary<string, object> metaData = new Dictionary<string, object>();

		public static HelpshiftSdk getInstance() { return instance ?? (instance = new HelpshiftSdk()); }
		public void install(string apiKey, string domainName, string appId) { }
		public void registerForPush(string senderId) { }
		public void registerDelegates() { }
		public int getNotificationCount(bool isAsync) { return 0; }
		public void setUserIdentifier(string id) { userIdentifier = id; }
		public void updateMetaData(Dictionary<string, object> data) { metaData = data; }
		public void setSDKLanguage(string code) { language = code; }
		public void showFAQs(Dictionary<string, object> config) { UnityEngine.Debug.Log("Helpshift stand-in: FAQs shown"); }
	}
}
