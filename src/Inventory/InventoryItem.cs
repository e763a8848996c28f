/*
 * Shows one inventory entry (a material, joker tokens or gems) as an icon with a quantity label.
 * Clicking it broadcasts the material id. The sprite name doubles as the item's name when it is
 * dropped on the wish list.
 */
using ServiceMessages;
using UnityEngine;
using Lanes;

namespace Inventory {
	public class InventoryItem : MonoBehaviour
	{
	
		public UILabel label;
		public UISprite sprite;
	
		string mat_id;
		
		public void InitWithMaterial(ServiceMessages.Material material, int quantity, string mat_id)
		{
			label.text = quantity.ToString();
			sprite.spriteName = material.icon;
			this.mat_id = mat_id;
		}

		/// <summary>
		/// A material the player has none of shows no quantity text. Its icon is looked up in
		/// Content.Materials and drawn from the atlas passed in.
		/// </summary>
		public void InitWithMaterialZero(string mat_id, UIAtlas atlas)
		{
			label.text = string.Empty;

			sprite.spriteName = Lanes.Content.Materials [mat_id].icon;
			sprite.atlas = atlas;

			this.mat_id = mat_id;
		}

		/// <summary>
		/// Only the two material initializers set mat_id. For joker tokens and gems it keeps
		/// whatever value it had, which is null on a new component.
		/// </summary>
		public void InitWithJokerTokens(ServiceMessages.Token token, int quantity)
		{
			label.text = quantity.ToString();
			sprite.spriteName = "icon_toker_joker";
		}

		public void InitWithGems(int gems) {
			label.text = gems.ToString();
			sprite.spriteName = "icon_currency";
		}

		public string ItemName() {
			return sprite.spriteName;
		}

		void OnClick() {
			Messenger<string>.Broadcast(MessengerEventsEnum.MATERIAL_CLICKED, mat_id);
		}
	
	}
}
