/*
 * Plays the gacha panel through the UI against the server profile. The first test opens three
 * boxes, one of them guaranteed, by dragging each onto the end position. It checks each reward's
 * text tap by tap against the GachaAnswer messages, and at the end compares the server's gems,
 * tokens and hero levels with the sum of all rewards. The second test clears the wood box's slots
 * so that opening a box shows the new-hero panel. It then leaves the panel and reopens it,
 * expecting it idle and showing no boxes.
 */
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	public class GachaTests : MenuFixture
	{
		[Fact]
		public void BoxesDroppedOnTheEndPositionOpenAndShowEachRewardTapByTap()
		{
			// Three boxes, so the count label reads x3 and the header badge reads 3 once it
			// catches up.
			OnServer(p => p.gachas.AddRange(new[] { new ServiceMessages.Gacha { type = "box_wood" }, new ServiceMessages.Gacha { type = "Guaranteed", guaranteed_id = 3 }, new ServiceMessages.Gacha { type = "box_silver" } }));
			int gems = ServerProfile.gems, loads = 0;
			// Token quantities before opening, keyed by id; an id missing here counts from 0 at
			// the end.
			Dictionary<string, int> tokens = ServerProfile.tokens.ToDictionary(t => t.id, t => t.quantity);
			System.Action onLoaded = () => loads++;
			// Counts PROFILE_LOADED events: one when the panel opens, then one more per opened
			// box, so after box i the count is i + 2.
			Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);
			Click("Button Gatcha");
			// The panel asks for a guaranteed box on offer, with a reload.
			Assert.True(UnityHost.RunUntil(() => loads == 1, 100));
			Assert.NotEqual(0, ServerProfile.guaranteed_box.id);
			GatchaController gatcha = GameObject.Find("Panel Gatcha").GetComponent<GatchaController>();
			GameObject box = gatcha.gatchaBoxDragDrop.gameObject, end = GameObject.Find("End Position");
			Assert.Equal("x3", gatcha.boxesNum.text);
			// The header's count catches up with the reloaded profile on its next check.
			UILabel count = GameObject.Find("Gatcha Notification").GetComponent<GachaNotifications>().notification;
			Assert.True(UnityHost.RunUntil(() => count.text == "3", 100));
			Assert.Equal("Necromancer_token2d", gatcha.boxes[1].transform.Find("token").GetComponent<UISprite>().spriteName);

			// A drop on the boxes area opens nothing: the server still holds all three boxes.
			UICamera.DragAndDrop(box, gatcha.boxesUI, new Vector2(0, 200));
			UnityHost.RunFrames(30);
			Assert.Equal(3, ServerProfile.gachas.Count);
			// Released over nothing, the copy goes and the panel stops dragging.
			UICamera.DragAndDrop(box, null, new Vector2(0, 200));
			UnityHost.RunFrames(5);
			Assert.Single(Object.FindObjectsOfType<GatchaBoxDragDropItem>());
			Assert.False(gatcha.SM.GetBool("IsDragging"));

			List<GachaAnswer> answers = new List<GachaAnswer>();
			// Each GachaAnswer is parsed and kept in arrival order, so answers[i] holds the
			// rewards of the i-th box.
			ClientSession.instance.OnMessage += m => { if (m.Type == "GachaAnswer") { answers.Add(new GachaAnswer()); answers.Last().ParseFromMessage(m); } };
			for (int i = 0; i < 3; i++)
			{
				UICamera.DragAndDrop(box, end, new Vector2(0, 200));
				Assert.True(UnityHost.RunUntil(() => answers.Count == i + 1, 100));
				foreach (Bundle reward in answers[i].rewards)
				{
					Assert.True(UnityHost.RunUntil(() => gatcha.tap_to_continue.activeSelf || gatcha.panelNewHeroUnlocked.activeSelf, 200));
					// A hero unlock shows the new-hero panel instead of the tap prompt; View Later
					// moves on, with no text to check.
					if (reward.heroUnlock != string.Empty)
					{
						UICamera.Click(GameObject.Find("Button View Later"));
						continue;
					}
					// The expected text uses the first token, else the first material, else the
					// gems. For gems the description label is disabled, so the actual text is a
					// space plus the number label, matching " x" plus the count.
					string shown = reward.tokens.Count > 0 ? LocUtils.Localize(Content.Tokens[reward.tokens[0].id].name) + " x" + reward.tokens[0].quantity
						: reward.materials.Count > 0 ? LocUtils.Localize(Content.Materials[reward.materials[0].id].tid_name) + " x" + reward.materials[0].quantity : " x" + reward.gems;
					Assert.Equal(shown, (gatcha.label_reward_description.enabled ? gatcha.label_reward_description.text : "") + " " + gatcha.label_reward_num.text);
					// A tap on the end position moves on to the next reward.
					UICamera.Click(end);
				}
				// The last tap reloads the profile.
				Assert.True(UnityHost.RunUntil(() => loads == i + 2, 100));
			}
			Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, onLoaded);

			Assert.Empty(ServerProfile.gachas);
			Assert.Equal(LocUtils.Localize("TID_GATCHA_NO_MAGIC_BOXES"), gatcha.title.text);
			Assert.False(gatcha.gatchaBoxDragDrop.interactable);
			// Bundle.Pack sums the rewards of all three boxes, so gems and tokens are checked as
			// totals.
			Bundle total = Bundle.Pack(answers.SelectMany(a => a.rewards).ToList());
			Assert.Equal(gems + total.gems, ServerProfile.gems);
			foreach (var token in total.tokens)
				Assert.Equal(tokens.GetValueOrDefault(token.id) + token.quantity, ServerProfile.tokens.Single(t => t.id == token.id).quantity);
			// Each hero a box unlocked must now have a level above 0 on the server.
			foreach (Bundle hero in answers.SelectMany(a => a.rewards).Where(r => r.heroUnlock != string.Empty))
				Assert.True(ServerProfile.units.Single(u => u.name == hero.heroUnlock).level > 0);
		}

		[Fact]
		public void ABoxEndingWithANewHeroLeavesThePanelReadyWhenOpenedAgain()
		{
			// With the wood box's slots cleared in the lobby's metadata, opening it leads to the
			// new-hero panel awaited below.
			lobby.Meta.boxes["box_wood"].slots.Clear();
			OnServer(p => p.gachas.Add(new ServiceMessages.Gacha { type = "box_wood" }));
			Click("Button Gatcha");
			GatchaController gatcha = GameObject.Find("Panel Gatcha").GetComponent<GatchaController>();
			UICamera.DragAndDrop(gatcha.gatchaBoxDragDrop.gameObject, GameObject.Find("End Position"), new Vector2(0, 200));
			Assert.True(UnityHost.RunUntil(() => gatcha.panelNewHeroUnlocked.activeSelf, 300));
			Click("Button View Later");
			Click("Button Army");
			Click("Button Gatcha");
			// isPlaying is static, so a value left set would outlive the panel.
			Assert.False(GatchaController.isPlaying);
			Assert.Equal(LocUtils.Localize("TID_GATCHA_NO_MAGIC_BOXES"), gatcha.title.text);
		}
	}
}
