/*
 * Drag source for a stack of boxes. When a drag starts, it spawns an enlarged copy of the prefab
 * that shows the first owned box and its token. The live touch is then handed to that copy, which
 * carries the drag. Releasing the copy over a TutorialBoxEndpos starts unlocking. Every release
 * clears the controller's IsDragging flag and destroys the copy.
 */
using UnityEngine;

public class GatchaBoxDragDropItem : UIDragDropItem {
	public bool Dragging {
		get {
			return dragging;
		}
	}

	public GameObject prefab;
	private bool dragging = false;
	protected override void Awake() {
		base.Awake();
	}

	public override void StartDragging() {
		if (!prefab) {
			return;
		}
		if (!interactable) {
			return;
		}
		// Only a source that is not dragging spawns a copy; the spawned copy is marked mDragging,
		// so it never spawns another.
		if (!mDragging) {
			mPressed = false;
			// The copy is a sibling of this item. It is moved 80 left and 40 up and scaled by 1.4.
			var gachaBoxDrag = NGUITools.AddChild(this.transform.parent.gameObject, prefab);
			gachaBoxDrag.transform.localPosition = new Vector3(
				this.transform.localPosition.x - 80, 
				this.transform.localPosition.y + 40, 
				this.transform.localPosition.z);
			gachaBoxDrag.transform.localRotation = this.transform.localRotation;
			gachaBoxDrag.transform.localScale = new Vector3(
				this.transform.localScale.x*1.4f,
				this.transform.localScale.y*1.4f, 
				this.transform.localScale.z*1.4f);

				// Assumes at least one box is owned, since it reads gachas[0].
				var firstBox = Lanes.Content.Boxes[PlayerProfile.Instance.data.gachas[0].type.ToString()];
				gachaBoxDrag.GetComponent<UISprite>().spriteName = firstBox.image;
				var token = gachaBoxDrag.transform.FindChild("token");
				// Only "Guaranteed" boxes show a token sprite, named after that box's token plus
				// "_token2d".
				if (PlayerProfile.Instance.data.gachas[0].type == "Guaranteed") {
					var tokenImg = Lanes.Content.GuaranteedBoxes[PlayerProfile.Instance.data.gachas[0].guaranteed_id.ToString()].token + "_token2d";
					token.GetComponent<UISprite>().spriteName = tokenImg;
					token.gameObject.SetActive(true);
				} else {
					token.gameObject.SetActive(false);
				}
			// Moves the pressed touch to the copy so later drag and release events reach it and
			// not this item.
			if (mTouch != null && mTouch.pressed == gameObject) {
				mTouch.current = gachaBoxDrag;
				mTouch.pressed = gachaBoxDrag;
				mTouch.dragged = gachaBoxDrag;
				mTouch.last = gachaBoxDrag;
			}
			GatchaBoxDragDropItem ddItem = gachaBoxDrag.GetComponent<GatchaBoxDragDropItem>();
			ddItem.mTouch = mTouch;
			ddItem.mPressed = true;
			ddItem.mDragging = true;
						
			ddItem.Start();
			ddItem.OnDragDropStart();
			if (UICamera.currentTouch == null) {
				UICamera.currentTouch = mTouch;
			}
			// This item drops the touch and gets press and hover set to false so it leaves its
			// pressed look.
			mTouch = null;
			UICamera.Notify(gameObject, "OnPress", false);
			UICamera.Notify(gameObject, "OnHover", false);
			GatchaController.GetSM().SetBool("IsDragging", true);
			dragging = true;
		}
	}

	protected override void OnDragDropRelease(GameObject surface) {
		TutorialBoxEndpos end = surface != null ? surface.GetComponent<TutorialBoxEndpos>() : null;
		if (end) {
			GatchaController.GetSM().SetTrigger("GoToUnlocking");
			Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_DRAG);
		}
		GatchaController.GetSM().SetBool("IsDragging", false);
		// This runs on the dragged copy, so the copy is destroyed on every drop, whether or not it
		// hit the endpoint.
		NGUITools.Destroy(gameObject);
		dragging = false;
	}

}
