/*
 * Restarts the game on fresh state, steps its frames and drives it through host commands. Start
 * clears the static fields an earlier run left set, gives the platform a new port and a new prefs
 * file, then runs the first seconds. Tests then alternate Type, Run and RunUntil and read results
 * with Text, Find and Output. These statics, Console.Out and the port are shared, so the assembly
 * turns off parallel test runs.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, on a fresh PlayerPrefs file, and runs it.</summary>
public static class World
{
    /// <summary>
    /// Each Start pre-increments this, so the first run listens on 47901 and no two runs in one
    /// process share a port.
    /// </summary>
    static int _port = 47900;

    /// <summary>
    /// Opponent connects to whatever port the latest Start gave the platform.
    /// </summary>
    public static int Port { get { return PlayGamesPlatform.Port; } }

    public static void Start(string prefs = null, int seed = 1, float seconds = 2.5f)
    {
        // The earlier run's room is left before the runtime is cleared.
        if (PlayGamesPlatform.Instance != null) PlayGamesPlatform.Instance.RealTime.LeaveRoom();
        Runtime.Clear();
        SFLobby.Multiplayer = null;
        SFLobby.RemovedAds = false;
        // This private static field is set back to true through reflection, alongside the other
        // statics reset here.
        typeof(SFLobby).GetField("_firstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        SFSystem.MessageCache.Messages.Clear();
        SFSystem.ball_leftside = false;
        PlayGamesPlatform.Port = ++_port;
        PlayGamesPlatform.UserName = "Tester";
        PlayerPrefs.FilePath = prefs ?? NewPrefs();
        UnityEngine.Random.InitState(seed);
        Program.Start();
        Run(seconds);
    }

    public static string NewPrefs()
    {
        string path = Path.Combine(Path.GetTempPath(), "pong-test-" + Guid.NewGuid() + ".txt");
        File.WriteAllText(path, "");
        return path;
    }

    public static void Run(float seconds)
    {
        // Runs about seconds / FrameTime frames; zero or negative seconds runs none.
        for (float t = 0; t < seconds; t += Runtime.FrameTime) Runtime.Step();
    }

    /// <summary>Runs frames until the condition holds; false if it never did in that many seconds.</summary>
    public static bool RunUntil(Func<bool> condition, float seconds = 30, bool sleep = false)
    {
        // The condition is checked before each frame and once more after the last, so a condition
        // that is already true costs no frame. Sleeping 1 ms per frame gives background threads,
        // such as an Opponent's reader, time to deliver.
        for (float t = 0; t < seconds; t += Runtime.FrameTime)
        {
            if (condition()) return true;
            Runtime.Step();
            if (sleep) System.Threading.Thread.Sleep(1);
        }
        return condition();
    }

    /// <summary>Types host commands, as a player would.</summary>
    public static void Type(params string[] commands)
    {
        var lines = new BlockingCollection<string>();
        foreach (string c in commands) lines.Add(c);
        // Completing the collection lets a reader that takes it to the end finish after these
        // commands instead of waiting for more.
        lines.CompleteAdding();
        Program.Play(lines, false);
    }

    /// <summary>The commands that draw a line from world (x, y0) to (x, y1) on the 720x1280 screen.</summary>
    public static string[] Line(float x, float y0, float y1)
    {
        // World y maps to the first screen number and world x to the second. For example, world
        // (0, 0) gives (int)(0.5 * 720) = 360 and (int)((0.9 / 24.889 + 0.5) * 1280) = 686, so
        // "360 686". The stroke is down at the start, a move to the midpoint and the end, then up.
        Func<float, float, string> at = (wx, wy) => (int)((-wy / 14 + 0.5f) * 720) + " " + (int)(((wx + 0.9f) / 24.889f + 0.5f) * 1280);
        return new[] { "down " + at(x, y0), "move " + at(x, (y0 + y1) / 2), "move " + at(x, y1), "up" };
    }

    public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    public static string Text(string name)
    {
        // Only active Text objects count; the first one with that name wins, and no match gives
        // null.
        Text text = Runtime.ActiveObjects().OfType<Text>().FirstOrDefault(t => t.name == name);
        return text == null ? null : text.text;
    }

    public static string Output(Action action)
    {
        // Console output is redirected for the action and restored in finally, even if the action
        // throws.
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }
}
