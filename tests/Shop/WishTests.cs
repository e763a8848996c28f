/*
 * Checks the army panel's wish. A saved material wish shows the material sprite. A token wish set
 * through SetWish reaches the lobby and shows the hero's token sprite. A card released over
 * nothing returns to its parent.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	public class WishTests : MenuFixture
	{
		[Fact]
		public void TheArmyPanelShowsTheSavedWishAsAMaterialOrAToken()
		{
			OnServer(p => p.pub.wish = "material_iron");
			Click("Button Army");
			Inventory.WishController wish = GameObject.Find("Wish").GetComponent<Inventory.WishController>();
			Assert.True(wish.materialGameObject.activeSelf);
			Assert.False(wish.tokenGameObject.activeSelf);
			Assert.Equal("material_iron", wish.materialSprite.spriteName);

			// A new wish reaches the server; showing the saved one sends nothing.
			wish.SetWish("Knight");
			// The lobby holds only this player's profile, so Single finds the one to poll.
			Assert.True(UnityHost.RunUntil(() => lobby.Profiles.Values.Single().pub.wish == "Knight", 200));
			Assert.True(wish.tokenGameObject.activeSelf);
			Assert.False(wish.materialGameObject.activeSelf);
			Assert.Equal("Knight_token2d", wish.tokenSprite.spriteName);

			// A card dragged over nothing goes back where it was.
			GameObject card = new GameObject("Card", typeof(BoxCollider));
			card.transform.parent = wish.transform;
			card.AddComponent<Inventory.DrawToWish>().destroyFromClone = new GameObject[0];
			UICamera.DragAndDrop(card, null, new Vector2(0, 100));
			Assert.Same(wish.transform, card.transform.parent);
		}
	}
}
