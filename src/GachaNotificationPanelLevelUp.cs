/*
 * Keeps a level-up panel's box counter in step with the number of gachas in the player profile. On
 * enable it hides the tap prompt and shows that count. Once the tweens finish it refreshes the
 * count and, if the box HUD is inactive, broadcasts GACHA_BOX_LEVEL_UP with empty parameters.
 */
using UnityEngine;
using ServiceMessages;
using Common;
using GameObject = UnityEngine.GameObject;

public class GachaNotificationPanelLevelUp : MonoBehaviour {

    public UILabel notification;
    public GameObject tap2continue;
    int gachasinbox = 0;
    public GameObject boxHUD;

    void OnEnable() {
        tap2continue.SetActive(false);
        gachasinbox = PlayerProfile.Instance.data.gachas.Count;
        if (notification) {
            notification.text = gachasinbox.ToString();
            // The counter label is hidden when the count is zero.
            notification.gameObject.SetActive(gachasinbox > 0);
        }
    }

    public void showTap2continue() {
        tap2continue.SetActive(true);
    }

    public void OnTweensFinished() {
        if (notification) {
            // Reads the profile again instead of using gachasinbox, so the label shows any count
            // that changed after OnEnable.
            notification.gameObject.SetActive(PlayerProfile.Instance.data.gachas.Count > 0);
            notification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
        }
        if (!boxHUD.activeSelf) {
            Parameters parameters = new Parameters();
            Messenger<Parameters>.Broadcast(MessengerEventsEnum.GACHA_BOX_LEVEL_UP, parameters);
        }
    }
}
