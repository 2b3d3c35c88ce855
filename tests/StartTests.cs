/*
 * Boots the intro and main scenes through World and checks the localized greeting, animation,
 * music, push-message logging, saved player settings, and SceneManager's fades, history and going
 * back.
 */
using UnityEngine;
using Xunit;

/// <summary>Start, intro and scene changes.</summary>
public class StartTests
{
    [Fact]
    public void IntroGreetsAnimatesPlaysMusicAndGoesToMain()
    {
        // The Korean locale selects the ment_kr voice line and the start_k animation.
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

    [Fact]
    public void StartLoadsTheSavedSettingsThatTheIntroFollows()
    {
        using (World world = new World("IntroScene", "ko_KR.UTF-8"))
        {
            // The prefs are written before Restart, which keeps the data folder, so the saved
            // language, background and track override the Korean locale.
            PlayerPrefs.SetString("lang", "zh-CN");
            PlayerPrefs.SetString("background", "btn_4");
            PlayerPrefs.SetInt("musicTrack", 1);
            world.Restart("IntroScene");
            GameManager game = GameManager.Instance;
            Assert.Equal("zh-CN", game.languageManager.CurrentlyLoadedCulture.languageCode);
            Assert.NotNull(game.soundManager);
            Assert.NotNull(game.httpRequest);
            Assert.Equal("Spine/island_SkeletonData", world.Get<Spine.Unity.SkeletonAnimation>("IntroScene/saBg").skeletonDataAsset.name);
            // Track 1 must start between 1.9 and 2.1 seconds after boot.
            world.Run("wait 1.9");
            string log = world.Log();
            Assert.Contains("saWords track 0: start_c", log);
            Assert.DoesNotContain("track_1", log);
            world.Run("wait 0.2");
            Assert.Contains("play Sounds/track_1 (loop)", world.Log());
        }
    }

    [Fact]
    public void ScenesFadeKeepAHistoryAndGoBack()
    {
        using (World world = new World("MainScene"))
        {
            SceneManager scenes = SceneManager.Instance;
            // Two requests are issued back to back. At 0.6 seconds the scene is still MainScene
            // and fading (GUI alpha above 0.5), and at 2.1 seconds it is TestScene.
            world.Run("scene TestScene", "scene MiniGameScene", "wait 0.6");
            Assert.Equal("MainScene", scenes.currentSceneName);
            Assert.True(GUI.color.a > 0.5f);
            world.Run("wait 1.5");
            Assert.Equal("TestScene", scenes.currentSceneName);
            scenes.SetPrevParam(SimpleJSON.JSON.Parse("{\"from\":\"test\"}"));
            // Back pressed while the change runs changes nothing.
            world.Run("scene MiniGameScene", "key Escape", "wait 2");
            // Going back returns to TestScene with the param set at 301, and a second GoBack
            // reaches MainScene.
            scenes.GoBack();
            world.Run("wait 2");
            Assert.Equal("TestScene", scenes.currentSceneName);
            Assert.Equal("test", scenes.levelParam["from"].Value);
            scenes.GoBack();
            world.Run("wait 2");
            Assert.Equal("MainScene", scenes.currentSceneName);
        }
    }
}
