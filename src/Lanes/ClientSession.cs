using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;
using UnityEngine;
using LanesNetwork;
using InGame.Utils;

using game;

namespace Lanes {
	public class ClientSession : MonoBehaviour {
		public delegate void Callback(Message m);
		public delegate void CallbackSession();

        public int tcpPort = 50051;

		private const float RELOAD_TIME_SECS = 30f;
		private const float PING_TIME = 30f;
        private float NETWORK_OPERATION_TIMEOUT = 5f;
        private const float MAX_RESPONSE_TIME = 5f;

		public bool localhost = false;
		public bool useCustomIP = false;
		public string customIP = "";
		// Where the newest client's store address is read from: a setting, pointed at this machine.
		public string updateInfoURL = "http://127.0.0.1:1/lanes.json";
        private Queue<Message> messages = new Queue<Message>();
		private object locker = new object();

		public Callback OnMessage;

		// Static
		private static AsynchronousClient client;
		/// <summary>
		/// Kept static with the client so it survives the GameFlow scene reload; when set, the next
		/// Awake drops the shared client and a fresh login happens.
		/// </summary>
		private static bool forceClientLogin = false;

		public string UserId { get; private set; }

		public static ClientSession instance { get; private set; }

		private string DeviceId;
		private string serverIP = "a.lanes-game.example";
		public bool IsClientLogged = false;
		private string _errorMsg = string.Empty;

		private ServiceMessages.PlayerProfileData profile;
		private PhotonGameClient gameClient;

		// Timeout when pause the game
		private bool isPaused = false;
		private bool restartOnResume = false;
		private DateTime pausedTime;

        public static bool IsConnected {
            get { return instance != null && client != null && client.IsConnected && instance.IsClientLogged; }
        }

		private bool _isConnected = false;
		private bool _isError = false;
		private bool _isRestarting = false;
		private bool _isReconnecting = false;
		private bool _oldVersion = false;
		private bool _contentUpdate = false;

		private float pingTimer = 0;
		private float responseTimer = 0;

		private bool _stopTimeout = false;
		private bool _stopCheckConnection = false;

        private static IEnumerator timeoutCoroutine;
        private static IEnumerator checkConnection;

		private static string GetDeviceId() {
			return AndroidDeviceId.generateDeviceUniqueIdentifier();
		}

		private string GetLoginString(string deviceId, string username) {

			Dictionary<string, object> authInfo = new Dictionary<string, object> {
				{ "deviceId", deviceId },
				{ "username", username },
				{ "language", LocUtils.GetLanguage() },
				{ "platform", Application.platform },
				{ "version", Globals.ServerVersion },
				{ "clientVersion", Application.version }
			};

			authInfo.Add("chk", Downloader.LoadContentChecksum());
			
			return Lanes.MiniJSON.Json.Serialize(authInfo);
		}

		// Use this for initialization
		void Awake () {
			instance = this;
			LocUtils.LoadKeptLocalization();
			Messenger<string>.AddListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
			gameClient = FindObjectOfType<PhotonGameClient>();

            if (client != null)
            {
				UserId = client.UserId;
            }

			if ( forceClientLogin ) {
				forceClientLogin = false;
				client = null;
			}
		}
			
		IEnumerator Start() {
			string deviceId = GetDeviceId();
			BannedID.id = deviceId;
            string platform = "android";

			// Get server ip/content url targeted at this version
            string serverURL = string.Format("http://{0}/{1}/{2}", string.Empty, platform, Globals.ServerVersion);
			WWW www = new WWW(serverURL);
			
			yield return www;
			
			// On failure the built-in serverIP is kept.
			if (string.IsNullOrEmpty(www.error))
			{
				serverIP = www.text;
				Debug.Log("ClientSession.Start : serverIP=" + serverIP);
			}
			
			Connect(deviceId);
		}

