/*
 * Plays online matches against an Opponent that joins the game over local TCP, and checks what
 * each side sees. Each scenario starts with World.Start, which resets static state and prefs.
 * Opponent.Matched then joins and trades stats so the match dialog is open, and Accepted has both
 * sides agree so the match scene loads. Other tests round-trip every message type through its byte
 * form. They also exercise achievements, leaderboards and cloud saves through
 * SFPlatformAchievementsManager and the PlayGamesPlatform it reports to.
 */
using System.IO;
using System.Linq;
using System.Text;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>Jobs 8 to 12: matchmaking, the online match, messages, achievements and leaderboards, cloud saves.</summary>
public class OnlineTests
{
    /// <summary>
    /// The rival's acceptance, a replay message with Replay set, is queued before the local accept
    /// click that runs 0.3 seconds later, so both sides have agreed when the click lands; the
    /// result is whether the scene named test loads within 5 seconds.
    /// </summary>
    static bool Accepted(Opponent rival)
    {
        rival.Send(new SFReplayMessage { Replay = true });
        World.Type("wait 0.3", "call SFMatchMaker.OnAcceptButtonClicked");
        return World.RunUntil(() => Runtime.SceneName == "test", 5, true);
    }

    [Fact]
    public void MatchDialogShowsTheOpponentAndEachEndingEndsAsTheCodeSays()
    {
        World.Start();
        // A room that connects without exactly two participants (the stand-in has none yet) fails the search.
        ((SFMultiplayerMobile)SFLobby.Multiplayer).OnRoomConnected(true);
        Assert.True(World.Find<SFLobby>().PlayButton.interactable);
        World.Type("call SFLobby.OnOnlineMatchButtonClicked", "wait 0.1");
        using (Opponent rival = Opponent.Matched())
        {
            // These values come from the stats Opponent.Matched sends: 3 wins out of 4 games shows
            // as 75%, and the practice score is 7.
            Assert.Equal("3", World.Text("WinsText"));
            Assert.Equal("4", World.Text("TotalGamesText"));
            Assert.Equal("75%", World.Text("WinRateText"));
            Assert.Equal("7", World.Text("PracticeScoreText"));
            // After 0.3 seconds of running, the dialog's countdown still reads 10.
            World.Type("wait 0.3");
            Assert.Equal("10", World.Text("CountDownText"));
            // Declining answers the rival with Replay false; the game then closes the connection
            // and makes the Play button usable again.
            World.Type("call SFMatchMaker.OnDeclineButtonClicked");
            Assert.False(rival.Await<SFReplayMessage>().Replay);
            Assert.True(World.RunUntil(() => rival.Closed, 5, true));
            Assert.True(World.Find<SFLobby>().PlayButton.interactable);
        }

        World.Type("call SFLobby.OnOnlineMatchButtonClicked", "wait 0.1");
        using (Opponent rival = Opponent.Matched())
        {
            // With neither side answering, the dialog times out within 12 seconds and the
            // connection is closed.
            Assert.True(World.RunUntil(() => World.Text("MessageText") == "Timeout!", 12, true));
            Assert.True(World.RunUntil(() => rival.Closed, 5, true));
        }

        // OK first dismisses the message left by the previous ending, then a new search starts.
        World.Type("call SFMessageDialog.OnOkButtonClicked", "call SFLobby.OnOnlineMatchButtonClicked", "wait 0.1");
        // Disposing right after the stats exchange closes the socket, which the game reports as a
        // disconnect.
        using (Opponent rival = Opponent.Matched())
            rival.Dispose();
        Assert.True(World.RunUntil(() => World.Text("MessageText") == "Opponent disconnected.", 5, true));

        World.Type("call SFMessageDialog.OnOkButtonClicked", "call SFLobby.OnOnlineMatchButtonClicked", "wait 0.1");
        using (Opponent rival = Opponent.Matched())
        {
            // Both sides accepting puts the game in online match mode.
            Assert.True(Accepted(rival));
            Assert.Equal(SFMatchMode.Online, SFSystem.MatchMode);
        }
    }

