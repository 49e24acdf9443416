// The game's scenes, built in code as their scene files would build them: the game's components on
// objects, their public fields wired, dialogs and screens inactive at first.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Registers the scenes by build index: 0 logo, 1 main, 2 test, 3 top, 4 local_html.</summary>
    public static void Register()
    {
        // The order of these calls gives the build indexes, so LoadScene(0) in Program depends on
        // the logo being added first.
        Runtime.AddScene("logo", BuildLogo);
        Runtime.AddScene("main", BuildMain);
        Runtime.AddScene("test", BuildTest);
        Runtime.AddScene("top", BuildTop);
        Runtime.AddScene("local_html", BuildLocalHtml);
    }

    /// <summary>Adds a component to a new object and makes a named child for each unset field.</summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        // A GameObject already has its Transform, so Make<Transform> returns that one instead of
        // adding a second.
        T c = typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
        // Fill runs right after the component exists, so every object built through Make comes
        // with placeholders for its unset fields, nested as deep as their own fields go.
        Fill(c);
        return c;
    }

    static void Fill(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Skips fields already holding a value, fields marked HideInInspector and fields
            // declared in the assembly that defines Component, so only the game's own reference
            // fields get filled; value types are never null and are skipped too.
            if (f.GetValue(c) != null || f.IsDefined(typeof(HideInInspector)) || f.DeclaringType.Assembly == typeof(Component).Assembly) continue;
            // An array field is filled by the type of its elements.
            Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            object value;
            // A one-second mono clip: 44100 samples at 44100 Hz.
            if (t == typeof(AudioClip)) value = AudioClip.Create(f.Name, 44100, 1, 44100, false);
            else if (t == typeof(GameObject)) value = new GameObject(f.Name);
            else if (typeof(Component).IsAssignableFrom(t))
                value = typeof(Scenes).GetMethod("Make", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(t).Invoke(null, new object[] { f.Name, c.transform });
            else continue;
            GameObject made = value as GameObject;
            // Objects from Make are already parented; only a bare GameObject needs to be put under
            // c here.
            if (made != null) made.transform.SetParent(c.transform);
            if (f.FieldType.IsArray)
            {
                // An array field ends up with exactly one element, the made value.
                Array one = Array.CreateInstance(t, 1);
                one.SetValue(value, 0);
                value = one;
            }
            f.SetValue(c, value);
        }
    }

    /// <summary>
    /// Moving existing parts under a parent, so hiding the parent later hides them too.
    /// </summary>
    static void Under(Component parent, params Component[] parts) { foreach (Component p in parts) p.transform.SetParent(parent.transform); }

    /// <summary>
    /// Deactivates each part's object, the inactive-at-first state that dialogs and screens start
    /// in.
    /// </summary>
    static void Hide(params Component[] parts) { foreach (Component p in parts) p.gameObject.SetActive(false); }

    static void BuildLogo()
    {
        SFGalvarenLogoDelay delay = Make<SFGalvarenLogoDelay>("LogoDelay");
        // The sound player gets its own AudioSource on the logo's object, which LogoAnimation
        // later makes it play through.
        delay.Logo.gameObject.AddComponent<SFGalvarenPlaySound>().aud = delay.Logo.gameObject.AddComponent<AudioSource>();
        delay.Logo.gameObject.AddComponent<LogoAnimation>();
        // The logo starts hidden, so its LogoAnimation does not update until the logo object is
        // activated.
        Hide(delay.Logo);
    }

    /// <summary>The logo's animation: its start plays a sound, its end loads the menu.</summary>
    class LogoAnimation : MonoBehaviour
    {
        /// <summary>
        /// A tenth of a second: 4410 samples at 44100 Hz.
        /// </summary>
        readonly AudioClip _whoosh = AudioClip.Create("logo_whoosh", 4410, 1, 44100, false);
        float _time;

        void Update()
        {
            // _time is zero only before the first Update adds deltaTime, so the sound plays once;
            // with a zero deltaTime it would play again on the next frame. PlaySound is not
            // public, so it is reached by reflection.
            if (_time == 0) typeof(SFGalvarenPlaySound).GetMethod("PlaySound", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(GetComponent<SFGalvarenPlaySound>(), new object[] { _whoosh });
            _time += Time.deltaTime;
            // After 1.5 s of scaled time the component disables itself, so OnLogoFinished is
            // called only once.
            if (_time >= 1.5f)
            {
                enabled = false;
                GetComponent<SFGalvarenLogo>().OnLogoFinished();
            }
        }
    }

    static void BuildMain()
    {
        SFShopManager shop = Make<SFShopManager>("SFShopManager");
        Transform lines = Make<Transform>("LinePrefabs", shop.transform);
        // The container is hidden, so the line prefabs under it stay inactive templates.
        Hide(lines);
        // Four colours give four bats, indexes 0 to 3.
        Color[] colors = { Color.red, Color.blue, Color.green, new Color(1, 0.8f, 0) };
        shop.Bats = colors.Select((color, i) =>
        {
            SFPlayerLine line = Make<SFPlayerLine>("Line" + i, lines);
            // Each line prefab gets a collider, offset half a unit along x.
            line.gameObject.AddComponent<BoxCollider2D>().offset = new Vector2(0.5f, 0);
            return new SFBatSettings { BatColor = color, PlayerLinePrefab = line.gameObject };
        }).ToArray();

        SFAudioManager audio = Make<SFAudioManager>("SFAudioManager");
        SFMusicPlayer music = audio.gameObject.AddComponent<SFMusicPlayer>();
        music.aud = audio.MusicAudioSource;
        music.MusicTracks = new[] { "track_1", "track_2", "track_3" }.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray();
        // SFAudioManager.Awake destroys every manager after the first, so on a later load of main
        // the background must take its source from the one kept in Instance.
        AudioSource musicSource = SFAudioManager.Instance != null ? SFAudioManager.Instance.MusicAudioSource : audio.MusicAudioSource;

        SFMatchMaker matchMaker = Make<SFMatchMaker>("SFMatchMaker");
        matchMaker.SearchingText.gameObject.AddComponent<Text>();
        // The dialog's texts and buttons go under it, so showing or hiding the dialog carries them
        // along.
        Under(matchMaker.MatchDialog, matchMaker.NameText, matchMaker.WinsText, matchMaker.TotalGamesText, matchMaker.WinRateText,
            matchMaker.PracticeScoreText, matchMaker.AcceptButton, matchMaker.DeclineButton, matchMaker.CountDownText, matchMaker.WaitingOpponentText);
        SFMessageDialog message = Make<SFMessageDialog>("SFMessageDialog");
        Under(message.Dialog, message.MessageText);
        Hide(message.Dialog);
        Make<SFIAPManager>("SFIAPManager");
        SFPlatformAchievementsManager platform = Make<SFPlatformAchievementsManager>("SFPlatformAchievementsManager");
        string[] ids = { "hello_world", "veteran", "deflector", "hot_streak", "flawless", "close_call" };
        foreach (string id in ids)
        {
            SFPlatformAchievement a = Make<SFPlatformAchievement>(id, platform.transform);
            a.AchievementId = id;
            a.GooglePlayId = "gp_" + id;
            // veteran is the one incremental achievement, with 50 steps; each other one completes
            // in a single step.
            a.TotalSteps = id == "veteran" ? 50 : 1;
        }
        foreach (string board in new[] { "online_leaderboard", "practice_leaderboard" })
        {
            SFPlatformLeaderboard l = Make<SFPlatformLeaderboard>(board, platform.transform);
            l.Id = board;
            l.GooglePlayId = "gp_" + board;
        }
        Make<SFVideoPlayerUnityAds>("SFVideoPlayerUnityAds");
        Make<SFVideoPlayer>("SFVideoPlayer");
        Make<SFAdmob>("SFAdmob");
        Make<SFAppMetrica>("SFAppMetrica");
        Make<SFMultiplayerMobile>("SFMultiplayerMobile");
        Make<SFNetworkManager>("SFNetworkManager");

        SFLobby lobby = Make<SFLobby>("Lobby");
        Under(lobby.SettingsScreen, lobby.MusicButtonText, lobby.SfxButtonText, lobby.RestorePurchasesButton);
        Under(lobby.MainScreen, lobby.StatsText, lobby.PlayButton, lobby.RemoveAdsButton, lobby.AchievementButton, lobby.LeaderboardButton);
        // Settings, matchmaking, the bat dialog and the fader start hidden; the main screen stays
        // visible.
        Hide(lobby.SettingsScreen, lobby.MatchMakingDialog, lobby.BatDialog, lobby.FaderObject.transform);
        SFMusicBG bg = Make<SFMusicBG>("MenuBG");
        bg.MusicAud = musicSource;
        Make<SFAdPlacement>("AdPlacement");
        Make<Navigator>("Navigator");
    }

    static void BuildTest()
    {
        Transform prefabs = Make<Transform>("Prefabs");
        // Hiding the container before the ball is made leaves the ball template inactive, as a
        // prefab would be.
        Hide(prefabs);
        SFBall ball = Make<SFBall>("Ball", prefabs);
        // The Rigidbody2D is added after Make, and SFBall.Awake gets it with GetComponent.
        ball.gameObject.AddComponent<Rigidbody2D>();

        SFSystem system = Make<SFSystem>("System");
        system.BallPrefab = ball.transform;
        system.ScoreEffect = Make<Transform>("ScoreEffect", prefabs);
        // Depends on main having been loaded before, because SFAudioManager.Instance is set only
        // there; otherwise this throws.
        system.MusicAud = SFAudioManager.Instance.MusicAudioSource;
        // Keeps the particle system Fill made as the first element and adds two more, three in
        // all.
        system.BgParts = new[] { system.BgParts[0], Make<ParticleSystem>("BgParts1", system.transform), Make<ParticleSystem>("BgParts2", system.transform) };
        system.cam.transform.position = new Vector3(0, 0, -10);
        // The camera sits 10 units back and is turned -90 degrees about z.
        system.cam.transform.rotation = Quaternion.Euler(0, 0, -90);
        Hide(system.ReplayDialog, system.WinScreen, system.OpponentLeftDialog, system.WaitingDialog, system.ExitDialog,
            system.WaitingIcon, system.player1_side, system.player2_side);

        // Two walls, at y 5.2 and -5.2, each 40 units wide and one high, with colliders along the
        // top and bottom of the field.
        foreach (float y in new[] { 5.2f, -5.2f })
        {
            GameObject wall = new GameObject(y > 0 ? "TopWall" : "BottomWall");
            wall.transform.position = new Vector3(0, y, 0);
            wall.transform.localScale = new Vector3(40, 1, 1);
            wall.AddComponent<BoxCollider2D>();
        }
    }

    static void BuildTop()
    {
        TopSceneManager top = Make<TopSceneManager>("TopSceneManager");
        // Fill made webview as a bare GameObject, so the UniWebView component is added to it here.
        UniWebView view = top.webview.AddComponent<UniWebView>();
        view.url = "https://example.com/";
        view.loadOnStart = true;
        // The web view starts hidden.
        Hide(top.webview.transform);
        Make<Navigator>("Navigator");
    }

    static void BuildLocalHtml()
    {
        LocalHTMLSceneManager local = Make<LocalHTMLSceneManager>("LocalHTMLSceneManager");
        local.fileName = "index.html";
        local.htmlText = "<h1>Pong</h1><p>Draw a line to send the ball back.</p>";
        Make<Navigator>("Navigator");
    }
}
