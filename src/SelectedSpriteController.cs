/*
 * Slides a selection marker under the clicked menu button and plays the matching button's scale
 * tween forward while reversing all the others. More-options buttons are ignored.
 */
using UnityEngine;
using System;

public class SelectedSpriteController : MonoBehaviour {
	Vector3 targetPos;
	public Transform grid;
	public TweenScale twInventory;
	public TweenScale twGacha;
	public TweenScale twWar;
	public ButtonTween[] buttonTweens;
	public GameObject init_pos;

	void Awake()
	{
	}

	public void OnButtonClicked(GameObject go)
	{
		var menuButtonController = go.GetComponent<MenuButtonController>();
		// Since && binds tighter than ||, this returns for a MenuButtonController flagged
		// bIsMoreOptions or for any object with a MoreOptionsController.
		if (menuButtonController != null && menuButtonController.bIsMoreOptions || go.GetComponent<MoreOptionsController>() != null)
			return;
		
		// Only x moves. For example, a grid x of -200 and a button x of 150 give a target x of
		// -50, reached over 0.25 s.
		targetPos = new Vector3(
			grid.localPosition.x + go.transform.localPosition.x,
			transform.localPosition.y,
			transform.localPosition.z
		);
		TweenPosition.Begin(this.gameObject,0.25f,targetPos);
		
		foreach (var item in buttonTweens)
		{
			// Buttons are matched to tweens by GameObject name. The matching tween's object is
			// activated before it plays forward.
			if(go.name == item.buttonName)
			{
				NGUITools.SetActive(item.tween.gameObject, true);
				item.tween.PlayForward();
			}
			else item.tween.PlayReverse();
		}
	}
	
	[Serializable]
	public struct ButtonTween
	{
		public string buttonName;
		public TweenScale tween;
	}
}
