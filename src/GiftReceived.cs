using UnityEngine;

/// <summary>
/// A gift claimed: who sent it, the token and how many.
/// </summary>
public class GiftReceived : MonoBehaviour
{
	public UILabel username;
	public UISprite icon;
	public UILabel amount;

	public void LoadReceivedGift(ServiceMessages.GiftReceived gift)
	{
		username.text = gift.profile.username;
		icon.spriteName = gift.token.id + "_token2d";
		amount.text = gift.token.quantity.ToString();
	}
}
