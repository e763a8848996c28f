/*
 * Drives the achievements panel against the server profile. A completed gem achievement raises the
 * challenge badge and is marked seen on the server once shown. Claiming it adds 20 gems, first on
 * the server and then in the client profile, after which the row shows as completed. Switching to
 * the avatar tab then lists the other two achievements.
 */
using System.Linq;
using ServiceMessages;
using UnityEngine;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Lanes.Tests.Shop
{
	public class AchievementTests : MenuFixture
	{
		[Fact]
		public void ACompletedAchievementIsSeenThenClaimedForItsGemsOnTheServer()
		{
			// Completing the first achievement on the server is what the challenge badge counts as
			// 1.
			OnServer(p => { p.achievements[0].value = 10; p.achievements[0].completed = true; });
			Click("Button Achievements");
			FillAchievements achievements = GameObject.Find("Panel Achievements").GetComponent<FillAchievements>();
			Assert.True(achievements.ChallengeNotification.activeSelf);
			Assert.Equal("1", achievements.ChallengeNotification.GetComponent<UILabel>().text);
			Assert.False(achievements.AvatarNotification.activeSelf);
			// The gem tab lists the gem achievements; the avatar tab the others.
			Assert.Equal(new[] { "Achievement_001", "Achievement_002" }, achievements.grid.GetChildList().Select(t => t.name).OrderBy(n => n));
			AchievementWidgetController row = achievements.grid.transform.Find("Achievement_001").GetComponent<AchievementWidgetController>();
			Assert.True(row.claimButton.activeSelf);
			// Showing the row marks the achievement seen on the server without any click.
			Assert.True(UnityHost.RunUntil(() => ServerProfile.achievements[0].seen, 200));

			int gems = ServerProfile.gems;
			UICamera.Click(row.claimButton);
			Assert.True(UnityHost.RunUntil(() => ServerProfile.achievements[0].claimed, 200));
			// The server pays the claim first, so its gem count is checked before the client's.
			Assert.Equal(gems + 20, ServerProfile.gems);
			UnityHost.RunFrames(20);
			// The client profile catches up only after further frames.
			Assert.Equal(gems + 20, PlayerProfile.Instance.data.gems);
			Assert.False(achievements.ChallengeNotification.activeSelf);
			row = achievements.grid.transform.Find("Achievement_001").GetComponent<AchievementWidgetController>();
			Assert.False(row.claimButton.activeSelf);
			Assert.True(row.completed.activeSelf);

			UICamera.Click(GameObject.Find("Button Avatars"));
			UnityHost.RunFrames(5);
			// The grid is rebuilt for the avatar tab, so the names are read again after switching.
			Assert.Equal(new[] { "Achievement_003", "Achievement_004" }, achievements.grid.GetChildList().Select(t => t.name).OrderBy(n => n));
		}
	}
}
