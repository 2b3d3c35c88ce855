/*
 * Drives the brushing game end to end through a scripted World that boots MainScene and runs
 * command strings: waits, clicks, method calls, Bluetooth events and key presses. The helpers
 * build on each other. ConnectBrush pairs a brush through the device list, and PressStart arms and
 * fires the start effect. StartGame then polls until GameScene reaches its first step. Until
 * advances simulated time and fails the test if its condition never holds. Results are read back
 * from labels, Spine track animations, child counts and the World's log. Each Log call returns
 * only what was logged since the previous call, and the per-step checks rely on this.
 */
using System;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>The start effect, the brushing game, its result, the lost-brush box and pause.</summary>
public class GameTests
{
    // Packets of the brush tilted forward (Z above 0) and backward, far apart in X and Y: in turn they swing it.
    const string P = "01000000000000000003E803E80000";
    const string R = "0100000000000003E800C8FC180000";
    /// <summary>
    /// The message box is created under UI Root as a clone, so the tests find it by this path and
    /// treat a null lookup as the box being closed.
    /// </summary>
    const string Box = "UI Root/MessageBoxPrefab_Camera(Clone)";
    const string Timer = "GameScene/panelUI/imgClock/lblTimer";
    const string Count = "GameScene/panelUI/lblInfo/lblCount";
    const string Result = "GameScene/panelResult";

    /// <summary>
    /// The `as` cast gives null while another scene is current, so conditions check Game for null
    /// before reading curStep.
    /// </summary>
    static GameScene Game
    {
        get { return SceneManager.Instance.currentScene as GameScene; }
    }

