using System.Linq;
using InGame.Utils;
using Lanes;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Profiles
{
	/// <summary>
	/// The sponsored heroes of the start's Main_Menu (ProfileScene) on a phone against the lobby stand-in: the army panel's
	/// check offers the server's sponsored hero, its popup asks for a video, and a watched advert makes the hero usable.
	/// </summary>
	public class SponsoredTests : MenuFixture
	{
		[Fact]
		public void SponsoredHeroIsOfferedAndWatchingItsVideoMakesItReady()
		{
			UnityHost.Platform = RuntimePlatform.Android;
			try
			{
				OnServer(p => p.numBattles = 4);
				Click("Button Army");
				Assert.True(UnityHost.RunUntil(() => PlayerProfile.Instance.data.sponsored.units.Count > 0, 300), "sponsored hero");
				string hero = ServerProfile.sponsored.units[0].name;
				Assert.Equal(hero, PlayerProfile.Instance.data.sponsored.units[0].name);

				SponsoredPopUp popUp = Object.FindObjectOfType<SponsoredPopUp>();
				UnityHost.RunFrames(10);
				Click(hero);
				Assert.True(popUp.popUp.activeSelf);
				Assert.Equal(LocUtils.Localize("TID_SPONSORED_NO_VIDEO"), popUp.labelMessage.text);
				Assert.False(popUp.buttonViewAd.activeSelf);

				AdsController.instance.advertLoaded = true;
				Click("Button War Lobby");
				Click("Button Army");
				Click(hero);
				Assert.Equal(LocUtils.Localize("TID_SPONSORED_CONFIRM_VIDEO"), popUp.labelMessage.text);
				Click("Button View Ad");
				Assert.True(UnityHost.RunUntil(() => !popUp.popUp.activeSelf, 300), "video watched");
				Assert.True(ServerProfile.sponsored.units.Single(u => u.name == hero).canEquip);
				Assert.True(Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Content.Parser, hero));

				// Put in the team, the card shows in-team instead of available.
				AdsController.instance.advertLoaded = true;
				Click("Button War Lobby");
				Click("Button Army");
				HeroCardController card = GameObject.Find(hero).GetComponent<HeroCardController>();
				Assert.True(card.sponsored_available.activeSelf);
				UICamera.DragAndDrop(card.gameObject, Object.FindObjectsOfType<TeamSlotController>().First(t => t.tier == card.tier).gameObject, new Vector2(0, 100));
				Assert.True(card.sponsored_in_team.activeSelf);
				Assert.False(card.sponsored_available.activeSelf);
			}
			finally
			{
				UnityHost.Platform = RuntimePlatform.LinuxPlayer;
			}
		}
	}
}
