// The start: does Unity's part for the game. It registers and builds the scenes, starts at the
// logo, runs frames in real time and takes one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // Standard input is read on its own thread into this queue, so the frame loop can poll for
        // a command without blocking on Console.ReadLine.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // Marks the end of input; once the queue is also empty, IsCompleted turns true and
            // Play stops.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        Start();
        Play(lines, true);
    }

    public static void Start()
    {
        Scenes.Register();
        // Register has to run first, because build index 0 is the first scene it adds, the logo.
        Runtime.LoadScene(0);
    }

    /// <summary>Runs frames and commands until quit, the end of the lines or Application.Quit.</summary>
    public static void Play(BlockingCollection<string> lines, bool paced)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double frames = 0;
        // Real time before which no further command is taken; a wait command sets it while frames
        // keep running.
        float waitUntil = 0;
        while (!Runtime.QuitRequested)
        {
            if (Time.realtimeSinceStartup >= waitUntil)
            {
                string line;
                if (lines.IsCompleted) break;
                // Paced, TryTake returns at once and the frame runs with or without a command;
                // unpaced, it blocks until a line arrives or input ends.
                if (paced ? lines.TryTake(out line) : lines.TryTake(out line, Timeout.Infinite))
                {
                    float wait;
                    if (!Execute(line.Trim(), out wait)) break;
                    waitUntil = Time.realtimeSinceStartup + wait;
                }
            }
            Runtime.Step();
            frames++;
            // Seconds the loop is ahead of real time: with a FrameTime of 1/60, frame 30 is due at
            // 0.5 s, so at 0.45 s elapsed it sleeps 0.05 s; when behind, frames run back to back
            // until they catch up.
            double ahead = frames * Runtime.FrameTime - clock.Elapsed.TotalSeconds;
            if (paced && ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    static bool Execute(string line, out float wait)
    {
        wait = 0;
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // Invariant culture, so 0.5 parses the same under any locale.
        Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
        // A bad number, a missing word or a failing call prints one error line, and the loop goes
        // on.
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "wait": wait = number(1); break;
                case "down":
                case "move":
                    Input.mousePosition = new Vector3(number(1), number(2), 0);
                    Input.MouseHeld = true;
                    break;
                case "up": Input.MouseHeld = false; break;
                case "key": Input.KeyPressed = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]); break;
                case "call": Call(words); break;
                case "show": Show(); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e)
        {
            // Reflection's Invoke wraps whatever the called method throws, so the inner message is
            // the one that means something.
            Console.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
        return true;
    }

    static void Call(string[] words)
    {
        // The target is written Type.Method and split at dots, so only a type name without a
        // namespace can be reached.
        string[] target = words[1].Split('.');
        Type type = typeof(SFSystem).Assembly.GetType(target[0]) ?? typeof(Runtime).Assembly.GetType(target[0]);
        object obj = Runtime.ActiveObjects().FirstOrDefault(o => type.IsInstanceOfType(o));
        if (obj == null)
        {
            Console.WriteLine("no active " + target[0]);
            return;
        }
        // Chosen by name and argument count among public and non-public instance methods; First
        // throws when none fits, and Execute reports that.
        MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == target[1] && m.GetParameters().Length == words.Length - 2);
        // Each word is converted to its parameter's type, so only convertible types such as
        // numbers, bools and strings can be passed.
        object[] args = method.GetParameters()
            .Select((p, i) => Convert.ChangeType(words[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        object result = method.Invoke(obj, args);
        if (method.ReturnType != typeof(void)) Console.WriteLine("=> " + result);
    }

    static void Show()
    {
        Console.WriteLine("scene: " + Runtime.SceneName + ", time scale: " + Time.timeScale);
        SFBall ball = UnityEngine.Object.FindObjectOfType<SFBall>();
        if (ball != null) Console.WriteLine("ball: " + ball.transform.position + " velocity " + ball.rig.velocity);
        foreach (Text text in Runtime.ActiveObjects().OfType<Text>().Where(t => t.text != "")) Console.WriteLine(text.name + ": " + text.text);
    }
}
