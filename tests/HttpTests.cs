/*
 * Tests HttpRequest and GameManager's server calls against the World's local server. The server
 * logs each request as it decoded it and keeps accounts and settings in Data. WithAccount boots
 * MainScene and runs GameManager's account coroutine, which gives the session a user id and e_id;
 * SendData then adds these to the requests the server receives. Answers are read through
 * ParseResult, which splits a response into its result code and data. The tests also cover retries
 * against a closed port, the three resize filters, and settings kept on the server and across a
 * restart.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>HttpRequest against the server stand-in, and GameManager's calls.</summary>
public class HttpTests
{
    /// <summary>Boots MainScene and adds an account through GameManager, which gives the session its ids.</summary>
    static World WithAccount()
    {
        World world = new World("MainScene");
        world.Run("wait 1");
        GameManager gm = GameManager.Instance;
        // The parameters are passed as a query fragment starting with "&", with device, name, age
        // and gender.
        gm.StartCoroutine(gm._PlusAccount("&device_id=" + gm.deviceId + "&user_name=Mina&age=5&gender=0"));
        world.Run("wait 0.2");
        // The wait lets the coroutine finish, and draining the log leaves the tests only their own
        // requests.
        world.Log();
        return world;
    }

    static int Count(string text, string part)
    {
        return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
    }

    [Fact]
    public void GetAndPostArriveEncryptedWithTheSessionIds()
    {
        using (World world = WithAccount())
        {
            HttpRequest http = GameManager.Instance.httpRequest;
            // The e_id stored by the server for the new account is what every later request must
            // carry.
            string eId = (string)world.Data()["accounts"][0]["e_id"], answer = null;
            http.StartCoroutine(http.SendData(DefineClass.PROJECT_URL + "/user/get", "", r => answer = r));
            world.Run("wait 0.1");
            Assert.Contains("/user/get?q=", http.lastUrl);
            // For a GET, the parameters travel inside q, so e_id never shows in the URL. The
            // server still logs user_id and e_id after decoding.
            Assert.DoesNotContain("e_id", http.lastUrl);
            Assert.Contains("[server] GET /user/get user_id=1&e_id=" + eId, world.Log());
            int code = -1;
            JSONNode data = null;
            // With a JSONNode, ParseResult fills the code and the result data as an object; here
            // code 1 and the account's name.
            http.ParseResult(ref code, ref data);
            Assert.Equal(1, code);
            Assert.Equal("Mina", data["user_name"].Value);
            Assert.Equal(http.result, answer);

            // Encrypted in q, or each param a field of its own.
            foreach (bool encrypt in new[] { false, true })
            {
                http.StartCoroutine(http.SendData(DefineClass.PROJECT_URL + "/user/delete", "device_id=x&user_name=Nobody", null, encrypt, "POST"));
                world.Run("wait 0.1");
                Assert.Contains("[server] POST /user/delete device_id=x&user_name=Nobody&user_id=1&e_id=" + eId, world.Log());
            }
            string text = null;
            http.ParseResult(ref code, ref text);
            Assert.Equal(2, code);
            // Given a text, ParseResult parses that text instead of the last response, so code 3
            // and the string data come from the literal.
            http.ParseResult(ref code, ref text, "{\"result_code\":3,\"result_data\":\"taken\"}");
            Assert.Equal(3, code);
            Assert.Equal("taken", text);
        }
    }

    [Fact]
    public void ServerThatDoesNotAnswerGivesThreeRetriesAndIsError()
    {
        // Binding port 0 picks a free port. Stopping the listener leaves that port closed, so the
        // connection is refused quickly.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (World world = new World("MainScene"))
        {
            world.Run("wait 1");
            HttpRequest http = GameManager.Instance.httpRequest;
            int calls = 0;
            world.Log();
            http.StartCoroutine(http.SendData("http://127.0.0.1:" + port + "/p/user/get", "a=1", r => calls++));
            world.Run("wait 0.5");
            string log = world.Log();
            Assert.True(http.isError);
            // One first attempt plus three retries gives four errors and three retry lines, yet
            // the callback runs once.
            Assert.Equal(4, Count(log, "HttpRequest(ERROR)"));
            Assert.Equal(3, Count(log, "HttpRequest(RETRY)"));
            Assert.Equal(1, calls);
            int code = 0;
            JSONNode data = null;
            http.ParseResult(ref code, ref data);
            Assert.Equal(-1, code);
            // A failed request parses to code -1, with "result is null" as its data.
            Assert.Equal("result is null", data.Value);

            // The game's server down at the first try and back for the retry: one callback, with the answer.
            string answer = null;
            calls = 0;
            world.Server.Stop();
            http.StartCoroutine(http.SendData(DefineClass.PROJECT_URL + "/user/get", "", r => { calls++; answer = r; }));
            // The server is stopped before the request, and Seed brings it back before the retry.
            // The one callback therefore carries a real answer.
            world.Seed(d => { });
            world.Run("wait 0.5");
            Assert.Equal(1, calls);
            Assert.Contains("result_code", answer);
        }
    }

    static Texture2D Row(params float[] greys)
    {
        // A texture one pixel tall, with one grey pixel per value, so each pixel's red channel
        // equals its grey value.
        Texture2D texture = new Texture2D(greys.Length, 1);
        texture.SetPixels(greys.Select(g => new Color(g, g, g, 1)).ToArray());
        return texture;
    }

    static float[] Reds(Texture2D texture)
    {
        // Rounding to three places absorbs float error from colour conversion and filtering.
        return texture.GetPixels().Select(c => (float)Math.Round(c.r, 3)).ToArray();
    }

    [Fact]
    public void ResizeTextureByNearestBilinearAndAverage()
    {
        using (World world = new World("MainScene"))
        {
            GameManager gm = GameManager.Instance;
            Texture2D four = Row(0f, 0.2f, 0.6f, 1f);
            // Halving four pixels, Nearest keeps source pixels 0 and 2 (0 and 0.6), while Average
            // gives 0 and 0.4.
            Assert.Equal(new[] { 0f, 0.6f }, Reds(gm.ResizeTexture(four, GameManager.ImageFilterMode.Nearest, 2, 1)));
            Assert.Equal(new[] { 0f, 0.4f }, Reds(gm.ResizeTexture(four, GameManager.ImageFilterMode.Average, 2, 1)));
            // Widening two pixels to four interpolates 0, then 0.5, then holds 1 past the last
            // source pixel.
            Assert.Equal(new[] { 0f, 0.5f, 1f, 1f }, Reds(gm.ResizeTexture(Row(0f, 1f), GameManager.ImageFilterMode.Biliner, 4, 1)));
        }
    }

    [Fact]
    public void SettingsGoToTheServerAndTheUserIsRefreshed()
    {
        using (World world = WithAccount())
        {
            GameManager gm = GameManager.Instance;
            gm.useSound = 0;
            gm.isAgree = 1;
            gm.SaveUserSettingToWeb();
            world.Run("wait 0.1");
            // The settings row for user 1 must hold use_sound 0, is_agree 1 and use_chocobar 1.
            Assert.Equal("0/1/1", string.Join("/", new[] { "use_sound", "is_agree", "use_chocobar" }.Select(f => (string)world.Data()["settings"]["1"][f])));

            // Changing the stored age gives RefreshUserInfo a new value to fetch into userInfo.
            world.Seed(d => d["accounts"][0]["age"] = "6");
            gm.RefreshUserInfo();
            world.Run("wait 0.1");
            Assert.Equal("6", gm.userInfo["age"].Value);

            gm.musicTrack = 2;
            gm.lastDevice = "AA:01";
            gm.SaveUserSetting();
            // SaveUserSetting keeps these locally, so the GameManager created by the restart reads
            // them back.
            world.Restart("MainScene");
            world.Run("wait 0.5");
            Assert.Equal(2, GameManager.Instance.musicTrack);
            Assert.Equal("AA:01", GameManager.Instance.lastDevice);
        }
    }
}