    [Fact]
    public void OnlineMatchMirrorsMovesAndSavesTheWin()
    {
        World.Start();
        using (Opponent rival = Opponent.Matched())
        {
            Assert.True(Accepted(rival));
            // On entering the scene this side starts the round by sending a ball sync with IsFirst
            // set.
            Assert.True(rival.Await<SFSyncBallMessage>(m => m.IsFirst) != null);
            Assert.Equal("Rival", World.Text("Player2NameText"));
            Assert.Equal("Tester", World.Text("Player1NameText"));
            // Three goals are scored; the match ends on the third, so that pass breaks out before
            // any replay exchange.
            for (int goal = 1; goal <= 3; goal++)
            {
                // The rival reports its ball at x = -9 moving left and its player line at x = 8;
                // the game mirrors that line, so it appears at x = -8 in the check below.
                rival.Send(new SFSyncBallMessage { BallPosition = new Vector3(-9, 1, 0), BallVelocity = new Vector2(-6, 0) });
                rival.Send(new SFPlayerMoveMessage { Position = new Vector3(8, 20, 0), Rotation = new Vector3(0, 0, 30), Scale = new Vector3(2, 0.5f, 0.5f) });
                // In the first round the opponent's replay arrives before this side sees the goal.
                if (goal == 1) rival.Send(new SFReplayMessage { Replay = true });
                Assert.True(World.RunUntil(() => Runtime.ActiveObjects().OfType<SFPlayerLine>().Any(l => l.transform.position.x == -8), 5, true));
                Assert.True(World.RunUntil(() => World.Text("score1txt") == "" + goal, 5, true));
                if (goal == 3) break;
                // After each goal except the last the game asks for a replay. From the second
                // round on, the rival answers only here, because round one's answer was sent
                // early. Either way a new round starts with an IsFirst ball sync and the score
                // carried over.
                Assert.True(rival.Await<SFReplayMessage>().Replay);
                if (goal > 1) rival.Send(new SFReplayMessage { Replay = true });
                Assert.NotNull(rival.Await<SFSyncBallMessage>(m => m.IsFirst));
                World.Type("wait 0.1");
                Assert.Equal("" + goal, World.Text("score1txt"));
            }

            // Player1ScoreText reaching 1 marks the finished match; the prefs, streak and
            // achievement progress below are checked against that one win.
            Assert.True(World.RunUntil(() => World.Text("Player1ScoreText") == "1", 10, true));
            Assert.Equal(1, PlayerPrefs.GetInt("MatchesWon"));
            Assert.Equal(1, PlayerPrefs.GetInt("TotalMatches"));
            Assert.Equal(1, PlayerPrefs.GetInt("streak"));
            PlayGamesPlatform games = PlayGamesPlatform.Instance;
            // Achievements are read on the platform under ids with the gp_ prefix.
            Assert.Equal(100, games.Progress("gp_hello_world"));
            Assert.Equal(1, games.Progress("gp_veteran"));
            Assert.Equal(100, games.Progress("gp_flawless"));
            Assert.Equal(0, games.Progress("gp_close_call"));
            long score = 0;
            SFPlatformAchievementsManager.Instance.RequestPlayerScore("online_leaderboard", (rank, s) => score = s);
            Assert.Equal(10, score);

            // A local replay request reaches the rival; once it answers, a fresh round starts with
            // the score back at 0.
            World.Type("call SFSystem.OnReplayButtonClicked true");
            Assert.True(rival.Await<SFReplayMessage>().Replay);
            rival.Send(new SFReplayMessage { Replay = true });
            Assert.NotNull(rival.Await<SFSyncBallMessage>(m => m.IsFirst));
            Assert.Equal("0", World.Text("score1txt"));
            // The rival then stays silent: the game sends a timeout message, shows the
            // opponent-left dialog within 30 seconds and closes the connection, and OK returns to
            // the main scene.
            Assert.NotNull(rival.Await<SFTimeoutMessage>());

            Assert.True(World.RunUntil(() => World.Find<SFSystem>().OpponentLeftDialog.gameObject.activeSelf, 30, true));
            Assert.True(World.RunUntil(() => rival.Closed, 5, true));
            World.Type("call SFSystem.OnOponnentLeftTheGameOkButtonClicked", "wait 1");
            Assert.Equal("main", Runtime.SceneName);
        }
    }

