using UnityEngine;

/// <summary>
/// A gem pack's button in the gem shop: a click buys the pack (a Content.SKUs key) through the store.
/// </summary>
public class ShopGemsButton : MonoBehaviour
{
	string productId;

	public void Initialize(string productId)
	{
		this.productId = productId;
	}

	void OnClick()
	{
		IAPManager.instance.OnPurchaseClicked(productId);
	}
}
