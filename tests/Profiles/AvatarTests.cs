using System.Linq;
using UnityEngine;
using ServiceMessages;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Profiles
{
	/// <summary>
	/// The player's profile panel of the start's Main_Menu (ProfileScene) against the lobby stand-in: an avatar an
	/// achievement gave is picked, reaches the server's profile and shows.
	/// </summary>
	public class AvatarTests : MenuFixture
	{
		[Fact]
		public void PickingAnOwnedAvatarReachesTheServerAndShows()
		{
			Unit gained = ServerProfile.units.Last();
			OnServer(p => { p.units.Remove(gained); p.achievements.ForEach(a => a.claimed = Content.Achievements[a.id.ToString()].reward.avatar != string.Empty); });
			Click("Avatar Widget");
			string hero = PlayerProfile.Instance.data.units.Select(u => u.name)
				.First(name => GameObject.Find("avatarSelect_" + name).GetComponent<UIButton>().isEnabled);
			Click("avatarSelect_" + hero);
			Assert.True(UnityHost.RunUntil(() => ServerProfile.pub.avatar == hero, 200), "on the server");
			Assert.Equal(hero + "_avatar", UserProfileController.Instance.avatar.sprite.spriteName);
			Assert.True(UserProfileController.Instance.avatar.sprite.gameObject.activeInHierarchy);
			Assert.True(GameObject.Find("avatarSelect_" + hero).GetComponent<SelectAvatar>().frame.activeSelf);

			// A hero gained since: reopened, the picker has one button per hero, the new one's too.
			GameObject.Find("Panel User Profile").SetActive(false);
			OnServer(p => p.units.Add(gained));
			Click("Avatar Widget");
			Assert.NotNull(GameObject.Find("avatarSelect_" + gained.name));
			Assert.Equal(ServerProfile.units.Count, GameObject.Find("Avatars").transform.childCount);
		}

		[Fact]
		public void AFacebookAvatarWhosePictureCannotBeFetchedShowsTheDefaultPicture()
		{
			Texture2D picture = new Texture2D(2, 2);
			picture.LoadImage(new byte[] { 1, 2, 3 });
			UnityHost.RegisterResource("Avatars/empty", picture);
			OnServer(p => p.pub.avatar = "<fb>42");
			Click("Avatar Widget");
			UITexture shown = UserProfileController.Instance.avatar.texture;
			Assert.True(shown.gameObject.activeInHierarchy);
			Assert.True(UnityHost.RunUntil(() => ((Texture2D)shown.mainTexture).EncodeToPNG().SequenceEqual(picture.EncodeToPNG()), 1500));
		}
	}
}
