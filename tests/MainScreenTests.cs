/*
 * Drives MainScene's interface through the same World commands: the back key and quit box, stacked
 * popups with their depths and masks, every message box type, music, backgrounds, usage pages and
 * languages. It also covers the scene's click-event helpers and the sound and resource managers.
 * Click builds a command for a button inside the current message box. Marked reports whether a
 * row's first child, its selection mark, is active. Results are checked through labels, sprites,
 * PlayerPrefs, GameManager fields and the log. Restart rebuilds the game in the same data folder,
 * so saved preferences carry over.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The main screen, its popups, texts and languages, the back key, message boxes and sound.</summary>
public class MainScreenTests
{
    const string Box = "UI Root/MessageBoxPrefab_Camera(Clone)";
    const string Music = "MainScene/panelMusic/Grid", Langs = "MainScene/panelLanguage/Scroll/Grid/btnLang_";
    const string Bgs = "MainScene/panelBackground/Scroll/Grid/";

    static string Click(string button)
    {
        // Quoted because the box's path contains spaces.
        return "click \"" + Box + "/" + button + "\"";
    }

    static bool Marked(string path)
    {
        // A row counts as selected when its first child is active. Each selection check pairs the
        // new row being marked with the old one being unmarked.
        return GameObject.Find(path).transform.GetChild(0).gameObject.activeSelf;
    }

    [Fact]
    public void BackOnMainAsksToQuitInTheLanguageAndOnlyYesQuits()
    {
        using (World world = new World("MainScene"))
        {
            // German is chosen first, so Escape on the main screen opens the quit box in German.
            world.Run("wait 1", "call btnLangDe_Click", "key Escape", "wait 0.5");
            Assert.Equal("Möchtest du die App beenden?", world.Get<UILabel>(Box + "/lblMessage").text);
            world.Run("key Escape", Click("btnCancel"), "wait 0.5");
            // Cancel closes the box and clears the showing flag, so the next Escape can open it
            // again. Only Yes then quits.
            Assert.Null(GameObject.Find(Box));
            Assert.False(GameManager.Instance.isExitPopupShowing);
            world.Run("key Escape", "wait 0.5", Click("btnYes"));
            Assert.True(Application.quitting);
        }
    }

    [Fact]
    public void BackOnOtherScenesClosesTheTopPopupThenStepsBack()
    {
        using (World world = new World("MainScene"))
        {
            // Outside MainScene, Escape first closes the open message box and keeps the scene. The
            // 1.3 s wait lets the box finish closing.
            world.Run("scene TestScene", "wait 2", "call MessageBox hi MB_OK 예 아니요", "wait 0.5", "key Escape", "wait 1.3");
            Assert.Null(GameObject.Find(Box));
            Assert.Equal("TestScene", SceneManager.Instance.currentSceneName);
            // With no popup left, a second Escape steps back to MainScene.
            world.Run("key Escape", "wait 2");
            Assert.Equal("MainScene", SceneManager.Instance.currentSceneName);
        }
    }

    [Fact]
    public void PauseAndResumePauseAndResumeTheMusic()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "pause");
            Assert.Contains("bgmSource pause Sounds/track_0", world.Log());
            world.Run("resume");
            Assert.Contains("bgmSource play Sounds/track_0 (loop)", world.Log());

            // A track chosen while paused starts from its beginning; music stopped stays stopped.
            SoundManager sound = GameManager.Instance.soundManager;
            world.Run("wait 1.5", "pause");
            sound.PlayBGM("Sounds/track_1");
            world.Run("resume");
            string log = world.Log();
            Assert.Contains("bgmSource play Sounds/track_1 (loop)", log);
            // A track chosen during the pause starts fresh on resume, never from a saved position.
            Assert.DoesNotContain(" from ", log);
            sound.StopBGM();
            world.Run("pause", "resume");
            // After StopBGM, resuming plays nothing.
            Assert.DoesNotContain("bgmSource play", world.Log());
        }
    }

    [Fact]
    public void SwipeCyclesTheBackgroundsAndSavesThem()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "swipe right");
            // A right swipe moves to btn_2 and saves it under the "background" key at once.
            Assert.Equal("btn_2", PlayerPrefs.GetString("background"));
            // Two left swipes from btn_2 land on btn_5, so the left direction wraps around.
            world.Run("swipe left", "swipe left");
            Assert.Equal("btn_5", GameManager.Instance.background);
            world.Run("call btnBackground", "wait 0.5", "swipe left");
            // With the background popup open, swiping leaves the background alone.
            Assert.Equal("btn_5", GameManager.Instance.background);
            world.Run("call btnBackground_Click " + Bgs + "btn_2");
            Assert.True(Marked(Bgs + "btn_2"));
            Assert.False(Marked(Bgs + "btn_5"));
            // The restart keeps btn_2, and the next right swipe from it shows the space skeleton.
            world.Restart("MainScene");
            world.Run("wait 1", "swipe right");
            Assert.Equal("Spine/space_SkeletonData", world.Get<Spine.Unity.SkeletonAnimation>("MainScene/panelMain/saBackGround").skeletonDataAsset.name);
        }
    }

    [Fact]
    public void SettingsOpenAndCloseAndABirdPlaysOnceAtATime()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "call btnSetting_Click");
            Assert.False(GameObject.Find("MainScene/goSlide").activeSelf);
            world.Run("call btnSettingClose_Click");
            Assert.True(GameObject.Find("MainScene/goSlide").activeSelf);
            world.Log();
            // A second tap on the bird while its animation plays is ignored. Only one bird3_on is
            // logged before the loop starts on track 1.
            world.Run("call BtnCharAni MainScene/panelMain/saBackChar_3", "wait 0.5", "call BtnCharAni MainScene/panelMain/saBackChar_3", "wait 0.6");
            string log = world.Log();
            Assert.Single(log.Split('\n'), l => l.Contains("bird3_on"));
            Assert.Contains("saBackChar_3 track 1: bird3 (loop)", log);
        }
    }

    [Fact]
    public void UsagePagesMoveAndGreyTheArrowsAtTheEnds()
    {
        using (World world = new World("MainScene"))
        {
            UISprite back = world.Get<UISprite>("MainScene/Usage_sprite_0"), next = world.Get<UISprite>("MainScene/Usage_sprite_1");
            // Hooking PageTweenFinish lets each page move complete. One step to the next page
            // moves page 0 by the page width, from 0 to -1310.
            world.Run("set MainScene/GO_PanelUsage_0 TweenPosition.onFinished PageTweenFinish", "call btnUsage_Click", "call btnUsagePageNextTween", "wait 1.1");
            Assert.Equal(-1310f, GameObject.Find("MainScene/GO_PanelUsage_0").transform.localPosition.x);
            Assert.Equal("back", back.spriteName);
            world.Run("call btnUsagePageNextTween", "wait 1.1", "call btnUsagePageNextTween", "wait 1.1");
            // After three steps to the next page, the last page is shown, so the next arrow greys
            // out and its collider is disabled.
            Assert.Equal("back_off", next.spriteName);
            Assert.False(world.Get<BoxCollider2D>("MainScene/Usage_Collide_1").enabled);
            world.Run("call btnUsagePageBackTween", "wait 1.1");
            // Stepping back from -3930 moves one width to -2620, and the next arrow returns to
            // normal.
            Assert.Equal(-2620f, GameObject.Find("MainScene/GO_PanelUsage_0").transform.localPosition.x);
            Assert.Equal("back", next.spriteName);
            world.Run("call Usage_init");
            // Usage_init puts the pages back at the start, with page 1 one width to the right and
            // the back arrow greyed.
            Assert.Equal(1310f, GameObject.Find("MainScene/GO_PanelUsage_1").transform.localPosition.x);
            Assert.Equal("back_off", back.spriteName);
            world.Run("call GoMainStep");
            Assert.False(GameObject.Find("MainScene/panelUsage").activeSelf);
        }
    }

    [Fact]
    public void MusicPopupMarksPlaysAndSwitchesTheMusic()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "call btnMusic_Click", "wait 0.5");
            Assert.Equal(new[] { "Sounds/track_0", "Sounds/track_1", "Sounds/track_2" },
                world.Get<UIGrid>(Music).transform.Cast<Transform>().Select(t => t.GetComponent<UILabel>().text));
            // Track 0 is the default, so its row is the marked one when the popup opens.
            Assert.True(Marked(Music + "/#0"));
            world.Log();
            world.Run("click " + Music + "/#2");
            Assert.Contains("bgmSource play Sounds/track_2 (loop)", world.Log());
            // Choosing a track plays it looped and saves its index at once.
            Assert.Equal(2, PlayerPrefs.GetInt("musicTrack"));
            Assert.True(Marked(Music + "/#2"));
            Assert.False(Marked(Music + "/#0"));
            world.Run("call btnMusicSwitch_Click");
            Assert.Contains("bgmSource stop Sounds/track_2", world.Log());
            // The switch stops the music and shows the off sprite; pressing it again replays the
            // chosen track.
            Assert.Equal("off", world.Get<UISprite>("MainScene/panelMusic/imgSwitch").spriteName);
            world.Run("call btnMusicSwitch_Click");
            Assert.Contains("bgmSource play Sounds/track_2 (loop)", world.Log());
        }
    }

    [Fact]
    public void LanguageFollowsThePhoneThenTheChoiceWhichIsKept()
    {
        // The locale given to the World stands for the phone's language, so with no saved choice
        // the game starts in kr.
        using (World world = new World("MainScene", "ko_KR.UTF-8"))
        {
            // A LangObject on a label translates from the label's own text. On a UITexture it uses
            // the given key to pick a texture from the language's folder.
            world.Run("wait 1", "add MainScene/panelMain/lblScore UILabel text 점수", "add MainScene/panelMain/lblScore LangObject",
                "add MainScene/panelMain/img UITexture", "add MainScene/panelMain/img LangObject key title", "wait 0.1",
                "call btnLanguage_Click");
            UILabel label = world.Get<UILabel>("MainScene/panelMain/lblScore");
            Assert.Equal("kr", GameManager.Instance.lang);
            Assert.True(Marked(Langs + "kr"));
            world.Run("call btnLangJp_Click");
            Assert.Equal("スコア", label.text);
            // Japanese also swaps the label's font and leaves no sprites under it.
            Assert.Equal("Fonts/bokutachi", label.trueTypeFont.name);
            Assert.Empty(label.GetComponentsInChildren<UISprite>(true));
            Assert.Equal("Texture/title/jp/img", world.Get<UITexture>("MainScene/panelMain/img").mainTexture.name);
            Assert.True(Marked(Langs + "jp"));
            Assert.False(Marked(Langs + "kr"));
            world.Restart("MainScene");
            Assert.Equal("jp", GameManager.Instance.lang);
            // Deleting the saved prefs and changing LANG makes the next start fall back to the
            // phone language, en.
            File.Delete(Path.Combine(world.Dir, "data", "playerprefs.txt"));
            System.Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
            world.Restart("MainScene");
            Assert.Equal("en", GameManager.Instance.languageManager.CurrentlyLoadedCulture.languageCode);
        }
    }

    [Fact]
    public void MessageBoxesShowTheirButtonsAndGiveTheAnswerOrCountDown()
    {
        using (World world = new World("MainScene"))
        {
            // Each case gives the box type, the button to click, and the result the scene must
            // record.
            string[][] cases =
            {
                new[] { "MB_OK", "btnOK", "ok" }, new[] { "MB_CANCEL", "btnOK", "cancel" }, new[] { "MB_YESNO", "btnNo", "no" },
                new[] { "MB_RETRYCANCEL", "btnRetry", "retry" }, new[] { "MB_YESCANCEL", "btnCancel", "cancel" },
            };
            foreach (string[] c in cases)
            {
                world.Run("call MessageBox hi " + c[0] + " 예 아니요", "wait 0.5");
                string[] shown = GameObject.Find(Box).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("btn")).Select(t => t.name).ToArray();
                Assert.Contains(c[1], shown);
                Assert.Equal(c[0] == "MB_OK" || c[0] == "MB_CANCEL" ? 1 : 2, shown.Length);
                if (c[0] == "MB_CANCEL")
                {
                    // MB_CANCEL shows only the OK button, dressed with the cancel sprite.
                    Assert.Equal("cancel", world.Get<UISprite>(Box + "/btnOK").spriteName);
                }
                world.Run(Click(c[1]), "wait 0.5");
                Assert.Equal(c[2], SceneManager.Instance.currentScene.messageBoxResult);
            }
            world.Run("call MessageBox wait MB_CANCEL_WAIT 예 아니요", "wait 0.1");
            UILabel text = world.Get<UILabel>(Box + "/lblMessage");
            // MB_CANCEL_WAIT counts down from 9 seconds in the message.
            Assert.Equal("wait9초", text.text);
            world.Run("wait 9");
            // When the countdown runs out, the message changes, and the button switches to the
            // green sprite.
            Assert.Equal("wait(응답없음)", text.text);
            Assert.Equal("green_btn_s", world.Get<UISprite>(Box + "/btnOK").spriteName);
            world.Run(Click("btnOK"), "wait 0.5");
            Assert.Equal("cancel_wait", SceneManager.Instance.currentScene.messageBoxResult);
        }
    }

    public class Recorder : MonoBehaviour
    {
        /// <summary>
        /// Receives click events by method name and records each call, so the order and parameters
        /// can be checked.
        /// </summary>
        public string calls = "";

        void One(GameObject sender)
        {
            calls += sender.name + ";";
        }

        void Three(GameObject sender, int n, string s)
        {
            calls += sender.name + n + s + ";";
        }
    }

    [Fact]
    public void ClickEventsCarryTheirParametersAndButtonsLock()
    {
        using (World world = new World("MainScene"))
        {
            DefineClass scene = SceneManager.Instance.currentScene;
            Recorder recorder = new GameObject("recorder").AddComponent<Recorder>();
            // AddClickEvent0 passes only the sender, and AddClickEvent2 adds two extra values
            // after it, giving "a;" and "b7x;".
            scene.AddClickEvent0(GameObject.Find("MainScene/a"), recorder, "One");
            scene.AddClickEvent2(GameObject.Find("MainScene/b"), recorder, "Three", 7, "x");
            world.Run("click MainScene/a", "click MainScene/b");
            Assert.Equal("a;b7x;", recorder.calls);
            BoxCollider deep = world.Get<BoxCollider>("MainScene/panelSetting/popup/row/btn");
            // Disabling reaches the collider on popup/row but leaves the one on row's child btn
            // enabled.
            scene.SetButtonEnabled(GameObject.Find("MainScene/panelSetting"), false);
            Assert.False(world.Get<BoxCollider>("MainScene/panelSetting/popup/row").enabled);
            Assert.True(deep.enabled);
        }
    }

    [Fact]
    public void StackedPopupsGetDepthsAndMasksAndCloseTopFirst()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1", "call btnMusic_Click", "wait 0.5", "key Escape", "wait 0.5");
            MainScene scene = (MainScene)SceneManager.Instance.currentScene;
            // Escape opens the quit box as a second popup. Popups stack in steps of 10 from 1000,
            // and each mask sits one below its popup.
            Assert.Equal(new[] { 1000, 1010 }, scene.popupList.Select(p => p.GetComponent<UIPanel>().depth));
            Assert.Equal(999, world.Get<UIPanel>("MainScene/Panel - BlackMask(Clone)").depth);
            Assert.Equal(1009, world.Get<UIPanel>("UI Root/Panel - BlackMask(Clone)").depth);
            world.Run(Click("btnCancel"), "wait 0.5");
            Assert.Equal("panelMusic", scene.popupList.Single().name);
            // Closing the quit box removes it and its mask, leaving the music popup and its mask.
            Assert.Null(GameObject.Find("UI Root/Panel - BlackMask(Clone)"));
            world.Run("call btnClosePopup_Click", "wait 0.1");
            Assert.Empty(scene.popupList);
            Assert.Null(GameObject.Find("MainScene/Panel - BlackMask(Clone)"));

            // A popup over a box, closed first: it is kept for reuse, and the box is destroyed after.
            GameObject music = GameObject.Find("MainScene/panelMusic");
            world.Run("call MessageBox hi MB_OK 예 아니요", "wait 0.5", "call btnMusic_Click", "wait 0.5", "call btnClosePopup_Click", "wait 0.1");
            // The music popup closed over the box is kept for reuse, while the box is destroyed
            // once answered.
            Assert.True(music != null);
            world.Run(Click("btnOK"), "wait 0.1");
            Assert.Null(GameObject.Find(Box));

            // A box over the quit box shares its mask, which goes under the top box and back; the
            // quit box still waits for its own answer.
            world.Run("key Escape", "wait 0.5", "call MessageBox hi MB_OK 예 아니요", "wait 0.5");
            UIPanel mask = world.Get<UIPanel>("UI Root/Panel - BlackMask(Clone)");
            Assert.Equal(1009, mask.depth);
            // Two boxes share the same name under UI Root, so the last one in child order is the
            // box on top.
            int top = GameObject.Find("UI Root").transform.Cast<Transform>().ToList().FindLastIndex(t => t.name == "MessageBoxPrefab_Camera(Clone)");
            world.Run("click \"UI Root/#" + top + "/btnOK\"", "wait 0.5");
            Assert.True(mask != null);
            // The shared mask survives the top box closing and drops to 999. The quit box stays
            // open and still waits for its answer.
            Assert.Equal(999, mask.depth);
            Assert.True(GameManager.Instance.isExitPopupShowing);
            world.Run(Click("btnYes"));
            Assert.True(Application.quitting);
        }
    }

    [Fact]
    public void SoundTracksMoveOnAndDataFolderFilesComeFirst()
    {
        using (World world = new World("MainScene"))
        {
            SoundManager sound = GameManager.Instance.soundManager;
            world.Run("wait 1");
            sound.StopBGM();
            world.Log();
            // After a stop, PlayBGMTrack starts at track_0. Each finished track moves to the next,
            // wrapping back to track_0 within 15.1 s.
            sound.PlayBGMTrack();
            world.Run("wait 15.1");
            Assert.Equal(new[] { "track_0", "track_1", "track_2", "track_0" },
                world.Log().Split('\n').Where(l => l.Contains("bgmSource play")).Select(l => l.Substring(l.LastIndexOf('/') + 1).Trim()));
            string data = Path.Combine(world.Dir, "data");
            Directory.CreateDirectory(Path.Combine(data, "Sounds", "ment_en"));
            Directory.CreateDirectory(Path.Combine(data, "Texture"));
            // Thirty looping effects and one more: the one more takes over a slot.
            Assert.True(System.Threading.Tasks.Task.Run(() => Enumerable.Range(0, 31).Select(i => sound.PlaySFX("Sounds/effect/loop", true)).ToList()).Wait(5000));
            File.WriteAllBytes(Path.Combine(data, "Sounds", "ment_en", "1.wav"), new byte[44]);
            File.WriteAllBytes(Path.Combine(data, "Texture", "cover.png"), new Texture2D(3, 5).EncodeToPNG());
            // A file in the data folder comes before the built-in texture, so the 3×5 PNG loads
            // with height 5.
            Assert.Equal(5, GameManager.Instance.resourceManager.LoadTexture("Texture/cover").height);
            // A missing texture still loads, with height 2.
            Assert.Equal(2, GameManager.Instance.resourceManager.LoadTexture("Texture/none").height);
            world.Restart("IntroScene");
            // At start, IntroScene plays the voice from the data folder's file path.
            Assert.Contains("sfxSource1 play " + Path.Combine(data, "Sounds", "ment_en", "1.wav"), world.Log());
        }
    }
}
