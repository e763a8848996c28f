using UnityEngine;

using VoxelBusters.NativePlugins;
using InGame.Utils;

public class ShareSheetButton : MonoBehaviour {
    public string text;
    public GameObject icon_ios;
    public GameObject icon_android;

	void Start () {
        if(icon_ios)
            icon_ios.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
        if(icon_android)
            icon_android.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
	}
    void OnClick () {

        ShareSheet shareSheet = new ShareSheet();
        shareSheet.Text = text.Localize();

#if UNITY_IPHONE
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
#endif

        NPBinding.Sharing.ShowView( shareSheet, FinishedSharing );
        TrackingClient.trackCustomEvent("social_action", Tracking.Parameters(
        "action_id", "share_invite",
        "action_sub_id", string.Empty));
}
    private void FinishedSharing (eShareResult _result) {
    }
}
