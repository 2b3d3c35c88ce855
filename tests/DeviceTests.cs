/*
 * Runs scenes with simulated device input to test the plugins and the brush. "bt near" and "bt rx"
 * stand for a nearby brush and its data, "pick" queues the picture the picker returns, "gps" sets
 * a location, and "net off" drops the network. The tests check GameManager's connection and screen
 * fields, PlayerPrefs and the Bluetooth panel's rows. They also read the log, which several tests
 * first empty with a discarded Log call so later checks see only new lines. The last test calls
 * each BD* bridge directly and waits for its answer.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The phone's plugins and the brush: screen size at start, brush list and connection,
/// the test screen and the BD* bridges.</summary>
public class DeviceTests
{
    const string Grid = "MainScene/panelBluetooth/Scroll View/Grid";
    /// <summary>
    /// Row opens a quote it does not close; each caller appends the rest of the path and the
    /// closing quote.
    /// </summary>
    const string Row = "\"" + Grid + "/lblDevice(Clone)";

    static string[] Rows(World world)
    {
        return world.Get<UIGrid>(Grid).transform.Cast<Transform>().Select(t => t.GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void StartTakesTheScreenSizeFromTheDevice()
    {
        // The resolution is set before the World starts, so reading 1080 by 1920 afterwards shows
        // start replaced it with the size the device reported.
        Screen.SetResolution(720, 1280, true);
        using (World world = new World())
        {
            world.Run("wait 1");
            Assert.Contains("GetDeviceScreenSize_Callback: 1080,1920", world.Log());
            Assert.Equal(1080, GameManager.Instance.deviceScreenWidth);
            Assert.Equal(1920, GameManager.Instance.deviceScreenHeight);
            Assert.Equal(1080, Screen.width);
            Assert.Equal(1920, Screen.height);
        }
    }

    [Fact]
    public void BrushListShowsOnlyKeepersAndKeepsATypedLabel()
    {
        using (World world = new World("MainScene"))
        {
            // "IE Love 7" is listed as "Keeper 7" and "Other" is left out; rows keep the order the
            // brushes were heard, not their signal strength.
            world.Run("wait 2", "bt near \"IE Love 7\" AA:01 -60", "bt near Other BB:02 -50", "bt near \"Keeper 2\" CC:03 -70",
                "call btnDevice_Click", "wait 1");
            Assert.Equal(new[] { "Keeper 7", "Keeper 2" }, Rows(world));
            Assert.False(GameObject.Find("MainScene/panelBluetooth/lblNoDevice").activeSelf);

            // The second row is the third device heard.
            world.Run("input \"" + Grid + "/#1/Input\" Minji", "call btnRefreshDevice_Click", "wait 1");
            Assert.Equal(new[] { "Keeper 7", "Minji" }, Rows(world));
            // The typed label is stored under the brush's listed name and shown in place of it
            // after a refresh.
            Assert.Equal("Minji", PlayerPrefs.GetString("Keeper 2"));
        }
    }

    [Fact]
    public void NoBrushNearShowsTheLabelUntilOneComes()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 2", "call btnDevice_Click", "wait 1");
            Assert.Empty(Rows(world));
            Assert.True(GameObject.Find("MainScene/panelBluetooth/lblNoDevice").activeSelf);

            // A brush heard while the panel is open is added without a refresh, and the no-device
            // label hides again.
            world.Run("bt near \"IE Love 3\" AA:03", "wait 0.1");
            Assert.Equal(new[] { "Keeper 3" }, Rows(world));
            Assert.False(GameObject.Find("MainScene/panelBluetooth/lblNoDevice").activeSelf);
        }
    }

    [Fact]
    public void ConnectingABrushSavesItAndTappingAgainDisconnects()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 2", "bt near \"Galaxy Buds\" BB:03", "bt near \"Keeper 2\" CC:03", "call btnDevice_Click", "wait 1", "click " + Row + "/btnConnect\"", "wait 1");
            // Galaxy Buds is not listed, so Row's path reaches the one Keeper row.
            Assert.Equal(new[] { "Keeper 2" }, Rows(world));
            Assert.True(GameManager.Instance.isConnected);
            Assert.Equal("CC:03", PlayerPrefs.GetString("lastDevice"));
            Assert.Equal("Connected!", world.Get<UILabel>("UI Root/MessageBoxPrefab_Camera(Clone)/lblMessage").text);
            Assert.Equal("connect_ok", world.Get<UISprite>(Grid + "/lblDevice(Clone)/Input").spriteName);

            world.Run("click " + Row + "/btnConnect\"", "wait 1");
            Assert.False(GameManager.Instance.isConnected);
            Assert.Equal("connect", world.Get<UISprite>(Grid + "/lblDevice(Clone)/Input").spriteName);
            Assert.Contains("\"result_type\":\"disconnect\"", world.Log());

            // A tap reconnects, and the refresh that follows leaves the brush disconnected; one
            // more tap connects it again.
            world.Run("click " + Row + "/btnConnect\"", "wait 1", "call btnRefreshDevice_Click", "wait 1");
            Assert.False(GameManager.Instance.isConnected);
            world.Run("click " + Row + "/btnConnect\"", "wait 1");
            Assert.True(GameManager.Instance.isConnected);
        }
    }

    [Fact]
    public void ClosingThePopupStopsTheScanAndDisconnects()
    {
        using (World world = new World("MainScene"))
        {
            world.Run("wait 2", "bt near \"Keeper 2\" CC:03", "call btnDevice_Click", "wait 1", "click " + Row + "/btnConnect\"", "wait 1",
                "call btnDevice_Click", "wait 1");
            Assert.True(GameManager.Instance.isConnected);
            world.Log();

            // After the popup closes, a new brush and incoming data are both sent, and neither may
            // appear in the log, showing the scan and the connection both ended.
            world.Run("call btnClosePopup_Click", "wait 1", "bt near \"Keeper 5\" EE:05", "bt rx 0102", "wait 1");
            Assert.False(GameManager.Instance.isConnected);
            string log = world.Log();
            Assert.Contains("DisconnectDevice()", log);
            Assert.Contains("\"result_type\":\"disconnect\"", log);
            Assert.DoesNotContain("Keeper 5", log);
            Assert.DoesNotContain("\"rx\"", log);
        }
    }

    [Fact]
    public void TestScreenUsesEveryPlugin()
    {
        using (World world = new World("TestScene"))
        {
            string picture = Path.Combine(world.Dir, "pic.png");
            Texture2D png = new Texture2D(40, 30);
            File.WriteAllBytes(picture, png.EncodeToPNG());
            // The brush's address is given in the long hyphenated form here, where MainScene's
            // tests use a short one.
            world.Run("wait 1", "bt near Keeper CC258448-50D3-146C-F2A6-8B7575042960", "call btnSearch_Click", "wait 0.1",
                "call btnConnect_Click", "wait 0.1", "call btnDisconnect_Click", "wait 0.1");
            string log = world.Log();
            Assert.Contains("\"result_type\":\"scan\",\"name\":\"Keeper\"", log);
            Assert.Contains("result: {\"result_type\":\"connect\"", log);
            Assert.Contains("result: {\"result_type\":\"disconnect\"", log);

            world.Run("call btnImagePick_Click", "wait 0.1");
            // The first pick has no picture queued, so the texture stays unset; the second uses
            // the path queued by "pick".
            Assert.Null(world.Get<TestScene>("TestScene").tempTexture.mainTexture);
            world.Run("pick " + picture, "call btnImagePick_Click", "wait 0.1");
            Assert.Equal(40, world.Get<TestScene>("TestScene").tempTexture.mainTexture.width);
            Assert.Equal(30, world.Get<TestScene>("TestScene").tempTexture.mainTexture.height);

            world.Log();
            world.Run("call btnShareSNS_Click", "call btnPlayYoutube_Click", "call btnPlayYoutubeHideControl_Click",
                "gps 37.5 127.0", "call btnGPS_Click", "wait 0.1");
            log = world.Log();
            Assert.Contains("[ShareLink] share: 테스트입니다.", log);
            // Carriage returns are removed so the check works with either line ending; the "\n"
            // makes it match the plain play line, not the one ending in "(controls hidden)".
            Assert.Contains("[Youtube] play: M7lc1UVf-VE\n", log.Replace("\r", ""));
            Assert.Contains("[Youtube] play: M7lc1UVf-VE (controls hidden)", log);
            // Exactly three lines starting with a success Default_Callback are expected from the
            // calls above.
            Assert.Equal(3, log.Split('\n').Count(l => l.StartsWith("Default_Callback: success")));
            Assert.Contains("result: {\"result_type\":\"location\",\"latitude\":37.5,\"longitude\":127}", log);
        }
    }

    [Fact]
    public void EachBridgeCallReachesItsDeviceAndIsAnswered()
    {
        // The World is started with a Korean locale, which is why the language code answered is
        // "ko".
        using (World world = new World("TestScene", "ko_KR.UTF-8"))
        {
            world.Run("wait 1");
            BDCommon common = world.Get<BDCommon>("GameManager/BDCommon");
            // Pairs of a BDCommon method and its expected answer, read two at a time by the loop
            // below.
            string[] answers = { "GetOSVersion", "9", "GetBundleVersion", "1", "GetLanguageCode", "ko", "GetDeviceScreenSize", "1080,1920" };
            for (int i = 0; i < answers.Length; i += 2)
            {
                world.Run("call GameManager/BDCommon:" + answers[i], "wait 0.1");
                Assert.Equal(answers[i + 1], common.result);
            }

            BDBluetooth bluetooth = new GameObject("BDBluetooth").AddComponent<BDBluetooth>();
            // A failed init callback marks the bridge done without setting isInit; the later Init
            // call succeeds within 0.1 s.
            bluetooth.SendMessage("Init_Callback", "fail");
            Assert.False(bluetooth.isInit);
            Assert.True(bluetooth.isDone);
            bluetooth.Init();
            world.Run("wait 0.1");
            Assert.True(bluetooth.isInit);

            string picked = null;
            BDImagePicker picker = world.Get<BDImagePicker>("BDImagePicker");
            world.Run("pick /sdcard/a.png");
            // The picker hands the queued path to the callback, while its result field stays
            // empty.
            picker.PickImage(r => picked = r);
            world.Run("wait 0.1");
            Assert.Equal("/sdcard/a.png", picked);
            Assert.Equal("", picker.result);

            BDGPS gps = world.Get<BDGPS>("BDGPS");
            gps.GetLocation();
            world.Run("wait 0.1");
            // No location was set with "gps", so the answer is empty, yet the call still finishes.
            Assert.Equal("", gps.result);
            Assert.True(gps.isDone);

            BDShareLink share = world.Get<BDShareLink>("BDShareLink");
            string shared = null;
            share.ShareLink("hi", r => shared = r);
            BDYoutube youtube = world.Get<BDYoutube>("BDYoutube");
            youtube.PlayVideo("abc", true);
            world.Run("wait 0.1");
            // The share and the video each answer "success" within the same 0.1 s wait.
            Assert.Equal("success", shared);
            Assert.True(youtube.isDone);
            Assert.Equal("success", youtube.result);
        }
    }
}