    /// <summary>
    /// The condition is tested before each 0.1 s wait, so the loop returns as soon as it holds.
    /// With seconds at 10, it runs about a hundred waits before the final assert decides the
    /// result.
    /// </summary>
    static void Until(World w, Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f)
        {
            w.Run("wait 0.1");
        }
        Assert.True(done());
    }

    static string Text(World w, string path)
    {
        return w.Get<UILabel>(path).text;
    }

    static string Anim(World w, string path)
    {
        // Reads the animation actually playing on track 0, not the configured AnimationName, so a
        // change made by the game at run time is seen.
        return w.Get<SkeletonAnimation>(path).state.GetCurrent(0).Animation;
    }

    /// <summary>Connects "Keeper 7" from the device list (the last brush from then on) and closes the list.</summary>
    static void ConnectBrush(World w)
    {
        // The device is announced before the list opens, so a device row with a connect button
        // exists to click. The half-second waits let the list fill and the connection complete
        // before the popup is closed.
        w.Run("bt near \"IE Love 7\" AA:01", "call btnDevice_Click", "wait 0.5",
            "click \"MainScene/panelBluetooth/Scroll View/Grid/lblDevice(Clone)/btnConnect\"", "wait 0.5",
            "call btnClosePopup_Click");
    }

    static void PressStart(World w)
    {
        // The effect is given the start animation before the click. The scene only changes once
        // that animation has ended, which the first test times at a little over a second.
        w.Run("set MainScene/panelMain/saStartEffect SkeletonAnimation.AnimationName start",
            "call btnStart_Click MainScene/panelMain/saStartEffect");
    }

    static void StartGame(World w)
    {
        PressStart(w);
        // Ten seconds covers the start effect, the scene load and the ready animation that come
        // before step 1.
        Until(w, () => Game != null && Game.curStep == 1, 10);
    }

    /// <summary>Adds an account (a boy, unless the gender is switched) and so selects it.</summary>
    static void Register(World w, string name, string age, params string[] gender)
    {
        // Opens the user list and then the add-account form before typing. The short waits let
        // each popup appear before its fields are used.
        w.Run("call btnUserId", "wait 0.1", "call btnPlusAccount", "wait 0.1", "input MainScene/panelRegister/txtName " + name,
            "input MainScene/panelRegister/txtAge " + age);
        // Extra commands, such as the gender switch, run after the fields are filled and before
        // registering. With none given, the form's default gender is kept.
        w.Run(gender);
        w.Run("call btnRegisterUser_Click", "wait 0.5");
    }

    [Fact]
    public void StartEffectEndsThenGameSceneLoads()
    {
        using (World w = new World("MainScene"))
        {
            PressStart(w);
            // Half a second in, the scene has not changed yet, but the confirmation sound has
            // already played.
            w.Run("wait 0.5");
            Assert.Equal("MainScene", SceneManager.Instance.currentSceneName);
            Assert.Contains("play Sounds/effect/menu_next", w.Log());
            w.Run("wait 0.6");
            Assert.Contains("StartEffectAnimationEnd", w.Log());
            Until(w, () => SceneManager.Instance.currentSceneName == "GameScene", 3);
        }
    }

    [Fact]
    public void GameConnectsPlaysTenStepsScoresStrokesAndShowsResult()
    {
        string[] texts = { "Bottom outside", "Top outside", "Top inside", "Bottom inside", "Bottom chewing surface (left)",
            "Bottom chewing surface (right)", "Top chewing surface (left)", "Top chewing surface (right)", "Tongue" };
        // Each table is indexed by step minus one for steps 1 to 9, and times holds each step's
        // seconds in the no-account table.
        string[] voices = { "3", "4", "5", "6", "10", "11", "13", "12", "9" };
        int[] times = { 15, 15, 15, 15, 12, 12, 12, 12, 8 };
        // Packets sent in each step after its three-second wait. Step 1 gets none here, because
        // the eleven packets sent before the loop already brushed it.
        int[] packets = { 0, 0, 4, 3, 8, 8, 8, 8, 8 };
        int[] strokes = { 10, 0, 4, 3, 4, 4, 4, 4, 4 };
        using (World w = new World("MainScene"))
        {
            ConnectBrush(w);
            StartGame(w);
            string log = w.Log();
            Assert.Contains("ConnectDevice() AA:01", log);
            Assert.Contains("saReady track 0: animation_e", log);
            Assert.Contains("play Sounds/ment_en/2", log);
            // No account: the tables of ages 3 to 4, and the girl.
            Assert.Equal("15", Text(w, Timer));
            Assert.Equal("girl_f_1", Anim(w, "GameScene/panelGuide/imgChar"));
            Assert.Equal(12, GameObject.Find("GameScene/panelGuide/imgPoint_OuterBottom/Cells").transform.childCount);

            // The first packet has none before it to differ from; then a half star at stroke 5, a star at 10.
            Transform stars = GameObject.Find("GameScene/starGrid").transform;
            // Packet i alternates P and R. Packet 0 counts nothing, so packet i is stroke i.
            // Strokes 1 to 4 leave no star, stroke 5 adds the first and stroke 10 the second.
            for (int i = 0; i < 11; i++)
            {
                w.Run("bt rx " + (i % 2 == 0 ? P : R));
                Assert.Equal(i < 5 ? 0 : i < 10 ? 1 : 2, stars.childCount);
            }
            // The first star object, from stroke 5, ends on start2, and the second, from stroke
            // 10, on start.
            Assert.Equal("start2", Anim(w, "GameScene/starGrid/starGrid_0"));
            Assert.Equal("start", Anim(w, "GameScene/starGrid/starGrid_1"));
            // The last packet sent above was P (i = 10). Starting the count at 11 makes the next
            // one R, so every packet across the steps keeps swinging the brush.
            int sent = 11;
            for (int step = 1; step <= 9; step++)
            {
                // Twenty seconds is enough to cover the rest of the longest step, 15 s, plus the
                // change of step.
                Until(w, () => Game.curStep == step, 20);
                Assert.Equal(texts[step - 1], Text(w, "GameScene/panelUI/lblInfo"));
                if (step == 5)
                {
                    Assert.Equal("girl_1", Anim(w, "GameScene/panelGuide/imgChar"));
                }
                // Logged lines are gathered across drains, so a step's voice is found even if it
                // was logged during an earlier wait.
                log += w.Log();
                Assert.Contains("play Sounds/ment_en/" + voices[step - 1], log);
                w.Run("wait 3");
                for (int i = 0; i < packets[step - 1]; i++, sent++)
                {
                    w.Run("bt rx " + (sent % 2 == 0 ? P : R));
                }
                // Steps 1 to 4 count each swing, 5, 6 and the tongue only forward, 7 and 8 only backward.
                Assert.Equal(strokes[step - 1].ToString(), Text(w, Count));
                // Half the step's time gone: the warning shows with three strokes or fewer.
                w.Run("wait " + (times[step - 1] / 2 + 1.5f));
                string part = w.Log();
                log += part;
                // Only the part logged during this wait is checked. With the stroke table, the
                // warning is expected in step 2 (0 strokes) and step 4 (3 strokes) alone.
                Assert.Equal(strokes[step - 1] <= 3, part.Contains("show warning"));
            }
            // Step 10, the rinse, follows the nine brushing steps and has no stroke table.
            Until(w, () => Game.curStep == 10, 10);
            Assert.Equal("Rinse", Text(w, "GameScene/panelUI/lblInfo"));
            Until(w, () => Text(w, Result + "/lblResult") != "", 20);
            log += w.Log();
            Assert.Contains("play Sounds/ment_en/7", log);
            // 10 + 0 + 5 + 5 + 4 * 5 + 10, and the bonus of 10, in the band 51 to 70.
            Assert.Equal("60", Text(w, Result + "/lblScore"));
            Assert.Equal("Great job!", Text(w, Result + "/lblResult"));
            Assert.Equal("2grade", Anim(w, Result + "/saResult"));
            // Steps 5 to 8 each ended with their half star, which stays.
            Assert.All(Enumerable.Range(2, 4).Select(i => GameObject.Find("GameScene/starGrid/starGrid_" + i)), s => Assert.Equal("loop2 True", Anim(w, "GameScene/starGrid/" + s.name) + " " + s.activeSelf));
            Assert.Equal("girl", Anim(w, "GameScene/panelGuide/imgCharOutside"));
            Assert.Contains("play Sounds/ment_en/15", log);
        }
    }

    [Fact]
    public void TimersScoreTablesAndAnimationsFollowAgeAndGender()
    {
        using (World w = new World("MainScene"))
        {
            ConnectBrush(w);
            Register(w, "Joon", "8");
            StartGame(w);
            // An eight-year-old gets a 20 s first step and the boy's animation, against 15 s and
            // the girl without an account.
            Assert.Equal("20", Text(w, Timer));
            Assert.Equal("boy_f_1", Anim(w, "GameScene/panelGuide/imgChar"));
            Transform stars = GameObject.Find("GameScene/starGrid").transform;
            Transform cells = GameObject.Find("GameScene/panelGuide/imgPoint_OuterBottom/Cells").transform;
            w.Log();
            // Each stroke clears the next of the 12 germs; the 13th finds none left.
            for (int i = 1; i <= 13; i++)
            {
                w.Run("key A");
                Assert.Equal(i < 11 ? 0 : 1, stars.childCount);
                // Counting "_sarajim" in the freshly drained log gives one per stroke while germs
                // remain. From the 13th stroke the count is none, while the cell count stays at
                // 12.
                Assert.Equal(i <= 12 ? 1 : 0, w.Log().Split(new[] { "_sarajim" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(Math.Min(i, 12), cells.Cast<Transform>().Count(c => c.GetComponent<SkeletonAnimation>().AnimationName.EndsWith("_sarajim")));
            }

            w.Run("call btnGoMain_Click");
            Until(w, () => SceneManager.Instance.currentSceneName == "MainScene", 3);
            // The gender switch runs between filling the form and registering, so this account is
            // a four-year-old girl.
            Register(w, "Mina", "4", "call btnGender_Click");
            StartGame(w);
            Assert.Equal("15", Text(w, Timer));
            Assert.Equal("girl_f_1", Anim(w, "GameScene/panelGuide/imgChar"));
            // The new GameScene brings new objects, so the star grid is looked up again.
            stars = GameObject.Find("GameScene/starGrid").transform;
            w.Run("key A", "key A", "key A", "key A", "key A");
            // In the table for age 4, five strokes already give the half star, whereas age 8
            // needed eleven.
            Assert.Equal(1, stars.childCount);

            // Offline the account is not read: the tables of age 8, and the boy.
            w.Run("call btnGoMain_Click");
            Until(w, () => SceneManager.Instance.currentSceneName == "MainScene", 3);
            w.Run("net off");
            StartGame(w);
            Assert.Equal("20", Text(w, Timer));
            Assert.Equal("boy_f_1", Anim(w, "GameScene/panelGuide/imgChar"));
            // A front step takes the front table of age 8: its half star at stroke 6.
            stars = GameObject.Find("GameScene/starGrid").transform;
            // With no strokes sent, each of the first four 20 s steps runs out, so step 5 is
            // reached well within 120 s.
            Until(w, () => Game.curStep == 5, 120);
            Assert.Equal("boy_1", Anim(w, "GameScene/panelGuide/imgChar"));
            w.Run("wait 3", "key A", "key A", "key A", "key A", "key A");
            // The star count is taken after five strokes, so the assert isolates the sixth stroke
            // as the one that adds the half star.
            int before = stars.childCount;
            w.Run("key A");
            Assert.Equal(before + 1, stars.childCount);
        }
    }

    [Fact]
    public void ResultCountsUpThenShowsTheGradeOfItsBand()
    {
        using (World w = new World("MainScene"))
        {
            w.Run("scene GameScene");
            Until(w, () => Game != null, 3);
            // Puts a GameResultPanel on the result object, so Init can be called on it directly
            // without playing a game.
            w.Run("add " + Result + " GameResultPanel");
            // Each row holds a score, then the text, grade animation and voice expected for it.
            // Scores of 10 and 101 both expect the fifth grade.
            object[,] bands = { { 10, "I don't want cavities!", "5grade", "18" }, { 11, "Try a little harder!", "4grade", "17" },
                { 31, "Good job!", "3grade", "16" }, { 51, "Great job!", "2grade", "15" },
                { 71, "What a good kid!", "1grade", "14" }, { 101, "I don't want cavities!", "5grade", "18" } };
            for (int i = 0; i < bands.GetLength(0); i++)
            {
                int score = (int)bands[i, 0];
                w.Run("call " + Result + ":Init " + score, "wait 1.1");
                // After 1.1 s the count is under way but not finished. For a score of 10, the
                // label must read 1 to 9.
                Assert.InRange(int.Parse(Text(w, Result + "/lblScore")), 1, score - 1);
                w.Log();
                // The wait grows with the score, about sixty counted per second, plus a margin.
                // For 101 this is 101 / 60 + 1.2, about 2.88 s.
                w.Run("wait " + (score / 60f + 1.2f));
                Assert.Equal(score.ToString(), Text(w, Result + "/lblScore"));
                Assert.Equal(bands[i, 1], Text(w, Result + "/lblResult"));
                Assert.Equal(bands[i, 2], Anim(w, Result + "/saResult"));
                Assert.Contains("play Sounds/ment_en/" + bands[i, 3], w.Log());
            }
        }
    }

    [Fact]
    public void LostBrushBoxRetriesReconnectsAndCancels()
    {
        using (World w = new World("MainScene"))
        {
            ConnectBrush(w);
            w.Run("bt off");
            PressStart(w);
            // With the brush gone, pressing start opens the waiting box instead of beginning step
            // 1. It offers Retry but no OK.
            Until(w, () => GameObject.Find(Box) != null, 10);
            Assert.Equal("Waiting for the device to connect...", Text(w, Box + "/lblMessage"));
            Assert.True(GameObject.Find(Box + "/btnRetry").activeSelf && !GameObject.Find(Box + "/btnOK").activeSelf);

            // The brush is back; retry connects it and brushing starts.
            w.Run("bt near \"IE Love 7\" AA:01", "wait 0.5");
            // The brush being back is not enough on its own: the game stays at step 0 until Retry
            // is clicked.
            Assert.Equal(0, Game.curStep);
            w.Run("click \"" + Box + "/btnRetry\"");
            Until(w, () => Game.curStep == 1, 1);
            Assert.Null(GameObject.Find(Box));

            // Lost mid-step: the box opens and the timer stops; the brush reconnecting closes it.
            w.Run("wait 2", "bt off", "wait 0.5");
            Assert.NotNull(GameObject.Find(Box));
            string timer = Text(w, Timer);
            w.Run("wait 2");
            // While the box is open, the timer label holds the same text across two seconds.
            Assert.Equal(timer, Text(w, Timer));
            w.Run("bt near \"IE Love 7\" AA:01", "wait 0.1");
            Assert.Null(GameObject.Find(Box));
            w.Run("wait 1.5");
            // After reconnecting, the timer runs again, so the label changes within 1.5 s.
            Assert.NotEqual(timer, Text(w, Timer));

            w.Run("bt off", "wait 0.5", "click \"" + Box + "/btnCancel\"");
            // Cancel on the box ends the game at once, and the scene then returns to MainScene.
            Assert.True(Game.isGameEnd);
            Until(w, () => SceneManager.Instance.currentSceneName == "MainScene", 3);
        }
    }

    [Fact]
    public void PauseFreezesTimerAndStrokesResumeGoesOnGoMainAndQuit()
    {
        using (World w = new World("MainScene"))
        {
            ConnectBrush(w);
            StartGame(w);
            // One stroke is made before pausing, so the stroke count reads 1 when the pause
            // begins.
            w.Run("wait 1", "key A", "call btnPause_Click", "wait 0.3");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GameObject.Find("GameScene/panelPause").activeSelf);
            Assert.Equal(Vector3.one, GameObject.Find("GameScene/panelPause").transform.localScale);
            string timer = Text(w, Timer);
            // Keys and packets sent during the pause are all ignored: neither the timer nor the
            // stroke count moves.
            w.Run("key A", "bt rx " + P, "bt rx " + R, "bt rx " + P, "wait 2");
            Assert.Equal(timer, Text(w, Timer));
            Assert.Equal("1", Text(w, Count));

            w.Run("call btnResume_Click", "wait 1.5", "key A");
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEqual(timer, Text(w, Timer));
            Assert.Equal("2", Text(w, Count));

            w.Log();
            w.Run("call btnPause_Click", "call btnGoMain_Click");
            // Going to main from the pause disconnects the brush. It also puts timeScale back to
            // 1, so MainScene does not start frozen.
            Assert.Contains("DisconnectDevice()", w.Log());
            Assert.False(GameManager.Instance.isConnected);
            Assert.Equal(1f, Time.timeScale);
            Until(w, () => SceneManager.Instance.currentSceneName == "MainScene", 3);

            w.Run("scene GameScene");
            Until(w, () => Game != null, 3);
            w.Run("call btnQuit");
            Assert.True(Application.quitting);
        }
    }
}
