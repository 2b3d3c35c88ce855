/*
 * Calls into single components with no scene running: each test builds the object it needs
 * directly, on a new GameObject where it is a component. Each one checks a round trip or known
 * values. The checks cover MCrypt encrypting and decrypting back, RawPacket turning hex into named
 * values, SceneManager building and parsing parameter strings, and DefineClass's hash, time format
 * and shuffle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The calls other code makes that need no scene: MCrypt, RawPacket, SceneManager's params, DefineClass's helpers.</summary>
public class CoreTests
{
    [Fact]
    public void MCryptDecryptsWhatItEncrypted()
    {
        MCrypt mCrypt = new MCrypt();
        string key = "YOUR_AES_KEY_HERE_32_BYTES_LONG!", iv = "YOUR_AES_IV_HERE_32_BYTES_LONG!!";
        string secret = mCrypt.EncryptAES256(key, iv, "device_id=abc&user_name=지민");
        // 44 characters is the Base64 length of 32 bytes: the text is 30 UTF-8 bytes, because each
        // Korean letter takes 3, so it fills two 16-byte AES blocks.
        Assert.Equal(44, secret.Length);
        Assert.Equal("device_id=abc&user_name=지민", mCrypt.DecryptAES256(key, iv, secret));
    }

    [Fact]
    public void RawPacketReadsAnglesAndTemperature()
    {
        RawPacket packet = new GameObject("RawPacket").AddComponent<RawPacket>();
        // Too short a packet gives an empty dictionary instead of throwing.
        Assert.Empty(packet.ParsePacket("0102"));
        Dictionary<string, float> values = packet.ParsePacket("01" + "0083" + "FFFF" + "0000" + "0000" + "0100" + "0000" + "0154");
        Assert.Equal(1f, values["gyroX"], 3);
        Assert.Equal(-1f, values["IY"]);
        Assert.Equal(90f, values["accelAngleX"], 2);
        Assert.Equal(37.53f, packet.temperature, 2);
        // The first packet has no time step: 96% of a gyro angle of 0 and 4% of 90.
        Assert.Equal(3.6f, values["angleX"], 2);
        // Z against the X-Y plane: equal X and Z give 45 degrees.
        Assert.Equal(45f, packet.ParsePacket("01" + "0000" + "0000" + "0000" + "0100" + "0000" + "0100" + "0000")["accelAngleZ"], 2);
    }

    [Fact]
    public void SceneParamsRoundTrip()
    {
        SceneManager sceneManager = new GameObject("SceneManager").AddComponent<SceneManager>();
        string param = sceneManager.MakeParam(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } });
        Assert.Equal("a=1&b=2", param);
        // "c" has no '=' and is dropped; "b=x=y" replaces the earlier b, keeping only "x", the
        // text between the first and second '='.
        Dictionary<string, string> parsed = sceneManager.ParseParam(param + "&c&b=x=y");
        Assert.Equal("1", parsed["a"]);
        Assert.Equal("x", parsed["b"]);
        Assert.False(parsed.ContainsKey("c"));
    }

    [Fact]
    public void DefineClassHashesTimesAndShuffles()
    {
        DefineClass define = new GameObject("Define").AddComponent<DefineClass>();
        // The expected value is the standard MD5 of "abc", in lower-case hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", define.MD5Hash("abc"));
        // 125 seconds is 2 minutes 5 seconds; 90061 is one day plus 3661 seconds, and the expected
        // text shows only the 1 h 1 min 1 s after the whole day.
        Assert.Equal("02:05", DefineClass.SecondToTime(125));
        Assert.Equal("01:01:01", DefineClass.SecondToTime(90061));
        List<int> list = Enumerable.Range(0, 50).ToList();
        define.Shuffle(list);
        Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(x => x));
        // A shuffle of 50 items leaving every one in place has a chance of 1 in 50!, so this check
        // does not fail by luck.
        Assert.NotEqual(Enumerable.Range(0, 50), list);
    }
}