		void Update() {
			
			// instance is set in Awake, so the most recently created session wins and older ones
			// deactivate.
			if ( instance != null && instance != this ) {
				gameObject.SetActive( false );
			}

			// Set from the connect callback, but onConnected waits until ProfileLoaded has set
			// UserId; if the profile fails to parse, it never runs.
			if ( _isConnected ) {
				if (!string.IsNullOrEmpty(UserId))
				{
					_isConnected = false;
					onConnected();
				}
			}

			// Coroutines are stopped here rather than inside onError, which may run from a client
			// callback; the flags carry the request to the next frame.
			if ( _stopTimeout ) {
				_stopTimeout = false;
				StopCoroutine( timeoutCoroutine );
			}

			if ( _stopCheckConnection ) {
				if ( checkConnection != null )
					StopCoroutine( checkConnection );
				checkConnection = null;
				_stopCheckConnection = false;
			}

			if ( _isError ) {
				_isError = false;

                // During a battle the lobby loss is not reported; a fresh login is forced for the
                // next scene load instead.
                if ( gameClient!=null && gameClient.IsConnected ) {
                    Debug.LogWarning("Client disconnected from Lobby, will reconnect after battle");
                    forceClientLogin = true;
                } else if ( !_isReconnecting ) {
					Debug.LogWarning("Client disconnected, attempting reconnection...");
					_isReconnecting = true;
					client = null;
					Connect(DeviceId);
				} else { // Already trying to reconnect
					if ( _isReconnecting ) {
						_isReconnecting = false;
						if(ConnectionError.lastError == ConnectionError.ERROR_LOBBY_CONNECT) {
							ConnectionError.lastError = ConnectionError.ERROR_LOBBY_RECONNECT_FAILED;
						}
						Debug.LogWarning("Client reconnection failed!");
					}
					Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, _errorMsg);
				}
			}

			if ( IsConnected ) {
				if ( pingTimer > 0 ) {
					pingTimer -= Time.deltaTime;
					if ( pingTimer <= 0 ) {
						Send("Ping");
					}
				}

				if ( responseTimer > 0 ) {
					responseTimer -= Time.deltaTime;
				}
			}

			checkMessages();
		}

		void OnDestroy() {
			Messenger<string>.RemoveListener(MessengerEventsEnum.LANGUAGE_CHANGED, LanguageChanged);
			// Clears callbacks on the static client so it does not call into this destroyed
			// component.
			if( instance == this && client != null) {
				client.connectedCallback = null;
				client.receiveCallback = null;
				client.errorCallback = null;
			}
		}

		void OnApplicationPause(bool pause) {
			Debug.Log("ClientSession.OnApplicationPause : pause=" + pause);
			
			if (pause) {
				// A pause during a purchase, a social or services login, the help screen or an ad
				// is not tracked, so returning from it never restarts the session.
				bool pausePossible = !IAPManager.PurchaseInProgress 
					&& !SocialManager.LoginInProgress 
					&& !GameServicesManager.LoginInProgress 
					&& !HelpShiftManager.IsOpen
					&& !AdsController.IsPlaying;
				
				if (!isPaused && pausePossible) {
					isPaused = true;
					pausedTime = DateTime.Now;
					Send("ProfileFlush");
				}
			}
			else {
				if (isPaused) {
					isPaused = false;
					// For example, with RELOAD_TIME_SECS at 30, a 45 s pause reloads the session
					// and a 10 s pause keeps it, unless an error arrived while paused.
					if ((DateTime.Now - pausedTime).TotalSeconds >= RELOAD_TIME_SECS || restartOnResume) {
						TrackingClient.instance.TrackStartSession();
						restartOnResume = false;
						Restart();
					}
				}
			}
		}

		void OnApplicationQuit() {
			Debug.Log("ClientSession.OnApplicationQuit");

			// Close all the connections
			if (client != null) {
				client.ShutdownClient();
				client = null;
			}
		}

