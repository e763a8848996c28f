using UnityEngine;

/// <summary>
/// A token the player may ask friends for, with how many; clicking it opens the request.
/// </summary>
public class GiftToken : MonoBehaviour
{
	public UISprite icon;
	public UILabel amount;

	string tokenId;

	public void LoadTokenGift(string id, int quantity)
	{
		tokenId = id;
		icon.spriteName = id + "_token2d";
		amount.text = quantity.ToString();
	}

	public void OnClick()
	{
		NGUITools.FindInParents<PanelFriendsManager>(gameObject).OnGiftRequested(tokenId);
	}
}
