using UnityEngine;
using System.Collections;

public class WarLobbyNotifications : MonoBehaviour {
    public UILabel value;
    public UILabel target_value;

    /// <summary>
    /// Clears and hides the value label each time the object is enabled, then starts CheckNewMissions.
    /// </summary>
    void OnEnable()
    {
        value.text = string.Empty;
        value.gameObject.SetActive(false);
        StartCoroutine(CheckNewMissions());
    }

    /// <summary>
    /// After the profile loads, copies target_value's text and visibility into value once a second,
    /// restarting itself as a new coroutine.
    /// </summary>
    IEnumerator CheckNewMissions()
    {
        while(PlayerProfile.Instance.data == null)
        yield return null;
        
        if (value != null && target_value != null)
        {
            value.text = target_value.text;
            value.gameObject.SetActive(target_value.gameObject.activeSelf);
        }

        yield return new WaitForSeconds(1.0f);
        StartCoroutine(CheckNewMissions());
    }
}