		private void Connect(string deviceId) {
			DeviceId = deviceId;

            if (client == null) {
				IsClientLogged = false;

				timeoutCoroutine = TimeoutCoroutine();
				StartCoroutine( timeoutCoroutine );

				client = new AsynchronousClient(tcpPort, onReceive, onError);
				// localhost takes precedence over the custom IP, which takes precedence over the
				// fetched server IP.
				client.serverIP = localhost ? "127.0.0.1" : useCustomIP ? customIP : serverIP;

				string username = LocUtils.Localize("TID_YOU");
				string loginString = GetLoginString(deviceId, username);

				// The callback clears itself so LoginExtended is sent once per client.
				client.StartClient(() => {
					Send("LoginExtended", loginString);
					client.connectedCallback = null;
					_isConnected = true;
				});

				Debug.Log("Client is started");
			}
			else {           
                // Reusing the static client: the previous instance nulled its callbacks in
                // OnDestroy, so they are pointed at this instance.
                UserId = client.UserId;
                IsClientLogged = true;

                client.receiveCallback = onReceive;
				client.errorCallback = onError;

				Messenger.Broadcast(MessengerEventsEnum.SESSION_REFRESH);
			}
		}

        private IEnumerator WaitContentAndStartSession()
        {
            while (!Downloader.AllDownloaded)
            {
                yield return null;
            }

            Debug.Log("Content downloaded.");

            // This value only affects timeout coroutines started later; the one stopped below has
            // already used the old value.
            NETWORK_OPERATION_TIMEOUT = Content.Globals.GetFloat("NETWORK_OPERATION_TIMEOUT");

            StopCoroutine( timeoutCoroutine );

            Messenger.Broadcast(MessengerEventsEnum.CONTENT_LOADED, MessengerMode.DONT_REQUIRE_LISTENER);

			if ( _isReconnecting ) {
				_isReconnecting = false;
				TrackingClient.trackCustomEvent( "game_error", new Dictionary<string, string>() {
					{ "error_id", ConnectionError.ERROR_LOBBY_RECONNECT_SUCCESS }, 
					{ "error_details", string.Empty }
				});
				if( OnSessionRestart != null ) {
					OnSessionRestart();
				}
			}

			BroadcastMessage("OnSessionStart", SendMessageOptions.DontRequireReceiver);
        }

		public void Send(string type, params object[] parameters) {
			Message m = Message.Create(type);
			foreach(object o in parameters)	{
				m.Add(o);
			}
			Send(m);
		}

		public void Send(Message m) {
            if (client == null)
                return;
			GameRequest game_request = m.ToGameRequest();

			MemoryStream outstr = new MemoryStream();
			GameProtoSerializer serializer = new GameProtoSerializer();
			serializer.Serialize(outstr, game_request);
			client.Send( outstr.ToArray() );

			// Each send pushes the ping back, so Ping only goes out after 30 s without any
			// outgoing message.
			pingTimer = PING_TIME;
			responseTimer = MAX_RESPONSE_TIME;
		}

		public CallbackSession OnSessionRestart;

		private void onConnected() {
			StopCoroutine( timeoutCoroutine );

			Debug.Log("Session started.");

			timeoutCoroutine = TimeoutCoroutine();
			StartCoroutine( timeoutCoroutine );

			checkConnection = CheckConnection();
			StartCoroutine( checkConnection );
			
			StartCoroutine(WaitContentAndStartSession());
		}

		private void onReceive(byte[] bytes) {
			using (MemoryStream stream = new MemoryStream(bytes)) {

				GameProtoSerializer serializer = new GameProtoSerializer();
		        GameReply rep = (GameReply)serializer.Deserialize(stream, null, typeof(GameReply));
				lock(locker) {
					messages.Enqueue(new Message(rep));
				}
			}
		}

		private void onError(string message) {
			Debug.Log("ClientSession.onError : " + message);

			if ( _isRestarting ) {
				Debug.Log("ClientSession.onError : client is restarting...");
			}

			if ( localhost ) {
				Debug.LogError("The error happened while having 'localhost' enabled, was that intended?");
			}

			_stopTimeout = true;
			_stopCheckConnection = true;

			if ( client != null ) {
				client.ShutdownClient();
			}
			client = null;

			// While paused, the error is turned into a restart on resume instead of a reconnect
			// attempt; during a restart it is not reported at all.
			if ( isPaused ) {
				restartOnResume = true;
			} else {
				if ( !_isRestarting ) {
					_isError = true;
					_errorMsg = message;
				}
			}

			PhotonGameClient.RoomId = string.Empty;
		}

