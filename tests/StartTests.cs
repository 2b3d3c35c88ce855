using UnityEngine;
using Xunit;

/// <summary>Start, intro and scene changes (jobs 1 to 3).</summary>
public class StartTests
{
    [Fact]
    public void IntroGreetsAnimatesPlaysMusicAndGoesToMain()
    {
        using (World world = new World("IntroScene", "ko_KR.UTF-8"))
        {
            world.Run("wait 3", "push someone");
            string log = world.Log();
            Assert.Contains("play Sounds/ment_kr/1", log);
            Assert.Contains("saWords track 0: start_k", log);
            Assert.Contains("play Sounds/track_0 (loop)", log);
            Assert.Contains("Registration\u00A0Token", log);
            Assert.Contains("message\u00A0from:\u00A0someone", log);
            world.Run("call btnGoNextScene", "wait 3");
            Assert.Equal("MainScene", SceneManager.Instance.currentSceneName);
            Assert.Equal(1080, GameManager.Instance.deviceScreenWidth);
        }
    }
}
