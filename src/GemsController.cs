/*
 * Rebuilds the gem shop grid on each enable with one ShopGemsButton per SKU, then reports a
 * shop-enter event through IAPManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GemsController : MonoBehaviour {

	public GameObject gem_button_prefab;
	public UIGrid grid_items;

	void OnEnable()
	{
		// Clearing first keeps repeated enables from stacking duplicate buttons.
		NGUITools.DestroyChildren(grid_items.transform);

		foreach(KeyValuePair<string, Lanes.SKU> pair in Lanes.Content.SKUs)
		{
			GameObject gem_go = NGUITools.AddChild(grid_items.gameObject, gem_button_prefab);
			ShopGemsButton gem = gem_go.GetComponent<ShopGemsButton>();
			gem.Initialize(pair.Value.id);
		}

		grid_items.repositionNow = true;

		StartCoroutine(SendTrackEvent());
	}

	private IEnumerator SendTrackEvent()
	{
		// Waiting to frame end means a same-frame disable skips the event.
		yield return new WaitForEndOfFrame();
		if (gameObject.activeSelf)
		{
			IAPManager.instance.trackShopEnter();
		}
	}
}