    [Fact]
    public void EveryMessageTypeSurvivesTheWireFormat()
    {
        // The set holds each message type once, with a negative number and a non-ASCII name among
        // the values.
        SFMessage[] messages =
        {
            new SFAckMessage(), new SFTimeoutMessage(), new SFReplayMessage { Replay = true }, new SFPickPlayerOneMessage { RandomNumber = -42 },
            new SFPlayerMoveMessage { Position = new Vector3(1, 2, 3), Rotation = new Vector3(0, 180, 45), Scale = new Vector3(5, 0.5f, 0.5f) },
            new SFPlayerStatsMessage { OpponentName = "Zoë", OpponentTotalWins = 1, OpponentTotalGames = 2, OpponentPracticeScore = 3 },
            new SFSyncBallMessage { BallPosition = new Vector3(-1, 4, 0), BallVelocity = new Vector2(6, -2), IsFirst = true },
        };
        foreach (SFMessage sent in messages)
        {
            // Each message goes through ToBytes and back through FromBytes.
            SFMessage got = SFMessage.FromBytes(sent.ToBytes());
            Assert.IsType(sent.GetType(), got);
            // Public fields are compared by their string forms in GetFields order, so vector
            // fields count as equal when they print the same.
            Assert.Equal(sent.GetType().GetFields().Select(f => "" + f.GetValue(sent)), got.GetType().GetFields().Select(f => "" + f.GetValue(got)));
        }
    }

    [Fact]
    public void AchievementsAndLeaderboardsAreKeptByIdAndShownFromTheLobby()
    {
        World.Start();
        SFPlatformAchievementsManager manager = SFPlatformAchievementsManager.Instance;
        // deflector shows 100 after one increment and veteran shows 2 after two; the test goes on
        // past the unknown id, so that call does not throw.
        manager.IncrementAchievement("deflector");
        manager.IncrementAchievement("veteran");
        manager.IncrementAchievement("veteran");
        manager.IncrementAchievement("no_such_achievement");
        // Posting 12 and then 5 keeps the higher score, so the player is rank 1 with 12.
        manager.PostScore("practice_leaderboard", 12);
        manager.PostScore("practice_leaderboard", 5);
        int rank = 0;
        long score = 0;
        manager.RequestPlayerScore("practice_leaderboard", (r, s) => { rank = r; score = s; });
        Assert.Equal(1, rank);
        Assert.Equal(12, score);

        // Both lobby buttons print to the console, which is captured here; names appear with the
        // gp_ prefix.
        string output = World.Output(() => World.Type("call SFLobby.OnAchievementsButtonClicked", "call SFLobby.OnLeaderboardsButtonClicked"));
        Assert.Contains("gp_deflector: 100", output);
        Assert.Contains("gp_veteran: 2", output);
        Assert.Contains("gp_practice_leaderboard #1 player:Tester: 12", output);
    }

    [Fact]
    public void CloudSavesLoadBackAndConflictsGoToTheResolver()
    {
        // A fresh folder for each run keeps saves from earlier runs out of this test.
        PlayGamesPlatform.SavesFolder = Path.Combine(Path.GetTempPath(), "pong-saves-" + System.Guid.NewGuid());
        World.Start();
        SFPlatformAchievementsManager manager = SFPlatformAchievementsManager.Instance;
        bool? saved = null;
        // With no ConflictResolutionCallback set the save reports failure; once a resolver
        // returning 1 is set, the same save succeeds and loads back.
        manager.SaveGame("slot", Encoding.UTF8.GetBytes("mine"), ok => saved = ok);
        Assert.False(saved);

        manager.ConflictResolutionCallback = (cloud, local) => 1;
        manager.SaveGame("slot", Encoding.UTF8.GetBytes("mine"), ok => saved = ok);
        Assert.True(saved);
        string loaded = null;
        manager.LoadGame("slot", (ok, data) => loaded = ok ? Encoding.UTF8.GetString(data) : null);
        Assert.Equal("mine", loaded);

        // Writing slot.sav directly makes the stored bytes differ from the last save; a resolver
        // returning 1 gives back the local "mine", and one returning 0 gives the file's "other
        // device".
        File.WriteAllText(Path.Combine(PlayGamesPlatform.SavesFolder, "slot.sav"), "other device");
        manager.LoadGame("slot", (ok, data) => loaded = Encoding.UTF8.GetString(data));
        Assert.Equal("mine", loaded);
        // The file is overwritten again before the second load, so that load meets the same
        // difference.
        File.WriteAllText(Path.Combine(PlayGamesPlatform.SavesFolder, "slot.sav"), "other device");
        manager.ConflictResolutionCallback = (cloud, local) => 0;
        manager.LoadGame("slot", (ok, data) => loaded = Encoding.UTF8.GetString(data));
        Assert.Equal("other device", loaded);
    }
}
