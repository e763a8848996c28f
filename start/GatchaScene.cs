// The gatcha part of the "Main_Menu" scene that Unity's scene file, prefabs and animator controllers would hold: in the
// gatcha panel, GatchaController with the panel's state machine (SM: wait, drag inside, unlocking, void), the boxes held
// (the draggable first box with the copy it drags, the ones behind it, their count), the end position the box is dropped
// on and tapped, the 3d box with its own animator (empty, over, playing, opening, opened), the slot reel, the reward
// labels, the new hero panel with its buttons and the guaranteed box's renewal; the count of boxes on the header's gatcha
// button.
// MenuScene.Build calls GatchaScene.Build(header) after ShopScene's.
using System.Linq;
using UnityEngine;
using static SceneParts;

public static class GatchaScene
{
	public static void Build(PanelHeaderManager header)
	{
		GameObject badge = Child(header.gridButtons.transform.Find("Button Gatcha").gameObject, "Gatcha Notification", typeof(TweenScale));
		GachaNotifications count = badge.AddComponent<GachaNotifications>();
		count.notification = Child(badge, "notification", typeof(UILabel), typeof(TweenScale)).GetComponent<UILabel>();
		MenuScene.Fill(count);

		GameObject panel = header.panelGatcha;
		Child(panel, "Guaranteed Box", typeof(GuaranteedBoxController));
		GatchaController gatcha = panel.AddComponent<GatchaController>();
		gatcha.panelGatcha = panel;
		gatcha.SM = panel.AddComponent<Animator>();
		gatcha.SM.AddState("Wait");
		gatcha.SM.AddState("Wait_drag_inside", "EnterWait_drag_inside", "ExitWait_drag_inside");
		gatcha.SM.AddState("Unlocking", "EnterUnlocking", "ExitUnlocking");
		gatcha.SM.AddState("Void");
		gatcha.SM.AddTransition("Wait", "Unlocking", "GoToUnlocking");
		gatcha.SM.AddTransition("Wait", "Wait_drag_inside", "IsDragging");
		gatcha.SM.AddTransition("Wait_drag_inside", "Unlocking", "GoToUnlocking");
		gatcha.SM.AddTransition("Wait_drag_inside", "Wait", "!IsDragging");
		gatcha.SM.AddTransition("Unlocking", "Void", "VoidEnter");
		gatcha.SM.AddTransition("Void", "Wait");

		gatcha.gatcha_box = Child(panel, "Gatcha Box 3d", typeof(GatchaBox3d));
		Child(gatcha.gatcha_box, "box");
		gatcha.gatcha3d = gatcha.gatcha_box.AddComponent<Animator>();
		gatcha.gatcha3d.AddState("Base Layer.empty");
		gatcha.gatcha3d.AddState("Base Layer.empty_over");
		gatcha.gatcha3d.AddState("Base Layer.playing");
		gatcha.gatcha3d.AddState("Base Layer.opening");
		gatcha.gatcha3d.AddState("Base Layer.opened", "OnBoxOpened");
		gatcha.gatcha3d.AddTransition("Base Layer.empty", "Base Layer.playing", "isPlaying");
		gatcha.gatcha3d.AddTransition("Base Layer.empty_over", "Base Layer.playing", "isPlaying");
		gatcha.gatcha3d.AddTransition("Base Layer.playing", "Base Layer.opening", "isOpening");
		gatcha.gatcha3d.AddTransition("Base Layer.opening", "Base Layer.opened");
		gatcha.gatcha3d.AddTransition("Base Layer.opened", "Base Layer.empty", "restart");
		// The guaranteed box's model carries its hero's token.
		GameObject guaranteed = UnityHost.CreatePrefab("box_guaranteed");
		GameObject model = UnityHost.CreatePrefab("Box");
		model.transform.SetParent(guaranteed.transform, false);
		UnityHost.CreatePrefab("token", typeof(MeshRenderer)).transform.SetParent(model.transform, false);
		UnityHost.RegisterResource("Gatcha/Boxes/box_guaranteed", guaranteed);

		gatcha.boxesUI = Child(panel, "Boxes");
		gatcha.boxes = Enumerable.Range(0, 3).Select(i => Box(Child(gatcha.boxesUI, "Box " + i, typeof(UISprite)), false)).ToArray();
		gatcha.dragDropRoot = Child(gatcha.boxesUI, "Drag Drop Root");
		gatcha.gatchaBoxDragDrop = Child(gatcha.dragDropRoot, "Gatcha Box", typeof(BoxCollider), typeof(UISprite)).AddComponent<GatchaBoxDragDropItem>();
		gatcha.gatchaBoxDragDrop.prefab = Box(UnityHost.CreatePrefab("Gatcha Box Drag", typeof(UISprite), typeof(GatchaBoxDragDropItem)), true);
		GameObject end = Child(panel, "End Position", typeof(BoxCollider), typeof(TutorialBoxEndpos));
		gatcha.endpos_collider = end.GetComponent<BoxCollider>();
		gatcha.slots = Child(panel, "Slots", typeof(UIWidget));
		gatcha.slotCenter = gatcha.slots.AddComponent<GatchaSlotCenter>();
		gatcha.prizeContainer = Child(panel, "Prize Container", typeof(Animator));
		gatcha.panelNewHeroUnlocked = Child(panel, "Panel New Hero Unlocked");
		Button(gatcha.panelNewHeroUnlocked, "Button View Now", gatcha.newHeroViewNow);
		Button(gatcha.panelNewHeroUnlocked, "Button View Later", gatcha.newHeroViewLater);
		Button(panel, "Button Continue", gatcha.OnButtonContinuePressed);
		gatcha.array_units = new UI2DSprite[0];
		MenuScene.Fill(gatcha);
		gatcha.panelNewHeroUnlocked.SetActive(false);
	}

	/// <summary>
	/// A box's sprite with the token sprite a guaranteed box shows on it.
	/// </summary>
	static GameObject Box(GameObject box, bool prefab)
	{
		GameObject token = prefab ? UnityHost.CreatePrefab("token") : Child(box, "token");
		token.transform.SetParent(box.transform, false);
		token.AddComponent<UISprite>();
		return box;
	}

	static void Button(GameObject parent, string name, EventDelegate.Callback click)
	{
		Child(parent, name, typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(click));
	}
}