		private void LanguageChanged(string language) {
			Send("ProfileSetLanguage", LocUtils.GetLanguage());
		}

		private void checkMessages() {
			lock(locker) {
				while (messages.Count > 0) {
					responseTimer = 0;

					Message m = messages.Dequeue();

					if (m.Type == "LoginResponse") {
						onLoginResponse(m);
						// Leaving the loop here defers the remaining queued messages to the next
						// frame, and login responses are not passed to OnMessage.
						break; // Let the editor breathe
					}

					if (m.Type == "ChecksumUpdated") {
						onChecksumUpdated(m.GetString(0), m.GetString(1));
					}

					else if ( m.Type == "Received" ) { // Ignore these
						// Received acknowledgements are not forwarded either, and they also end
						// this frame's processing.
						break; // Let the editor breathe
					}

					else if ( m.Type == "ProfileLoaded" ) {
						setProfile(m);
					}

					if (OnMessage == null) {
						Debug.LogWarning("No Message handler set for " + m.Type + " for " + DeviceId);
					}
					else {
						OnMessage(m);
					}
				}
			}
		}

		private void onLoginResponse(Message message) {
			Debug.Log("Login response: " + message.GetString(0));

			var response_obj = Lanes.MiniJSON.Json.Deserialize(message.GetString(0)) as Dictionary<string, object>;
			// A login error forces a brand new client on the next scene load.
			if (response_obj.ContainsKey("error")) {
				forceClientLogin = true;
				ConnectionError.lastError = ConnectionError.ERROR_LOBBY_CONNECT;
				Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_ERROR, response_obj["error"].ToString()); 
				return;
			}

			// Check Version
			string newVersion = null;
			if ( response_obj.ContainsKey("version") ) { 
				string server_version = response_obj["version"].ToString();
				Debug.Log("Expected version: " + Globals.ServerVersion + ", Server version: " + server_version);
				if (Globals.ServerVersion != server_version) {
					newVersion = server_version;
					_stopTimeout = true;
					_oldVersion = true;
				}
			} 

			// Check Client Version
			if ( response_obj.ContainsKey("clientVersion") ) { 
				string server_client_version = response_obj["clientVersion"].ToString();
				Debug.Log("Expected client version: " + Application.version + ", actual version: " + server_client_version);
				newVersion = server_client_version;
				_stopTimeout = true;
				_oldVersion = true;
			}

