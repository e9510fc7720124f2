using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the player's scenes as ./start does, on a fresh temporary persistentDataPath, with the
/// frames stepped faster than the real clock. Without a server, the proxy points at a closed port,
/// so every request fails at once as with no network.
/// </summary>
public sealed class Host
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "player-tests");

    public Host(string proxy = "http://127.0.0.1:9")
    {
        HttpClient.DefaultProxy = new WebProxy(proxy);
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        Engine.Reset(DataPath);
        Engine.LogWriter = null;
        Scenes.RegisterAll();
    }

    public Host Load(string scene)
    {
        Engine.LoadScene(scene);
        return this;
    }

    /// <summary>Steps frames until the condition holds; false after the real-time limit.</summary>
    public bool RunUntil(Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Engine.Step(0.05f);
            Thread.Sleep(2);
        }
        return true;
    }

    /// <summary>Steps frames for that much engine time.</summary>
    public void Run(double engineSeconds)
    {
        for (var t = 0.0; t < engineSeconds; t += 0.05)
        {
            Engine.Step(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>The newest active component of that type, as the player's "call" finds it.</summary>
    public static T Active<T>() where T : Component =>
        Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).LastOrDefault();

    public static string Screen => Program.Show();
}
