/*
 * Shows one modal error panel in response to four messenger events, and reports error and
 * disconnect events to tracking first. The panel's title, body and button text come from
 * ConnectionError.GetErrorText, not from the event string. While isOpen is set, every later event
 * is ignored for display until OnRestartClick closes the panel or restarts. Start registers the
 * listeners and then hides the object, and OnDestroy unregisters them.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using Lanes;

public class Hud_ErrorPanel : MonoBehaviour
{
	public UILabel errorTitle;
    public UILabel errorLabel;
    public UILabel labelButton;
	public UIButton restartButton;

    /// <summary>
    /// Detail text of the last tracked error. A repeat of the same text is not tracked again, but
    /// it is still passed to ProcessError.
    /// </summary>
    private string lastText;

	private bool isOpen;

	void Start()
	{
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_DISCONNECT, OnDisconnectEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnOldVersionEventCallback);
        Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_CONTENT_UPDATE, OnContentUpdateEventCallback);

        this.gameObject.SetActive(false);
		isOpen = false;
    }

    void OnDestroy()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, OnErrorEventCallback);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_DISCONNECT, OnDisconnectEventCallback);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_OLD_VERSION, OnOldVersionEventCallback);
        Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_CONTENT_UPDATE, OnContentUpdateEventCallback);
    }

    private void OnErrorEventCallback(string text)
    {
        if (text != lastText && !isOpen)
        {
            const string eventKey = "game_error";
            var senderInfo = new Dictionary<string, string>();
            senderInfo.Add("error_id", ConnectionError.lastError);
            senderInfo.Add("error_details", text);
            TrackingClient.trackCustomEvent(eventKey, senderInfo);
            lastText = text;
        }

        ProcessError(text);
    }

    private void OnDisconnectEventCallback(string text)
    {
        // Null or empty text is ignored entirely, and while the panel is open nothing is tracked
        // or shown.
        if (!string.IsNullOrEmpty(text) && !isOpen)
        {
            const string eventKey = "game_error";
            var senderInfo = new Dictionary<string, string>();
            senderInfo.Add("error_id", "error");
            senderInfo.Add("error_details", text);
            TrackingClient.trackCustomEvent(eventKey, senderInfo);
        	ProcessError(text);
        }
    }
    
    private void OnOldVersionEventCallback(string text)
    {
        if (!string.IsNullOrEmpty(text))
            ProcessError(text);
    }

    private void OnContentUpdateEventCallback(string text)
    {
        if (!string.IsNullOrEmpty(text))
            ProcessError(text);
    }
    
    void ProcessError(string text)
    {
        // Keeps the first error on screen and drops later ones until the panel is closed.
        if (isOpen)
            return;

		gameObject.SetActive(true);
		isOpen = true;

		BoxCollider[] colliders = gameObject.GetComponentsInChildren<BoxCollider>();
		foreach (BoxCollider col in colliders)
		{
			col.enabled = true;
		}
	    
	    if (restartButton)
	    {
	    	restartButton.isEnabled = true;
		}

		string errorTitleString;
		string errorLabelString;
		string restartLabelString;

		ConnectionError.GetErrorText(out errorTitleString, out errorLabelString, out restartLabelString);

		errorTitle.text = errorTitleString;
		errorLabel.text = errorLabelString;
		labelButton.text = restartLabelString;
	}

	public void OnRestartClick()
	{
		if (restartButton)
		{
			// Disabled at once; only the matchmaking branch turns it back on here, and
			// ProcessError re-enables it when the panel opens again.
			restartButton.isEnabled = false;
		}

		// A matchmaking error only closes the panel and leaves the session alone. Any other error
		// restarts the live session, or reloads the GameFlow scene when there is no session.
		if (ConnectionError.lastError == ConnectionError.ERROR_MATCHMAKING)
		{
		    if (restartButton)
            {
                restartButton.isEnabled = true;
            }

            gameObject.SetActive(false);
		    isOpen = false;
		}
		else if (ClientSession.instance != null)
		{
		    ClientSession.instance.Restart();
		}
		else
		{
            SceneManager.LoadSceneAsync("GameFlow");
		}

		// Reset after every click, so a later error without its own id falls back to ERROR_UNSPECIFIED.
		ConnectionError.lastError = ConnectionError.ERROR_UNSPECIFIED;
    }
}
