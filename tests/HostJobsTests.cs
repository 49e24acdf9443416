/*
 * Runs the game end to end through World, which starts the host on a prefs file, types host
 * commands (call, wait, key) and reads UI texts by object name; the asserts treat a text that is
 * not shown as null. Each test walks one feature: the splash, menu stats and quitting, settings
 * and line colours kept across runs, practice and local matches, the exit dialog, a background
 * that pulses with the music, the order of the local host's hooks, and the web view scenes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 1 to 7 and 16 to 19, through the host's scenes and typed commands.</summary>
public class HostJobsTests
{
    [Fact]
    public void SplashShowsTheLogoThenItsAnimationLoadsTheMenu()
    {
        // Output captures what is logged during start-up, so the logo's one-shot sound can be
        // checked; two more seconds let the logo animation load the main scene.
        string output = World.Output(() => World.Start(seconds: 0.1f));
        Assert.Equal("logo", Runtime.SceneName);
        Assert.NotNull(World.Find<SFGalvarenLogo>());
        Assert.Contains("[audio] Logo plays logo_whoosh once", output);
        World.Run(2);
        Assert.Equal("main", Runtime.SceneName);
    }

    [Fact]
    public void MenuShowsTheOnlineRecordOpensSettingsAndQuitsOnEscape()
    {
        string prefs = World.NewPrefs();
        // Each prefs line is key, tab, value, the format PlayerPrefs reads, so 3 wins out of 5
        // matches show as 3/5.
        System.IO.File.WriteAllText(prefs, "MatchesWon\t3\nTotalMatches\t5\n");
        World.Start(prefs);
        Assert.Equal("3/5", World.Text("StatsText"));

        // Escape with settings open neither quits nor returns to the menu: the music button still
        // shows and the stats text stays hidden. Only after going back does Escape quit.
        World.Type("call SFLobby.OnSettingsButtonClicked", "wait 0.5", "key Escape", "wait 0.1");
        Assert.Equal("Music:On", World.Text("MusicButtonText"));
        Assert.Null(World.Text("StatsText"));
        Assert.False(Runtime.QuitRequested);

        World.Type("call SFLobby.OnSettingsBackButtonClicked", "wait 0.5", "key Escape", "wait 0.1");
        Assert.True(Runtime.QuitRequested);
    }

    [Fact]
    public void MusicAndSoundSettingsAreKeptBetweenRuns()
    {
        // Both starts share one prefs file, so the music turned off in the first run is still off
        // in the second, next to the sound turned off there.
        string prefs = World.NewPrefs();
        World.Start(prefs);
        World.Type("call SFLobby.OnSettingsButtonClicked", "call SFLobby.OnSettingsMusicButtonClicked", "wait 0.5");
        Assert.Equal("Music:Off", World.Text("MusicButtonText"));
        Assert.True(SFAudioManager.Instance.MusicAudioSource.mute);

        World.Start(prefs);
        World.Type("call SFLobby.OnSettingsButtonClicked", "call SFLobby.OnSettingsSfxButtonClicked", "wait 0.5");
        Assert.Equal("Music:Off", World.Text("MusicButtonText"));
        Assert.Equal("Sfx:Off", World.Text("SfxButtonText"));
        Assert.True(SFAudioManager.Instance.MusicAudioSource.mute);
        Assert.True(SFAudioManager.Instance.SfxAudioSource.mute);
    }

    [Fact]
    public void ChosenLinesAreKeptAndColourTheNextMatch()
    {
        string prefs = World.NewPrefs();
        World.Start(prefs);
        // Bats 2 and 3 are chosen for players 1 and 2, and the next run's local match colours each
        // score text with that bat's colour.
        World.Type("call SFLobby.OnSettingsButtonClicked", "call SFLobby.OnSettingsPlayer1BatClicked", "wait 0.5", "call SFBatDialog.OnBatClicked 2",
            "call SFLobby.OnPlayerBatBackButtonClicked", "wait 0.5", "call SFLobby.OnSettingsPlayer2BatClicked", "wait 0.5", "call SFBatDialog.OnBatClicked 3");
        Assert.Equal("Player 2 line: 3", World.Text("ChoiceText"));

        World.Start(prefs);
        World.Type("call SFLobby.OnLocalMatchButtonClicked", "wait 0.2");
        SFSystem system = World.Find<SFSystem>();
        Assert.Equal(SFShopManager.Instance.Bats[2].BatColor, system.score1txt.color);
        Assert.Equal(SFShopManager.Instance.Bats[3].BatColor, system.score2txt.color);
    }

    [Fact]
    public void PracticeCountsReturnsUntilTheFirstGoal()
    {
        World.Start();
        World.Type("call SFLobby.OnPracticeModeButtonClicked", "wait 0.5");
        Assert.Equal(0.1f, Time.timeScale, 3);
        // After the typed player line, score1txt reaches 1. The last SFPlayerLine, the computer's,
        // wears bat 1's colour.
        World.Type(World.Line(-7, -3, 3));
        Assert.True(World.RunUntil(() => World.Text("score1txt") == "1"));
        SFPlayerLine computerLine = Runtime.ActiveObjects().OfType<SFPlayerLine>().Last();
        Assert.Equal(SFShopManager.Instance.Bats[1].BatColor, computerLine.ColorSprite.color);
        Assert.True(World.RunUntil(() => SFBall.pos.x < 0));

        // Once the ball has crossed below x 0, the result screen shows: the score of 1 becomes the
        // hiscore, is saved under PracticeHiscore and can be read back from the practice
        // leaderboard.
        Assert.True(World.RunUntil(() => World.Text("HiScoreText") != null));
        Assert.Equal("1", World.Text("ScoreText"));
        Assert.Equal("1", World.Text("HiScoreText"));
        Assert.Equal(1, PlayerPrefs.GetInt("PracticeHiscore"));
        long posted = -1;
        SFPlatformAchievementsManager.Instance.RequestPlayerScore("practice_leaderboard", (rank, score) => posted = score);
        Assert.Equal(1, posted);

        World.Type("call SFSystem.OnReplayButtonClicked true", "wait 1");
        Assert.Equal("0", World.Text("score1txt"));
        Assert.NotNull(World.Find<SFBall>());
    }

    [Fact]
    public void LocalMatchSlowsForTheCountdownAndIsWonAtWinScore()
    {
        World.Start();
        World.Type("call SFLobby.OnLocalMatchButtonClicked", "wait 0.5");
        Assert.Equal(0.1f, Time.timeScale, 3);
        World.Type(World.Line(-7, -3, 3));
        // The ball must first head right. The game then drops below full speed with player 2's
        // side shown, and the ball's speed climbs past 1.05.
        Assert.True(World.RunUntil(() => World.Find<SFBall>().rig.velocity.x > 0));
        Assert.True(World.RunUntil(() => Time.timeScale < 1));
        Assert.True(World.Find<SFSystem>().player2_side.gameObject.activeSelf);
        Assert.True(World.RunUntil(() => SFBall.spd > 1.05f));

        // A larger limit of 120 lets the match play out until Win2Text appears, with the score 1
        // to 3.
        Assert.True(World.RunUntil(() => World.Text("Win2Text") != null, 120));
        Assert.Equal("1", World.Text("score1txt"));
        Assert.Equal("3", World.Text("score2txt"));
        Assert.True(World.RunUntil(() => World.Text("Player2ScoreText") != null));
        Assert.Equal("1", World.Text("Player2ScoreText"));
        Assert.Equal("0", World.Text("Player1ScoreText"));

        World.Type("call SFSystem.OnReplayButtonClicked false", "wait 1");
        Assert.Equal("main", Runtime.SceneName);
    }

    [Fact]
    public void ExitAsksNoResumesAtTheOldSpeedYesLeaves()
    {
        World.Start();
        // Escape pauses at time scale 0 behind the exit dialog. No restores the 0.1 the match ran
        // at, and Yes returns to main.
        World.Type("call SFLobby.OnLocalMatchButtonClicked", "wait 0.5", "key Escape", "wait 0.5");
        Assert.Equal(0, Time.timeScale);
        Assert.True(World.Find<SFSystem>().ExitDialog.gameObject.activeSelf);

        World.Type("call SFSystem.OnExitNoButtonClicked", "wait 0.5");
        Assert.Equal(0.1f, Time.timeScale, 3);
        World.Type("key Escape", "wait 0.5", "call SFSystem.OnExitYesButtonClicked", "wait 0.5");
        Assert.Equal("main", Runtime.SceneName);
    }

    [Fact]
    public void MusicPlaysATrackAndTheBackgroundPulsesWithIt()
    {
        World.Start();
        AudioSource music = SFAudioManager.Instance.MusicAudioSource;
        Assert.Contains(music.clip, World.Find<SFMusicPlayer>().MusicTracks);
        Transform menuBg = World.Find<SFMusicBG>().BgParent;
        Assert.Equal(1, menuBg.localScale.x, 1);

        // The track is replaced by a 0.5 amplitude sine with a 512 sample period, one second long
        // at 44100 Hz. The menu background then shrinks to between 0.7 and 0.9, while the practice
        // scene's background swells to between 1.1 and 1.3.
        AudioClip tone = AudioClip.Create("tone", 44100, 1, 44100, false);
        tone.SetData(Enumerable.Range(0, 44100).Select(i => 0.5f * Mathf.Sin(i * 2 * 3.14159265f / 512)).ToArray(), 0);
        music.clip = tone;
        music.Play();
        World.Run(2);
        Assert.InRange(menuBg.localScale.x, 0.7f, 0.9f);

        World.Type("call SFLobby.OnPracticeModeButtonClicked", "wait 2");
        Assert.InRange(World.Find<SFSystem>().BgParent.localScale.x, 1.1f, 1.3f);
    }

    [Fact]
    public void NetworkManagerLogsALocalHostStarting()
    {
        World.Start();
        string output = World.Output(() => World.Type("call SFNetworkManager.StartHost"));
        string[] expected = { "on started server", "on started host", "on start client.", "on server connect connection id=0 hostid=-1",
            "on client connect", "server ready", "on server added player. playerid=0" };
        // Only lines that match an expected hook message are kept, in the order they were logged,
        // so the hooks must log in exactly the order StartHost calls them.
        Assert.Equal(expected, output.Split('\n').Select(l => l.Trim()).Where(expected.Contains));
    }

    [Fact]
    public void WebViewScenesCountDownAndLoadFromFileOrText()
    {
        World.Start();
        // 1.05 seconds into scene 3 the countdown shows 9 seconds left, and a further 9.5 seconds
        // let the page load.
        World.Type("call Navigator.NavigateTo 3", "wait 1.05");
        Assert.Equal("Show web view in 9s", World.Text("countDownText"));
        string output = World.Output(() => World.Type("wait 9.5"));
        Assert.Contains("[web view] load https://example.com/", output);
        Assert.Equal("https://example.com/", World.Find<UniWebView>().Loaded);

        // Scene 4 loads the bundled index.html by its file URL, or loads its htmlText, which
        // reaches the last UniWebView found.
        World.Type("call Navigator.NavigateTo 4", "wait 0.1", "call LocalHTMLSceneManager.LoadFromFile");
        Assert.Equal("file:///android_asset/index.html", World.Find<UniWebView>().Loaded);
        World.Type("call LocalHTMLSceneManager.LoadFromText");
        Assert.Equal(World.Find<LocalHTMLSceneManager>().htmlText, Runtime.ActiveObjects().OfType<UniWebView>().Last().Loaded);
    }
}
