/*
 * Checks that Splash waits out its delay before loading GameFlow: after 20 frames Splash is still
 * active, and within 20 more frames GameFlow's builder has run. Only UnityHost is used, with no
 * servers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lanes.Tests.Boot
{
    public class SplashTests
    {
        [Fact]
        public void SplashLoadsGameFlowAfterItsDelay()
        {
            UnityHost.Reset();
            UnityHost.RegisterScene("Splash", () => new GameObject("Splash").AddComponent<Splash>().delay = 1f);
            UnityHost.RegisterScene("GameFlow", () => new GameObject("GameFlowRoot"));
            UnityHost.LoadFirstScene("Splash");

            UnityHost.RunFrames(20);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);

            Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "GameFlow", 20));
            Assert.NotNull(GameObject.Find("GameFlowRoot"));
        }
    }
}
