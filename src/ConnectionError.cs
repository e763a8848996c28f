/*
 * Holds the code of the most recent connection failure and turns it into localized title, body and
 * button text for an error dialog. Callers set lastError first, then call GetErrorText, which
 * combines it with Unity's current reachability state.
 */
using UnityEngine;
using InGame.Utils;

public class ConnectionError {
	public const string ERROR_UNSPECIFIED = "generic";
	public const string ERROR_LOBBY_CONNECT = "lobby_connect";
	public const string ERROR_LOBBY_DISCONNECT = "lobby_disconnect";
	public const string ERROR_LOBBY_TIMEOUT = "lobby_timeout";
	public const string ERROR_LOBBY_NO_INTERNET = "lobby_no_internet";
	public const string ERROR_LOBBY_RECONNECT_SUCCESS = "lobby_reconnect_success";
	public const string ERROR_LOBBY_RECONNECT_FAILED = "lobby_reconnect_failed";
	public const string ERROR_MATCHMAKING = "matchmaking";
	public const string ERROR_GAME_CONNECT = "game_connect";
	public const string ERROR_GAME_DISCONNECT = "game_disconnect";
	public const string ERROR_GAME_TIMEOUT = "game_timeout";
	public const string ERROR_GAME_PING_TIMEOUT = "game_ping_timeout";
	public const string ERROR_CLIENT_UPDATE = "client_update";
	public const string ERROR_CONTENT_UPDATE = "content_update";
	public const string ERROR_CONTENT_DOWNLOAD = "content_download";
	public const string ERROR_FIGHT_DOWNLOAD = "fight_download";
	public const string ERROR_FIGHT_PROFILE = "fight_profile";

	/// <summary>
	/// Shared static state read by GetErrorText; null or a code not listed here falls through to
	/// the reachability-based branches.
	/// </summary>
	public static string lastError;

	public static void GetErrorText(out string title, out string body, out string button) {
		// Only NotReachable counts as offline, so carrier or local network reachability counts as
		// connected even when the servers themselves can't be reached.
		bool connected = Application.internetReachability != NetworkReachability.NotReachable;

		// The update codes are checked before reachability, so they get their own text whether or
		// not the device is online.
		if ( lastError == ERROR_CONTENT_UPDATE || lastError == ERROR_FIGHT_PROFILE || lastError == ERROR_FIGHT_DOWNLOAD ) {
			title = LocUtils.Localize("TID_ERROR_TITLE");
			body = LocUtils.Localize("TID_CONTENT_UPDATE_ERROR_BODY");
		} else if ( lastError == ERROR_CLIENT_UPDATE ) {
			title = LocUtils.Localize("TID_NEW_UPDATE_FORCED_TITLE");
			body = LocUtils.Localize("TID_NEW_UPDATE_FORCED");
		} else if ( connected ) {
			if ( lastError == ERROR_LOBBY_CONNECT || lastError == ERROR_GAME_CONNECT ) {
				title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_MAINTENANCE");
				body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_MAINTENANCE");
			} else {
				title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_CONNECTION");
				body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_CONNECTION");
			}
		} else {
			title = LocUtils.Localize("TID_START_SESSION_ERROR_TITLE_GENERIC");
			body = LocUtils.Localize("TID_START_SESSION_ERROR_BODY_GENERIC");
		}

		// Only a forced client update offers an update button; every other case offers reload.
		if ( lastError == ERROR_CLIENT_UPDATE ) {
			button = LocUtils.Localize("TID_NEW_VERSION_BUTTON_UPDATE");
		} else {
			button = LocUtils.Localize("TID_RELOAD");
		}
	}

}
