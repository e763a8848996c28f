/*
 * Walks the quests panel through one mission on the server. The claim button appears only once the
 * first stage is completed. Claiming locks the quest and adds a box_wood gacha. A paid skip then
 * replaces the quest with the next one for the gems that Model.Quests.CostToGetNext computes. The
 * test also checks that the war lobby's missions badge mirrors its target label.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	public class MissionTests : MenuFixture
	{
		[Fact]
		public void ClaimingACompletedMissionRewardsItOnTheServerAndPayingSkipsItsWait()
		{
			// The war lobby's missions badge shows what its target shows.
			WarLobbyNotifications badge = GameObject.Find("Missions Notification").GetComponent<WarLobbyNotifications>();
			badge.target_value.text = "2";
			Assert.True(UnityHost.RunUntil(() => badge.value.text == "2" && badge.value.gameObject.activeSelf, 50));

			Click("Button Quests");
			PanelQuestsController quests = header.panelQuests.GetComponent<PanelQuestsController>();
			// Set before the server completes the stage, so the claim button stays hidden until
			// then.
			quests.disableClaimIfNotCompleted = true;
			UnityHost.RunFrames(5);
			Assert.Equal("Panel Quests", header.currentPanel.name);
			Assert.True(header.panelQuests.activeSelf);
			Assert.Equal("q_first_battle", ServerProfile.quests[0].id);
			// Nothing to claim yet: the claim button only shows when the mission can be claimed.
			Assert.False(quests.claimButton.gameObject.activeSelf);

			// 100 gems cover the skip below, whose cost is checked to be at most 100.
			OnServer(p => { p.quests[0].stages[0].completed = true; p.gems = 100; });
			UnityHost.RunFrames(5);
			Assert.True(quests.claimButton.gameObject.activeSelf);
			int boxes = ServerProfile.gachas.Count;
			Click("Button Claim");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.quests[0].locked, 200));
			Assert.Equal(boxes + 1, ServerProfile.gachas.Count);
			Assert.Equal("box_wood", ServerProfile.gachas.Last().type);
			UnityHost.RunFrames(20);
			Assert.False(quests.claimButton.gameObject.activeSelf);

			// The next mission comes an hour after the claim, or at once for gems.
			Assert.True(quests.paidSkipButton.gameObject.activeSelf);
			// The price is taken at the server's current time, shortly before the skip is paid.
			int cost = Model.Quests.CostToGetNext(Content.Parser, 0, ServerProfile, server.Now);
			Assert.True(cost > 0 && cost <= 100);
			Click("Button Pay To Skip");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.quests[0].id != "q_first_battle", 200));
			// The charge may be one gem above cost: with cost 30 the gems end at 69 or 70.
			Assert.InRange(ServerProfile.gems, 100 - cost - 1, 100 - cost);
			Assert.False(ServerProfile.quests[0].locked);
			// The client's quest list updates after the server's, so it is polled.
			Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.quests[0].id == ServerProfile.quests[0].id, 200));
			Assert.Equal(ServerProfile.gems, PlayerProfile.Instance.data.gems);
		}
	}
}
