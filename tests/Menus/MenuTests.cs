/*
 * Clicks and drags through the menu's header and army panel and checks panel state, camera
 * position and the team on both client and server. xUnit builds a fresh MenuFixture for each test,
 * and any static a test alters, such as forcePanelToLoad or the platform, is put back in a finally
 * block. The swaps asserted below imply the starting army FireInvoker, Knight, Archer, Priest,
 * Golem, whose slots Slot finds by name.
 */
using System;
using System.IO;
using System.Linq;
using GameServer;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Menus
{
	/// <summary>
	/// The Main_Menu of the start (MenuScene around the war lobby) against the lobby stand-in on a free port of
	/// 127.0.0.1: the header's panel switching and the army panel's team editing, as the player clicks and drags.
	/// </summary>
	public class MenuTests : MenuFixture
	{
		private static GameObject Slot(int i) => GameObject.Find("Slot " + i);

		[Fact]
		public void HeaderButtonsSwitchPanelsHighlightAndCameraView()
		{
			MainMenuCamera camera = MainMenuCamera.instance;
			Assert.Same(header.panelWarLobby, header.currentPanel);
			Assert.Equal(PlayerProfile.Instance.data.pub.username, LabelsManager.instance.header_username.text);
			Assert.Equal(ServerProfile.gems.ToString(), LabelsManager.instance.header_gems.text);
			Assert.True(header.panelWarLobby.activeSelf);
			Assert.False(header.panelLoading.activeSelf);
			UnityHost.RunFrames(10);
			// After ten frames the camera has reached the war lobby's spot.
			Assert.Equal(camera.dummyWarLobby.position, camera.transform.position);
			// The war lobby shows the team's heroes.
			Assert.Equal(5, camera.warLobbyHeroPositions.Count(p => p.childCount == 2));

			Click("Button Army");
			Assert.Same(header.panelArmy, header.currentPanel);
			Assert.True(header.panelArmy.activeSelf);
			Assert.False(header.panelWarLobby.activeSelf);
			// The army view's camera spot is checked against fixed coordinates within 0.01.
			Assert.True(Vector3.Distance(new Vector3(0, 2, -17.5f), camera.transform.position) < 0.01f);
			Assert.Equal(GameObject.Find("Button Army").transform.localPosition.x, header.selectedSprite.transform.localPosition.x);
			// On the army panel each of the five hero positions holds one child where the war
			// lobby had two.
			Assert.Equal(5, camera.warLobbyHeroPositions.Count(p => p.childCount == 1));

			Click("Button Gatcha");
			Assert.True(header.panelGatcha.activeSelf);
			Assert.False(header.panelArmy.activeSelf);
			Assert.Equal(camera.dummyGatcha.position, camera.transform.position);
			// Switching panels alone leaves the server's selected army at 0.
			Assert.Equal(0, ServerProfile.currentArmy);
		}

		[Fact]
		public void AMenuLoadedOnTheNewsFeedShowsItOnTheBackground()
		{
			// A static, so it is put back to NONE in finally even when an assertion fails, or
			// later menu loads would open the news feed too.
			PanelHeaderManager.forcePanelToLoad = PanelHeaderManager.PanelTypes.NEWS_FEED;
			try
			{
				PanelHeaderManager before = header;
				UnityEngine.SceneManagement.SceneManager.LoadScene("Main_Menu");
				// header != before waits for the header built by the new load.
				Assert.True(UnityHost.RunUntil(() => header != before && header.bInfoLoaded, 200));
				Assert.True(header.panelNewsFeed.activeSelf);
				Assert.True(header.panelBackground.activeSelf);
			}
			finally
			{
				PanelHeaderManager.forcePanelToLoad = PanelHeaderManager.PanelTypes.NONE;
			}
		}

		[Fact]
		public void BackKeyWithNoBackButtonOpensTheExitPromptWhichClosesOrQuits()
		{
			GameObject prompt = GameObject.Find("PopUpExit").transform.GetChild(0).gameObject;
			Assert.False(prompt.activeSelf);
			// Escape is fed as a key press and one frame run; with no back button showing, that
			// opens the exit prompt.
			UnityHost.KeysDownThisFrame.Add(KeyCode.Escape);
			UnityHost.RunFrames(1);
			Assert.True(prompt.activeSelf);

			Click("Button Cancel Exit");
			Assert.False(prompt.activeSelf);
			Assert.False(UnityHost.QuitRequested);
			// The prompt is opened again before its accept button is clicked.
			UnityHost.KeysDownThisFrame.Add(KeyCode.Escape);
			UnityHost.RunFrames(1);
			Click("Button Accept Exit");
			Assert.True(UnityHost.QuitRequested);
		}

		[Fact]
		public void OnThePhoneTheHelpButtonOpensTheSupportFaq()
		{
			// The platform is a static on the host and goes back to LinuxPlayer in finally.
			UnityHost.Platform = RuntimePlatform.Android;
			try
			{
				// Reloads the unchanged profile before the help button is clicked.
				OnServer(p => { });
				Click("Button Help");
				Assert.True(HelpShiftManager.IsOpen);
				Assert.Equal(InGame.Utils.LocUtils.GetLanguage(), HelpShiftManager.instance.help.language);
				// The support window is given the client's language and the server's player id.
				Assert.Equal(ServerProfile.pub.id, HelpShiftManager.instance.help.userIdentifier);
			}
			finally
			{
				UnityHost.Platform = RuntimePlatform.LinuxPlayer;
			}
		}

		[Fact]
		public void SwappingTwoHeroesThenLeavingTheArmyPanelSendsTheNewTeam()
		{
			Click("Button Army");
			Assert.Equal(Lobby.STARTING_ARMY, GridTeamManager.instance.GetSlotNames());
			Assert.Equal(Lobby.STARTING_ARMY.Length, GameObject.Find("Grid Team").transform.childCount);
			// Released over nothing, the copy goes and the team stays.
			UICamera.DragAndDrop(Slot(1), null, new Vector2(120, 0));
			UnityHost.RunFrames(5);
			Assert.Equal(Lobby.STARTING_ARMY.Length, UnityEngine.Object.FindObjectsOfType<TeamSlotController>().Length);
			Assert.Equal(Lobby.STARTING_ARMY, GridTeamManager.instance.GetSlotNames());

			// Dropping slot 1, the Knight, onto slot 2, the Archer, swaps them: FireInvoker,
			// Archer, Knight, Priest, Golem.
			UICamera.DragAndDrop(Slot(1), Slot(2), new Vector2(120, 0));
			UnityHost.RunFrames(5);
			Assert.Equal(new[] { "FireInvoker", "Archer", "Knight", "Priest", "Golem" }, GridTeamManager.instance.GetSlotNames());
			// The dragged copy is gone; each slot shows its own hero's category.
			Assert.Equal(Lobby.STARTING_ARMY.Length, GameObject.Find("Grid Team").transform.childCount);
			Assert.Equal("icon_Dps", Slot(1).GetComponent<TeamSlotController>().unit_category_icon.spriteName);
			Assert.Equal("icon_Tank", Slot(2).GetComponent<TeamSlotController>().unit_category_icon.spriteName);
			// The swap stays on the client while the army panel is open; the server still has the
			// starting team.
			Assert.Equal(Lobby.STARTING_ARMY, ServerProfile.armies[0].heroes);

			Click("Button War Lobby");
			Assert.True(header.panelWarLobby.activeSelf);
			// Leaving the panel sends the team, and the wait ends once the server has the Archer
			// in slot 1.
			Assert.True(UnityHost.RunUntil(() => ServerProfile.armies[0].heroes[1] == "Archer", 200));
			Assert.Equal(GridTeamManager.instance.GetSlotNames(), ServerProfile.armies[0].heroes);
			Assert.Equal(ServerProfile.armies[0].heroes, PlayerProfile.Instance.data.armies[0].heroes);
			// Only the edited army changes; army 1 keeps the starting team.
			Assert.Equal(Lobby.STARTING_ARMY, ServerProfile.armies[1].heroes);
		}

		[Fact]
		public void TheTeamPagerSavesTheEditedTeamAndSelectsTheNextOnTheServer()
		{
			// Disabling the Necromancer in the content is why the card count at the end expects
			// one card fewer than the units.
			Content.UnitsData["Necromancer"].disabled = true;
			Click("Button Army");
			// Dropping slot 2, the Archer, on slot 3, the Priest, swaps them.
			UICamera.DragAndDrop(Slot(2), Slot(3), new Vector2(120, 0));
			UnityHost.RunFrames(5);
			// On the first team the previous-team button has its collider off, so it cannot be
			// clicked.
			Assert.False(GameObject.Find("Button Prev Team").GetComponent<Collider>().enabled);

			// Next Team saves the edited army 0 on the server before selecting army 1.
			Click("Button Next Team");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.currentArmy == 1, 200));
			Assert.Equal(1, PlayerProfile.Instance.data.currentArmy);
			Assert.Equal(new[] { "FireInvoker", "Knight", "Priest", "Archer", "Golem" }, ServerProfile.armies[0].heroes);
			// The slots show the selected army, as the label does.
			Assert.Equal(Lobby.STARTING_ARMY, GridTeamManager.instance.GetSlotNames());
			// The label counts from 1, so army index 1 shows as 2 of 3.
			Assert.Equal("2/3", GameObject.Find("Label Current Team").GetComponent<UILabel>().text);

			Click("Button Prev Team");
			Assert.True(UnityHost.RunUntil(() => ServerProfile.currentArmy == 0, 200));
			// Back on army 0, the slots show the saved swap.
			Assert.Equal(ServerProfile.armies[0].heroes, GridTeamManager.instance.GetSlotNames());
			// A unit not offered has no card; each other keeps its one card.
			Assert.Equal(PlayerProfile.Instance.data.units.Count - 1, UnityEngine.Object.FindObjectsOfType<HeroCardController>().Length);
		}
	}
}
