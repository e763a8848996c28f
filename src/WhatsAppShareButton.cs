/*
 * Shares localized text through WhatsApp, and destroys its own object at Start when the WhatsApp
 * service is unavailable.
 */
using UnityEngine;

using VoxelBusters.NativePlugins;
using InGame.Utils;

public class WhatsAppShareButton : MonoBehaviour {
    public string shareText;
	// Use this for initialization
	void Start () {
	
        if(!NPBinding.Sharing.IsWhatsAppServiceAvailable())
        {
            Destroy(this.gameObject);
        }
	}

	void OnClick()
    {
        WhatsAppShareComposer whatsAppShareComposer    = new WhatsAppShareComposer();
        whatsAppShareComposer.Text                     = shareText.Localize();

        NPBinding.Sharing.ShowView( whatsAppShareComposer, FinishedSharing );

    }

    /// <summary>
    /// The share result is ignored.
    /// </summary>
    private void FinishedSharing ( eShareResult _result )
    {
    }
}