			if ( _oldVersion ) {
				string body = LocUtils.Localize("TID_NEW_UPDATE_FORCED", newVersion);
				ConnectionError.lastError = ConnectionError.ERROR_CLIENT_UPDATE;
				Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_OLD_VERSION, body);
				return;
			}

			// Point this client to the specified url for the game if one is returned
			if ( response_obj.ContainsKey("gameURLs") ) { 
				List<object> game_urls = response_obj["gameURLs"] as List<object>;
				if(game_urls.Count > 0) {
					// Only the first game URL is used.
					PhotonBaseClient.MasterAddress = game_urls[0].ToString();
				}
			}

			// Start Downloading content
			if ( response_obj.ContainsKey("chk") && response_obj.ContainsKey("contentURLs")) {
				Dictionary<string, object> checksums = response_obj["chk"] as Dictionary<string, object>;
				Dictionary<string, object> urls = response_obj["contentURLs"] as Dictionary<string, object>;
				StartCoroutine(Downloader.DownloadFromURLs(checksums, urls));
			}
			// If no checksum and/or url provided start default download
			else {
				StartCoroutine(Downloader.Download());
			}

			// Only reached when there is no login error and no version mismatch.
			IsClientLogged = true;
		}

		public void onChecksumUpdated(string filename, string checksum) {
			Debug.LogWarning("ClientSession.onChecksumUpdate : filename=" + filename + ", checksum=" + checksum);
			Downloader.onChecksumUpdated( filename, checksum );

			// Reload session in case important content has changed	
			if ( filename != Globals.LocalizationFile && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.StartsWith("Battle_") == false )
			{
				Send( "ProfileFlush" );
				_contentUpdate = true;
				string body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
				ConnectionError.lastError = ConnectionError.ERROR_CONTENT_UPDATE;
				Messenger<string>.Broadcast(MessengerEventsEnum.GAME_ON_CONTENT_UPDATE, body);
			}
			else
			{
				forceClientLogin = true;
			}
		}

		private void setProfile(Message m) {
			try {
                Debug.Log("Set profile for " + DeviceId);
                profile = new PlayerProfileData();
                profile.ParseFromMessage(m);

				// Note player_id
				UserId = profile.pub.id;
                client.UserId = profile.pub.id;

                Debug.Log("Profile Loaded for " + DeviceId + ", userId=" + profile.pub.id);
			}
			catch ( Exception ) {
				Debug.LogError("There was an error parsing your player profile. Your client may be outdated or pointing to the wrong server.");
			}
		}

		public void RestartClient() {
			forceClientLogin = true;
			Restart();
		}

		public void Restart() {
			Debug.Log("ClientSession.Restart");

			// An outdated client opens the store instead of reloading the scene.
			if ( _oldVersion ) {
				_oldVersion = false;

				StartCoroutine( UpdateClient() );
				return;
			}

			// The GameFlow load creates a new session, which reconnects through Start because
			// client is null here.
			_isRestarting = true;

			if ( _contentUpdate ) {
				_contentUpdate = false;
			}
			if ( client != null ) {
				client.ShutdownClient();
			}

			client = null;
			UnityEngine.SceneManagement.SceneManager.LoadScene( "GameFlow" );
		}

		private IEnumerator UpdateClient() {
			string updateUrl = "market://details?id=com.example.lanes";

			WWW serverRequest = new WWW(updateInfoURL);
			yield return serverRequest;
			// The store address above is kept when the request fails or the reply has no
			// updateURL.
			if (string.IsNullOrEmpty(serverRequest.error))
			{
				var responseObj = Lanes.MiniJSON.Json.Deserialize(serverRequest.text) as Dictionary<string, object>;
				if ( responseObj != null && responseObj.ContainsKey("updateURL") ) {
					updateUrl = responseObj["updateURL"].ToString();
				}
			}
			Application.OpenURL( updateUrl );
		}

		// Co-Routine when a Network Operation is triggered
		private IEnumerator TimeoutCoroutine() {
            // Three waits of NETWORK_OPERATION_TIMEOUT: with the default 5 s, the lobby_timeout
            // error fires after 15 s unless the coroutine is stopped first.
            for (int i = 0; i < 3; i++) {
                yield return new WaitForSeconds(NETWORK_OPERATION_TIMEOUT);
                Debug.LogWarning(string.Format("Connection timeout warning {0} {1}", i + 1, DateTime.Now.ToLongTimeString()));
            }

            Debug.LogWarning("Disconnecting " + DateTime.Now.ToShortTimeString());

			ConnectionError.lastError = ConnectionError.ERROR_LOBBY_TIMEOUT;
            onError("Connection timeout");
		}
		
		private IEnumerator CheckConnection() {
			if ( client != null ) {
				if (Application.internetReachability == NetworkReachability.NotReachable) {
					ConnectionError.lastError = ConnectionError.ERROR_LOBBY_NO_INTERNET;
					onError("Connection lost");
                } else {
					yield return new WaitForSeconds(5f);
					// Each check starts a fresh instance and stores it, so Update can stop
					// whichever one is current; polling ends once client is null.
					checkConnection = CheckConnection();
					StartCoroutine( checkConnection );
                }
			}
		}
	}
}
