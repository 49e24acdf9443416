using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

/// <summary>The other player's side of an online match: the stand-in's connection and the game's own messages.</summary>
public sealed class Opponent : IDisposable
{
    readonly TcpClient _client = new TcpClient();
    readonly BinaryWriter _writer;
    public readonly ConcurrentQueue<SFMessage> Received = new ConcurrentQueue<SFMessage>();
    public volatile bool Closed;

    public Opponent(string name)
    {
        _client.Connect("127.0.0.1", World.Port);
        _writer = new BinaryWriter(_client.GetStream());
        _writer.Write(name);
        BinaryReader reader = new BinaryReader(_client.GetStream());
        new Thread(() =>
        {
            try
            {
                reader.ReadString();
                while (true) Received.Enqueue(SFMessage.FromBytes(reader.ReadBytes(reader.ReadInt32())));
            }
            catch (Exception) { Closed = true; }
        }) { IsBackground = true }.Start();
    }

    public void Send(SFMessage message)
    {
        byte[] data = message.ToBytes();
        _writer.Write(data.Length);
        _writer.Write(data);
        _writer.Flush();
    }

    /// <summary>Runs the game until a message of that type arrives, and takes it.</summary>
    public T Await<T>(Func<T, bool> match = null) where T : SFMessage
    {
        T found = null;
        World.RunUntil(() => (found = Received.OfType<T>().FirstOrDefault(m => match == null || match(m))) != null, 30, true);
        SFMessage skipped;
        while (found != null && Received.TryDequeue(out skipped) && skipped != found) { }
        return found;
    }

    /// <summary>Joins the waiting game and exchanges stats, so the match dialog is open.</summary>
    public static Opponent Matched(string name = "Rival")
    {
        Opponent rival = new Opponent(name);
        rival.Await<SFPlayerStatsMessage>();
        rival.Send(new SFPlayerStatsMessage { OpponentName = name, OpponentTotalWins = 3, OpponentTotalGames = 4, OpponentPracticeScore = 7 });
        World.RunUntil(() => World.Text("NameText") == name, 5, true);
        return rival;
    }

    public void Dispose() { _client.Close(); }
}
