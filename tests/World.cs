using System;
using System.IO;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as the Player does, with the server stand-in in-process on a loopback port, a
/// fresh data folder, and the game's output captured.
/// </summary>
public class World : IDisposable
{
    public readonly string Dir;
    public Server Server;
    public string Url;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    public World(string scene = "IntroScene", string lang = "en_US.UTF-8")
    {
        Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Server = new Server(DataFile);
        Url = Server.Start();
        Environment.SetEnvironmentVariable("LANG", lang);
        Console.SetOut(log);
        Program.Boot(Url, Path.Combine(Dir, "data"), scene);
    }

    public string DataFile
    {
        get { return Path.Combine(Dir, "server", "data.json"); }
    }

    /// <summary>Everything the game printed since the last call.</summary>
    public string Log()
    {
        string text = log.ToString();
        log.GetStringBuilder().Clear();
        return text;
    }

    public void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
    }

    /// <summary>Starts the app again on the same phone (its data folder kept).</summary>
    public void Restart(string scene)
    {
        Program.Boot(Url, Path.Combine(Dir, "data"), scene);
    }

    public T Get<T>(string path)
    {
        return GameObject.Find(path).GetComponent<T>();
    }

    /// <summary>The server's data as its file holds it.</summary>
    public JObject Data()
    {
        return JObject.Parse(File.ReadAllText(DataFile));
    }

    /// <summary>Changes the server's data file, as a tester seeding it would, and restarts the server.</summary>
    public void Seed(Action<JObject> change)
    {
        Server.Stop();
        JObject data = Data();
        change(data);
        File.WriteAllText(DataFile, data.ToString());
        Server = new Server(DataFile);
        Server.Start(new Uri(Url).Port);
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Server.Stop();
        try
        {
            Directory.Delete(Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
