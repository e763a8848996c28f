using System.Linq;
using UnityEngine;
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
			OnServer(p => p.achievements.ForEach(a => a.claimed = Content.Achievements[a.id.ToString()].reward.avatar != string.Empty));
			Click("Avatar Widget");
			string hero = PlayerProfile.Instance.data.units.Select(u => u.name)
				.First(name => GameObject.Find("avatarSelect_" + name).GetComponent<UIButton>().isEnabled);
			Click("avatarSelect_" + hero);
			Assert.True(UnityHost.RunUntil(() => ServerProfile.pub.avatar == hero, 200), "on the server");
			Assert.Equal(hero + "_avatar", UserProfileController.Instance.avatar.sprite.spriteName);
			Assert.True(UserProfileController.Instance.avatar.sprite.gameObject.activeInHierarchy);
			Assert.True(GameObject.Find("avatarSelect_" + hero).GetComponent<SelectAvatar>().frame.activeSelf);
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
			Assert.True(UnityHost.RunUntil(() => ((Texture2D)shown.mainTexture).EncodeToPNG().SequenceEqual(picture.EncodeToPNG()), 100));
		}
	}
}
