using ServiceMessages;
using Lanes;
using UnityEngine;

public class QuestRewardItemController : MonoBehaviour
{	
	public UISprite sprite;
	
	public void SetGacha(ServiceMessages.Gacha gacha)
	{
		// Throws if the gacha type has no entry in the boxes table.
		sprite.spriteName = Content.Boxes[gacha.type.ToString()].image;
	}
}
