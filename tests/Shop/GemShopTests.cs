/*
 * Opens the gem shop from the gacha panel and buys its first pack. The payment is declined, so the
 * IAP popup shows the failure, and neither the server nor the client profile gains gems or a
 * purchase flag.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	public class GemShopTests : MenuFixture
	{
		[Fact]
		public void BuyingAGemPackWithNoPaymentShowsTheFailureAndGivesNoGems()
		{
			int gems = ServerProfile.gems;
			Click("Button Gatcha");
			Click("Button Gems");
			GemsController shop = GameObject.Find("Panel Gems").GetComponent<GemsController>();
			// One grid item per SKU in the content.
			Assert.Equal(Content.SKUs.Count, shop.grid_items.transform.childCount);

			UICamera.Click(shop.grid_items.transform.GetChild(0).gameObject);
			UnityHost.RunFrames(10);
			GameObject popup = GameObject.Find("PopUp IAP");
			Assert.True(popup.transform.Find("Fail").gameObject.activeSelf);
			Assert.False(popup.transform.Find("succed").gameObject.activeSelf);
			Assert.Equal("PaymentDeclined", popup.transform.Find("Fail/label_error").GetComponent<UILabel>().text);
			// A few more frames give any late reply time to change the gem counts before they are
			// checked.
			UnityHost.RunFrames(10);
			Assert.Equal(gems, ServerProfile.gems);
			Assert.Equal(gems, PlayerProfile.Instance.data.gems);
			Assert.False(PlayerProfile.Instance.data.has_purchased);
		}
	}
}
