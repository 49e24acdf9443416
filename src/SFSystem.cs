/*
 * Runs one match scene of a game in which each side draws a short line to deflect a ball, in
 * practice, local or online mode. Update watches which half the ball is in through SFBall.pos and
 * the static ball_leftside. Each crossing slows time, starts a three-second countdown and lets the
 * receiving side draw, and releasing the touch places the line and restores normal time. A ball
 * past x = ±10 goes to PlayerScored, which starts another round or shows the win and replay
 * dialogs. Online, the opponent's messages go through MessageHandler with x mirrored, and time
 * stays frozen until both a move and a ball sync arrive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Game logic for each scene
/// It handles the line drawing and the messages exchanged with the opponent
/// </summary>
public class SFSystem : MonoBehaviour  {
	/// <summary>
	/// Plane z = 0 facing the camera; touch rays are intersected with it to turn screen positions
	/// into world points.
	/// </summary>
	private Plane _plane = new Plane(new Vector3(0, 0, -1), Vector3.zero);
	public SpriteRenderer[] Player1Sprites;
    public SpriteRenderer[] Player2Sprites;
    public Color Player1Color = Color.red;
    public Color Player2Color = Color.blue;
	/// <summary>
	/// Set true when the ball enters the x &lt; 0 half and false when it enters x &gt; 0; Update
	/// uses the change to detect each crossing exactly once.
	/// </summary>
	public static bool ball_leftside = false;
	public Transform cube;
	public UnityEngine.UI.Text txt;
	public UnityEngine.UI.Image imgCounter;
	public UnityEngine.UI.Text score1txt;
	public UnityEngine.UI.Text score2txt;
	public Transform player1_side;
	public Transform player2_side;
	public Transform BallPrefab;
	public Transform tap_start;
	public bool start_touch;
	public Camera cam;
	public AudioSource aud;
	public AudioSource MusicAud;
    public SpriteRenderer[] MusicSprites;
    public SpriteRenderer[] MusicSprites2;
    public Transform BgParent;
	public AudioClip CountSound;
	public Transform ScoreEffect;
	public Animator anim;
    public ParticleSystem[] BgParts;

	public SFReplayDialog ReplayDialog;
    public SFWinScreen WinScreen;
    public Transform OpponentLeftDialog;
    public Transform WaitingIcon;
    public Button ExitButton;
    public Transform WaitingDialog;

    public Text Player1NameText;
    public Text Player2NameText;

    public Animator CanvasAnimator;

    /// <summary>
    /// Points that end a match; PlayerScored clamps both scores to it.
    /// </summary>
    public static int WinScore = 2;
    public static SFMatchMode MatchMode = SFMatchMode.Practice;
    /// <summary>
    /// Holds messages that arrive before this scene starts; Start replays them through
    /// MessageHandler once the handlers are set up.
    /// </summary>
    public static SFMessageCache MessageCache = new SFMessageCache();

    /// <summary>
    /// Shake strength, decayed by 2 per real second in Update, so the value 2 set on a score lasts
    /// about one second.
    /// </summary>
    public static float CamShake = 0;

    private Vector3 _worldTouch;
    private int _maxTimer = 3;

    private int _score1 = 0;
    private int _score2 = 0;
	private int _maxLine = 0;
    private Transform _currentLine;

    /// <summary>
    /// Speed multiplier raised by 10% in EndCountDown; it also divides the countdown time scale and
    /// speeds up the timer.
    /// </summary>
    private float _ballSpeed = 1.0f;
    private bool _drawing = false;
    private bool _canDraw = false;
    /// <summary>
    /// Last whole second that played the tick sound; the starting 10 is above any count, so the
    /// first second always ticks.
    /// </summary>
    private float _lastTickCount = 10;

    private float _timer;
    private Transform _ball;
    private Vector3 _basePos;
    private bool _resetting;
    /// <summary>
    /// Real time of the last online activity; any value above zero arms the 20-second opponent
    /// timeout in Update, and -1 disarms it.
    /// </summary>
    private float _lastSwitchTime = -1;

    private int _currentBgPart = 0;
    /// <summary>
    /// Online only: whether the local player may draw now. It flips on each move sent or received.
    /// </summary>
    private bool _myTurn = false;

    private bool firstRound = true;

    private float _musicScale = 1;
    private float _musicScale2 = 1;
    private float _musicScale3 = 1;

    private int _ballCount = 0;
    private SFBatSettings _player1Settings;
    private SFBatSettings _player2Settings;
    
    private int _matchScore1;
    private int _matchScore2;

    /// <summary>
    /// Snapshot of the ball taken when it enters the local left half; SendPlayerMoveMessage sends
    /// it ahead of the line.
    /// </summary>
    private SFSyncBallMessage _syncBallMessage = new SFSyncBallMessage() { IsFirst = false };
    /// <summary>
    /// Together with the next flag, frozen time resumes only once both the opponent's move and its
    /// ball sync have arrived, in either order.
    /// </summary>
    private bool _syncBallMessageReceived;
    private bool _playerMoveMessageReceived;

    /// <summary>
    /// Replay agreement: a new round starts once both the sent and the received replay messages are
    /// true.
    /// </summary>
    private bool _sentReplayMessage;
    private bool _receivedReplayMessage;

    private bool _paused;
    /// <summary>
    /// Time scale saved when the exit dialog opens, restored if the player declines to leave.
    /// </summary>
    private float _oldTimeScale;
    public Transform ExitDialog;
    void Start() {
        // Bat settings come from the shop manager's selected indices and supply each side's colour
        // and line prefab.
        _player1Settings = SFShopManager.Instance.Bats[SFShopManager.Instance.Player1LineIndex];
        _player2Settings = SFShopManager.Instance.Bats[SFShopManager.Instance.Player2LineIndex];
        Player1Color = _player1Settings.BatColor;
        Player2Color = _player2Settings.BatColor;

        if (MatchMode == SFMatchMode.Online)
        {
            SFPlatformAchievementsManager.Instance.IncrementAchievement("hello_world");
            SFPlatformAchievementsManager.Instance.IncrementAchievement("veteran");
        }

        if (MatchMode == SFMatchMode.Online && SFLobby.Multiplayer != null)
        {
            SFLobby.Multiplayer.SetReceiveHandler(MessageHandler);
            SFLobby.Multiplayer.SetOnOponnentLeftAction(OnOponnentLeftTheGame);
        }

        Vector3 camPos = cam.transform.position;
        // Orthographic size is half the view height, so dividing by aspect fixes the visible
        // width: 2 × (7 / aspect) × aspect = 14 units, or 16 units on the 320/480 screens below.
        cam.orthographicSize = 7.0f / cam.aspect;
        if (Screen.width == 320 || Screen.height == 480)
        {
            cam.orthographicSize = 8.0f / cam.aspect;
            ExitButton.transform.position += new Vector3(0, 55, 0);
        }
        camPos.x = -0.9f;
        cam.transform.position = camPos;

        if (MatchMode == SFMatchMode.Online && SFLobby.Multiplayer != null)
        {
            if (Social.localUser.authenticated)
            {
                Player1NameText.text = Social.localUser.userName;
            }
            else
            {
                Player1NameText.gameObject.SetActive(false);          
            }
            Player2NameText.text = SFLobby.Multiplayer.GetOpponentName();
        }
        else
        {
            Player1NameText.gameObject.SetActive(false);            
            Player2NameText.gameObject.SetActive(false);            
        }

        // Captured after the camera is moved; shake offsets are applied around this point.
        _basePos = cam.transform.position;

        ChangeBg();

        foreach (var sr in Player1Sprites) sr.color = Player1Color;
        foreach (var sr in Player2Sprites) sr.color = Player2Color;
        Player1NameText.color = Player1Color;
        Player2NameText.color = Player2Color;
        score1txt.color = Player1Color;
        score2txt.color = Player2Color;

		Destroy (tap_start.gameObject);
        // Marks the current press as the start tap, so Update ignores it for drawing until the
        // button is released.
        start_touch = true;
        // Spawns the first ball and, online, decides who serves.
        Reset();

        if (MatchMode == SFMatchMode.Online)
        {
            ExitButton.interactable = false;
        }
        if (MatchMode == SFMatchMode.Practice)
        {
            score2txt.gameObject.SetActive(false);
        }

        // Cached messages are replayed only after Reset so they act on the new ball, then cleared
        // so none is handled twice.
        foreach (SFMessage msg in MessageCache.Messages)
        {
            MessageHandler(msg);
        }
        MessageCache.Messages.Clear();
    }
	// Update is called once per frame
	void Update () {

	    // Escape goes through the same path as the exit button, which does nothing online.
	    if (Input.GetKeyDown(KeyCode.Escape))
	    {
	        OnExitButtonClicked();
	    }
	    // While paused, shake, timers, scoring and drawing all stop, not just time.
	    if (_paused)
	    {
	        return;
	    }

        // Real time is used because timeScale may be 0 while waiting; over 20 seconds without
        // opponent activity counts as the opponent leaving.
        if (MatchMode == SFMatchMode.Online && _lastSwitchTime > 0 && Time.realtimeSinceStartup - _lastSwitchTime > 20)
        {
            _lastSwitchTime = -1;
            OnOponnentLeftTheGame();
            SFLobby.Multiplayer.StopGame();
        }

	    // A frozen time scale here means waiting for the opponent, so a spinner turns 5 degrees
	    // per frame.
	    if (Time.timeScale == 0)
	    {
	        WaitingIcon.gameObject.SetActive(true);
	        WaitingIcon.Rotate(0, 0, -5.0f);
	    }
	    else
	    {
	        WaitingIcon.gameObject.SetActive(false);
	    }
		if (CamShake > 0) {
			// Each axis gets a random offset scaled by CamShake × 0.2, so at CamShake 2 the camera
			// moves up to 0.4 units per axis.
			cam.transform.position = _basePos + new Vector3 (UnityEngine.Random.Range (1f, -1f), UnityEngine.Random.Range (1f, -1f), UnityEngine.Random.Range (1f, -1f)) * CamShake * 0.2f;
            CamShake -= Time.unscaledDeltaTime * 2;

            if (CamShake <= 0)
            {
                CamShake = 0;
                cam.transform.position = _basePos;
            }
		}

        // Ball has just entered the right half: the left player's line is removed and the return
        // is counted.
        if (SFBall.pos.x > 0 && ball_leftside == true)
		{
			ball_leftside = false;
			if(_currentLine)
			    Destroy (_currentLine.gameObject);
	        _ballCount++;


	        if ((MatchMode == SFMatchMode.Practice || MatchMode == SFMatchMode.Online))
	        {
	            // Called on every crossing from the 30th onward, not just once.
	            if (_ballCount >= 30)
	            {
	                SFPlatformAchievementsManager.Instance.IncrementAchievement("deflector");
	            }
	        }

            // Practice answers at once with a computer line; online freezes time until the
            // opponent's messages arrive; local starts player 2's countdown.
            if (MatchMode == SFMatchMode.Practice)
            {
				score1txt.text = "" + _ballCount;
                PracticeResponse();
            }
            else if (MatchMode == SFMatchMode.Online) 
            {
                _lastSwitchTime = Time.realtimeSinceStartup;
                Time.timeScale = 0;
            }
            else
            {
                _timer = _maxTimer;
                // Ball velocity and _ballSpeed are both scaled by 1.1 in EndCountDown, so dividing
                // by _ballSpeed keeps the slowed ball's on-screen speed the same as the match
                // speeds up.
                Time.timeScale = 0.1f / _ballSpeed;

                _canDraw = true;
                player2_side.gameObject.SetActive(true);
            }
		}
		// Ball has just entered the left half, which online is always the local player's side.
		if (SFBall.pos.x < 0 && ball_leftside == false) {
			ball_leftside = true;
			_timer = _maxTimer;
			Time.timeScale = 0.1f / _ballSpeed;

			
			_canDraw = true;
			if(_currentLine)
			    Destroy (_currentLine.gameObject);
			player1_side.gameObject.SetActive (true);

            // Snapshot taken at the crossing, before any line is drawn, so the opponent can
            // restart the ball from this point.
            _syncBallMessage.BallPosition = SFBall.pos;
            _syncBallMessage.BallVelocity = _ball.GetComponent<Rigidbody2D>().velocity;

            _lastSwitchTime = Time.realtimeSinceStartup;
        }
		
		
		if (_timer > 0) {
			// Higher speed drains the countdown faster: at _ballSpeed 2 the three seconds last 1.5
			// real seconds.
			_timer -= Time.unscaledDeltaTime * _ballSpeed;
			imgCounter.fillAmount = _timer / 3;
            // Displayed count rounds up, so 2.4 seconds left shows 3; a tick plays each time that
            // number changes.
            float count = Mathf.Ceil(_timer);
            if (count != _lastTickCount && count > 0)
            {
                aud.PlayOneShot(CountSound, 1);
                _lastTickCount = count;
			}
			
			txt.text = "" + count;
			if(_timer <= 0)
			{
                // When time runs out, the drawing side resumes normal time and online tells the
                // opponent; a waiting online side only slows further by 0.7.
                if (_myTurn || MatchMode != SFMatchMode.Online)
                {
                    Time.timeScale = 1;
                    if (MatchMode == SFMatchMode.Online)
                    {
                        SendTimeoutMessage();
                    }
                }
			    else
			    {
			        Time.timeScale *= 0.7f;
			    }
				EndCountDown();
            }
		}
		// Drawing needs a held press, an open countdown, a press other than the start tap and,
		// online, the local turn.
		if (Input.GetMouseButton(0) && _canDraw && !start_touch && (_myTurn || MatchMode != SFMatchMode.Online)) {
                Ray screenRay = cam.ScreenPointToRay(Input.mousePosition);
                float distance = 10.0f;
                
                if (_plane.Raycast(screenRay, out distance))
                {
                    _worldTouch = screenRay.GetPoint(distance);
                }

                // Lines may start only in the active side's zone, x between -10 and -5 or 5 and
                // 10; with no side active the empty range rejects every touch.
                float minX = 0;
                float maxX = 0;
                if (player1_side.gameObject.activeSelf)
                {
                    minX = -10;
                    maxX = -5;
                }
                if (player2_side.gameObject.activeSelf)
                {
                    minX = 5;
                    maxX = 10;
                }

                // Only the start point must lie in the zone; afterwards the line follows the
                // finger anywhere.
                if((_drawing == false) && minX < _worldTouch.x && maxX > _worldTouch.x)
			    {
					if (ball_leftside) {
                        _currentLine = Instantiate(_player1Settings.PlayerLinePrefab.transform, _worldTouch, Quaternion.identity);
					    SFPlayerLine pl = _currentLine.GetComponent<SFPlayerLine>();
					    pl.ApplyColor(Player1Color);
					}else {
                        _currentLine = Instantiate(_player2Settings.PlayerLinePrefab.transform, _worldTouch, Quaternion.identity);
                        SFPlayerLine pl = _currentLine.GetComponent<SFPlayerLine>();
                        pl.ApplyColor(Player2Color);
					}
					_drawing = true;
				}

				if(_currentLine) 
				{
                    _currentLine.rotation = Quaternion.FromToRotation(new Vector3(1, 0, 0), _worldTouch - _currentLine.position);
					// Length is twice the drag distance capped at 5: a 1.5-unit drag gives scale
					// 3, a 4-unit drag gives 5.
					_currentLine.localScale = new Vector3(Mathf.Min((_currentLine.position - _worldTouch).magnitude*2, 5), 0.5f, 0.5f);
				}
        
		}
		else
		{
			// Releasing after a line was started commits it: online sends the move, the countdown
			// ends early and normal time returns.
			if(_drawing)
			{
			    if (MatchMode == SFMatchMode.Online)
			    {
			        SendPlayerMoveMessage();
	            }
				_drawing = false;
				_canDraw = false;

				EndCountDown();
				Time.timeScale = 1;
			}
			// Cleared only when no button is held, which ends the start tap.
			start_touch = false;
		}

		// Leaving through x = 10 scores for player 1, through x = -10 for player 2; _resetting
		// blocks repeats until Reset.
		if (SFBall.pos.x > 10 && !_resetting) {
			PlayerScored(true);
		}
		
		if (SFBall.pos.x < -10 && !_resetting) {
			PlayerScored(false);
		}
		
	}

	/// <summary>
	/// Records a point, plays the score effects and removes the ball, then either ends the match or
	/// arranges the next round.
	/// </summary>
	void PlayerScored(bool player1){

        if (MatchMode == SFMatchMode.Online)
        {
            _lastSwitchTime = Time.realtimeSinceStartup;
        }

        if (player1)
        {
	        CanvasAnimator.SetTrigger("Score1");
	        // Scores never exceed WinScore, which the flawless and close-call checks rely on.
	        _score1 = Mathf.Min(_score1 + 1, WinScore);
        }
	    else
	    {
	        CanvasAnimator.SetTrigger("Score2");
	        _score2 = Mathf.Min(_score2 + 1, WinScore);
	    }
			
		score1txt.text = "" + _score1;
		score2txt.text = "" + _score2;
		_resetting = true;
		Transform et = Instantiate (ScoreEffect, SFBall.pos, ScoreEffect.rotation);
		Destroy (et.gameObject, 2);

		CamShake = 2;

		Destroy (_ball.gameObject);

		anim.SetFloat ("BgSpeed", -50);
		anim.SetBool ("OnWin", true);
		ChangeBg ();
        // Practice ends on any point, since a miss ends the rally; the other modes end when either
        // side reaches WinScore.
        if (MatchMode == SFMatchMode.Practice || _score1 >= WinScore || _score2 >= WinScore)
        {
            if (MatchMode == SFMatchMode.Online)
            {
                int totalMatches = PlayerPrefs.GetInt("TotalMatches", 0);
                totalMatches++;
                PlayerPrefs.SetInt("TotalMatches", totalMatches);

                if (player1)
                {
                    int matchesWon = PlayerPrefs.GetInt("MatchesWon", 0);
                    matchesWon++;
                    PlayerPrefs.SetInt("MatchesWon", matchesWon);

                }
                // Disarms the opponent timeout while the match-end dialogs are up.
                _lastSwitchTime = -1;
            }

            StartCoroutine(ShowReplayDialog(player1));
        }
	    else
	    {
	        if (MatchMode == SFMatchMode.Online)
	        {
	            // Online, the next round waits for both sides' replay messages; whichever side
	            // finds the other's already received resets here, the other in
	            // OnReplayMessageReceived.
	            SendReplayMessage(true);
                if (_receivedReplayMessage)
                {
                    Reset();
                }
	        }
	        else
	        {
                SFAnimUtils.GetInstance().ExecuteDelayed(Reset, 1.0f);
            }
	    }
	}

    /// <summary>
    /// Coroutine run at match end: updates online streak, achievements and leaderboard, shows the
    /// win screen outside practice, fills the replay dialog and opens it.
    /// </summary>
    IEnumerator ShowReplayDialog(bool player1Won)
    {

        ExitButton.interactable = false;

	    if (MatchMode == SFMatchMode.Online)
	    {

	        if (player1Won)
	        {
	            int streak = PlayerPrefs.GetInt("streak", 0);
	            streak++;
	            // Achievement fires only when the streak reaches exactly 3, not on later wins; any
	            // loss sets the streak back to 0.
	            if (streak == 3)
	            {
	                SFPlatformAchievementsManager.Instance.IncrementAchievement("hot_streak");
	            }
	            PlayerPrefs.SetInt("streak", streak);
                // With WinScore 2, a 2–0 win counts as flawless and a 2–1 win as a close call.
                if (_score1 == WinScore && _score2 == 0)
                {
                    SFPlatformAchievementsManager.Instance.IncrementAchievement("flawless");
                }
                if (_score1 == WinScore && _score2 == WinScore - 1)
                {
                    SFPlatformAchievementsManager.Instance.IncrementAchievement("close_call");
                }            

                // The leaderboard score is read back, raised by 10 and posted again when the
                // callback runs.
                SFPlatformAchievementsManager.Instance.RequestPlayerScore("online_leaderboard", (rank, score) =>
	            {
                    score += 10;
                    Debug.Log("social posting score="+score);
                    SFPlatformAchievementsManager.Instance.PostScore("online_leaderboard", score);
                });
	        }
	        else
	        {
	            PlayerPrefs.SetInt("streak", 0);
	        }
	    }

        

        if (MatchMode != SFMatchMode.Practice)
        {
            yield return WinScreen.Show(player1Won, MatchMode == SFMatchMode.Local);
        }

        ReplayDialog.ShowScores(MatchMode == SFMatchMode.Practice);
        if (MatchMode == SFMatchMode.Practice)
        {
	        // Practice high score is the most crossings in one rally, kept in PlayerPrefs.
	        int hiscore = PlayerPrefs.GetInt("PracticeHiscore", 0);
	        if (_ballCount > hiscore)
	        {
	            hiscore = _ballCount;
	            PlayerPrefs.SetInt("PracticeHiscore", hiscore);
	        }

	        if (SFPlatformAchievementsManager.Instance != null)
	        {
                SFPlatformAchievementsManager.Instance.PostScore("practice_leaderboard", hiscore);
            }

	        ReplayDialog.ScoreText.text = "" + _ballCount;
            ReplayDialog.HiScoreText.text = "" + hiscore;

        }
	    else
	    {
	        if (player1Won)
	        {
	            // Match wins accumulate across replays within this scene.
	            _matchScore1++;
	        }
	        else
	        {
	            _matchScore2++;
	        }

            ReplayDialog.Player1ScoreText.text = "" + _matchScore1;
            ReplayDialog.Player2ScoreText.text = "" + _matchScore2;
        }

        // Restored before the popup so its animation runs even if the match ended with time
        // slowed.
        Time.timeScale = 1;       
        SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
        yield return SFAnimUtils.ShowWindow(ReplayDialog.transform, false);
    }

    /// <summary>
    /// Replay dialog answer: yes clears the score and starts a round, online only once the opponent
    /// agrees, otherwise showing the waiting dialog; no tells an online opponent and leaves.
    /// </summary>
    public void OnReplayButtonClicked(bool yes)
    {
        if (yes)
	    {
	        if (MatchMode != SFMatchMode.Online)
	        {
	            ExitButton.interactable = true;
	        }

	        StartCoroutine(SFAnimUtils.CloseWindow(ReplayDialog.transform, 1, true));

            _score1 = _score2 = 0;
            score1txt.text = score2txt.text = "0";
            if (MatchMode == SFMatchMode.Online)
            {
                SendReplayMessage(true);
                if (_receivedReplayMessage)
                {
                    SFAnimUtils.GetInstance().ExecuteDelayed(Reset, 0.5f);
                }
                else
                {
	                StartCoroutine(SFAnimUtils.ShowWindow(WaitingDialog, true));
	            }
	        }
	        else
	        {
                SFAnimUtils.GetInstance().ExecuteDelayed(Reset, 0.5f);
            }
	    }
	    else
	    {
	        if (MatchMode == SFMatchMode.Online)
	        {
	            SendReplayMessage(false);
	        }

            StartCoroutine(ExitToMainMenu());
        }
    }

	/// <summary>
	/// Closes the countdown UI and both drawing zones, and speeds up the ball each time except the
	/// first of a round.
	/// </summary>
	void EndCountDown()
	{
		_timer = 0;
		imgCounter.fillAmount = 0;
		_canDraw = false;
		txt.text = "";
		// Ten percent per step while under 4: 1 → 1.1 → 1.21 and so on; the step from 1.1^14 ≈
		// 3.80 brings it to about 4.18, where it stops.
		if (_ballSpeed < 4.0f && !firstRound) {
			_ball.GetComponent<Rigidbody2D>().velocity *= 1.1f;
			_ballSpeed *= 1.1f;
            SFBall.spd = _ballSpeed;
			Debug.Log ("Speed increased to " + _ballSpeed);
			anim.SetFloat ("BgSpeed", _ballSpeed);
		}
		firstRound = false;
		player1_side.gameObject.SetActive (false);
		player2_side.gameObject.SetActive (false);
	}

    void LateUpdate()
    {
        // Reads 256 spectrum bins of the music each frame and eases three values toward 1 plus
        // bins 1, 2 and 32, faster for the last.
        float[] freq = new float[256];
        MusicAud.GetSpectrumData(freq, 0, FFTWindow.Rectangular);

        _musicScale = Mathf.Lerp(_musicScale, 1 + freq[1], Time.unscaledDeltaTime*5.0f);
        _musicScale2 = Mathf.Lerp(_musicScale2, 1 + freq[2], Time.unscaledDeltaTime*5.0f);
        _musicScale3 = Mathf.Lerp(_musicScale3, 1 + freq[32], Time.unscaledDeltaTime*10.0f);

        BgParent.localScale = Vector3.one * _musicScale;
        foreach (SpriteRenderer sr in MusicSprites)
        {
            // Alpha is eight times the excess over 1, so an eased bin value of 0.05 gives alpha
            // 0.4.
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, (_musicScale2 - 1)*8);
        }
        foreach (SpriteRenderer sr in MusicSprites2)
        {
            // Bin 32 needs more than 0.002 before these sprites show at all; 0.007 makes them
            // fully opaque.
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, (_musicScale3 - 1) * 200 - 0.4f);
        }
    }

	/// <summary>
	/// Starts a fresh round: clears rally state, replay flags and any ball or line, and spawns a
	/// new ball at (0, 1, 0).
	/// </summary>
	void Reset(){
        _sentReplayMessage = false;
	    _receivedReplayMessage = false;
        _ballCount = 0;
        SFBall.spd = 1.0f;
        if (MatchMode == SFMatchMode.Practice)
        {
            score1txt.text = "0";
        }
        firstRound = true;

		_resetting = false;
		_drawing = false;
		_canDraw = true;

	    if (_ball)
	    {
	        Destroy(_ball.gameObject);
	    }
	    if (_currentLine)
	    {
	        Destroy(_currentLine.gameObject);
	    }

		SFBall.pos = Vector3.zero;
		_ballSpeed = 1.0f;
		anim.SetFloat ("BgSpeed", 1);

		_ball = Instantiate (BallPrefab, new Vector3(0, 1, 0), BallPrefab.rotation);

        if (MatchMode == SFMatchMode.Online)
        {
            // Player one serves: it sends the first sync and runs at normal time; the other side
            // freezes until that sync arrives.
            _myTurn = SFLobby.Multiplayer.IsPlayerOne();
            if (_myTurn)
            {
                SendSyncBallMessage(true);
                Time.timeScale = 1;
            }
            else
            {
                Time.timeScale = 0;
                _timer = 0;
            }
        }
    }

	/// <summary>
	/// Turns off the current background particle system and turns on one picked at random, which
	/// may be the same one.
	/// </summary>
	void ChangeBg()
	{
        BgParts[_currentBgPart].enableEmission = false;
		int index = UnityEngine.Random.Range (0, BgParts.Length);
        BgParts[index].enableEmission = true;
		_currentBgPart = index;
	}

    /// <summary>
    /// The ball snapshot from the last left-half crossing goes first, then the line's transform;
    /// the opponent resumes only once it has both.
    /// </summary>
    void SendPlayerMoveMessage()
    {
        _lastSwitchTime = Time.realtimeSinceStartup;

        SFPlayerMoveMessage msg = new SFPlayerMoveMessage();
        msg.Position = _currentLine.transform.position;
        msg.Rotation = _currentLine.transform.rotation.eulerAngles;
        msg.Scale = _currentLine.localScale;
        
        SFLobby.Multiplayer.SendMessageToOponnent(_syncBallMessage);
        SFLobby.Multiplayer.SendMessageToOponnent(msg);

        _myTurn = !_myTurn;
    }

    void OnPlayerMoveMessageReceived(SFPlayerMoveMessage moveMessage)
    {
        // Mirrors into the local view: x is negated and the y rotation becomes 180 - y, so the
        // opponent's line appears on the right in player 2's colour.
        moveMessage.Position.x *= -1;
        moveMessage.Rotation.y = 180 - moveMessage.Rotation.y;
        Quaternion rot = Quaternion.Euler(moveMessage.Rotation);
        _currentLine = Instantiate(_player2Settings.PlayerLinePrefab.transform, moveMessage.Position, rot);
        _currentLine.localScale = moveMessage.Scale;
        SFPlayerLine pl = _currentLine.GetComponent<SFPlayerLine>();
        pl.ApplyColor(Player2Color);
        _myTurn = !_myTurn;

        // The local countdown ends, drawing is closed and time stays frozen unless the matching
        // ball sync has already arrived.
        EndCountDown();
        _canDraw = false;

        _playerMoveMessageReceived = true;
        if (_syncBallMessageReceived)
        {
            _syncBallMessageReceived = false;
            _playerMoveMessageReceived = false;
            Time.timeScale = 1;
        }
        else
        {
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// Sends the ball's actual current state; with first set, the receiver rebuilds its round
    /// before applying it.
    /// </summary>
    void SendSyncBallMessage(bool first)
    {
        SFSyncBallMessage message = new SFSyncBallMessage();

        SFBall b = _ball.GetComponent<SFBall>();
        message.BallPosition = _ball.transform.position;
        message.BallVelocity = b.rig.velocity;
        message.IsFirst = first;
        SFLobby.Multiplayer.SendMessageToOponnent(message);
    }

    void OnSyncBallMessageReceived(SFSyncBallMessage ballMessage)
    {
        // A first sync starts the receiver's round: Reset spawns a new ball, which the sync then
        // overwrites.
        if (ballMessage.IsFirst)
        {
            _syncBallMessageReceived = false;
            _playerMoveMessageReceived = false;
            Reset();
            Time.timeScale = 1;
        }

        // Both position and velocity are mirrored on x so the opponent's left side becomes the
        // local right side.
        ballMessage.BallPosition.x *= -1;
        ballMessage.BallVelocity.x *= -1;
        Debug.Log("receiving BallPrefab sync message: pos = "+ballMessage.BallPosition);

        _ball.transform.position = ballMessage.BallPosition;
        SFBall.pos = ballMessage.BallPosition;
        Rigidbody2D rig = _ball.GetComponent<Rigidbody2D>();
        rig.velocity = ballMessage.BallVelocity;

        if (ballMessage.IsFirst)
        {
            // On a first sync the flag is set opposite to the direction of travel, so the ball's
            // next move into a half registers as a crossing.
            if (rig.velocity.x > 0)
            {
                ball_leftside = true;
            }            
            if (rig.velocity.x < 0)
            {
                ball_leftside = false;
            }
        }
        else
        {
            // On a move's sync the ball is already in the half it is heading for, so the flag
            // matches it and no crossing fires at once.
            if (rig.velocity.x > 0)
            {
                ball_leftside = false;
            }
            if (rig.velocity.x < 0)
            {
                ball_leftside = true;
            }

            _syncBallMessageReceived = true;
            if (_playerMoveMessageReceived)
            {
                _playerMoveMessageReceived = false;
                _syncBallMessageReceived = false;
                Time.timeScale = 1;
            }
            else
            {
                Time.timeScale = 0;
            }
        }
    }

    /// <summary>
    /// Sent when the local countdown expires without a line, so the waiting opponent can resume.
    /// </summary>
    void SendTimeoutMessage()
    {
        SFTimeoutMessage message = new SFTimeoutMessage();
        SFLobby.Multiplayer.SendMessageToOponnent(message);
    }

    void OnTimeoutMessageReceived(SFTimeoutMessage msg)
    {
        // The receiver marks the ball as on the right half and restarts normal time.
        ball_leftside = false;        
        Time.timeScale = 1;
    }

    void SendReplayMessage(bool replay)
    {
        // Stores only the sent answer; a refusal leaves this false, so no reset follows from the
        // opponent's reply.
        _sentReplayMessage = replay;
	    SFReplayMessage msg = new SFReplayMessage();
        msg.Replay = replay;
        SFLobby.Multiplayer.SendMessageToOponnent(msg);
	}

    void OnReplayMessageReceived(SFReplayMessage msg)
    {
        _receivedReplayMessage = msg.Replay;

        // Resets only when both sides chose replay; otherwise the local replay click sees
        // _receivedReplayMessage and resets then.
        if (msg.Replay && _sentReplayMessage)
        {
	        Reset();   
            StartCoroutine(SFAnimUtils.CloseWindow(WaitingDialog, 1, true));      
        }
    }

    void MessageHandler(SFMessage msg)
    {
        // Every message except replay counts as activity for the 20-second timeout, so the
        // end-of-match dialogs are not timed out by replay traffic.
        if (msg.MsgType != SFMessage.Replay)
        {
            _lastSwitchTime = Time.realtimeSinceStartup;
        }
        if (msg.MsgType == SFMessage.PlayerMove)
	    {
	        OnPlayerMoveMessageReceived((SFPlayerMoveMessage)msg);
	    }
        else if (msg.MsgType == SFMessage.SyncBall)
        {
            OnSyncBallMessageReceived((SFSyncBallMessage)msg);
        }
		else if (msg.MsgType == SFMessage.Timeout)
        {
            OnTimeoutMessageReceived((SFTimeoutMessage)msg);
        }
        else if (msg.MsgType == SFMessage.Replay)
        {
            OnReplayMessageReceived((SFReplayMessage)msg);
        }
	}

	/// <summary>
	/// Computer response in practice: predicts where the ball will reach a random x between 6 and 9
	/// and places a tilted line there that sends it back left.
	/// </summary>
	void PracticeResponse() {

		Plane[] sides = new Plane[3];
	    // Unity planes hold n·p + d = 0: this one is x = d with d from 6 to 9, and the next two
	    // are the walls y = -4.7 and y = 4.7.
	    sides[0] = new Plane(new Vector3(-1, 0, 0), UnityEngine.Random.Range(6.0f, 9.0f));
        sides[1] = new Plane(new Vector3(0, 1, 0), 4.7f);
        sides[2] = new Plane(new Vector3(0, -1, 0), 4.7f);

        float a = 20.0f;
        Vector3 rayPos = _ball.transform.position;
        Vector3 rayDir = _ball.GetComponent<Rigidbody2D>().velocity.normalized;
        for (; ; )
        {
            // The ray starts 20 units behind the current point, since Plane.Raycast only hits
            // ahead of the origin; the returned distance includes those 20 units.
            Ray p = new Ray(rayPos - rayDir * a, rayDir);
            float dist = 0;
            int hitSide = -1;
            for (int i = 0; i < sides.Length; ++i)
            {
                // Skips planes whose normal points along the ray, that is, those the ray is moving
                // away from.
                if (Vector3.Dot(rayDir, sides[i].normal) > 0)
                    continue;
                float tempDist = 0;
                if (sides[i].Raycast(p, out tempDist))
                {
                    if (hitSide == -1 || tempDist < dist)
                    {
                        hitSide = i;
                        dist = tempDist;
                    }
                }
            }
            Vector3 oldPos = rayPos;
            rayPos = p.GetPoint(dist);
            Debug.DrawLine(oldPos - rayDir * a, rayPos, Color.green, 3);
            // The trace stops at the vertical plane, or when nothing is hit; wall hits reflect the
            // direction and trace on.
            if (hitSide == 0 || hitSide == -1) {
                break;
            }
            Vector3 reflected = Vector3.Reflect(rayDir, sides[hitSide].normal);
            rayDir = reflected.normalized;
        }

        _currentLine = Instantiate(_player2Settings.PlayerLinePrefab.transform, rayPos, Quaternion.identity);
		_currentLine.localScale = new Vector3 (5, 0.5f, 0.5f);

        // The line grows from zero to full length over 0.2 seconds.
        StartCoroutine(SFAnimUtils.Interpolate(0.2f, x =>
        {
            _currentLine.localScale = new Vector3(5 * x, 0.5f, 0.5f);
        }));
		
		int tries=0;
		// Up to 100 random tilts from 45 to 135 degrees; a tilt is kept if its up axis faces the
		// ball (dot at least 0.7) and the bounce goes left no steeper than 45 degrees. If none
		// passes, the last tilt stays.
		for (tries=0; tries < 100; tries++)
		{
		    _currentLine.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(45, 135));
            Vector3 forward = _currentLine.transform.up;

            if (Vector3.Dot(forward, -rayDir) < 0.7f)
		        continue;
            
            Vector3 refDir = Vector3.Reflect(rayDir, forward).normalized;

            if (refDir.x >= 0)
		        continue;

            if (Mathf.Abs(refDir.y) > Mathf.Abs(refDir.x))
                continue;

            break;
        }
        Debug.Log("number of tries="+tries);

        // Shifted back 1.1 units along the line's own x axis once its tilt is chosen.
        _currentLine.transform.position -= _currentLine.transform.right*1.1f;
	    SFPlayerLine pl = _currentLine.GetComponent<SFPlayerLine>();
	    pl.ApplyColor(Player2Color);
	}

    /// <summary>
    /// Waits half a second, ends any online session, restores normal time and loads the main scene.
    /// </summary>
    IEnumerator ExitToMainMenu()
    {
        yield return SFAnimUtils.WaitForSeconds(0.5f);

	    if (MatchMode == SFMatchMode.Online)
	    {
	        SFLobby.Multiplayer.StopGame();
	    }

        Time.timeScale = 1;
        Application.LoadLevel("main");
    }

    public void OnOponnentLeftTheGame()
    {
        // Guard so a second report while the dialog is open does nothing; time stays frozen until
        // the player confirms.
        if (OpponentLeftDialog.gameObject.activeSelf) return;
        Time.timeScale = 0;
        StartCoroutine(SFAnimUtils.ShowWindow(OpponentLeftDialog, true));
    }

    public void OnOponnentLeftTheGameOkButtonClicked()
    {
        StartCoroutine(SFAnimUtils.CloseWindow(OpponentLeftDialog, 1, true));
        StartCoroutine(ExitToMainMenu());
    }

    public void OnExitButtonClicked()
    {
        // Exit is disabled online and ignored while the dialog is already open, which also keeps
        // _oldTimeScale from being overwritten with 0.
        if (MatchMode == SFMatchMode.Online) return;
        if (ExitDialog.gameObject.activeSelf) return;
	    SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);

        _paused = true;
        _oldTimeScale = Time.timeScale;
        Time.timeScale = 0;
        StartCoroutine(SFAnimUtils.ShowWindow(ExitDialog, false ));
    }

    public void OnExitYesButtonClicked()
    {
        StartCoroutine(SFAnimUtils.CloseWindow(ExitDialog, 1, true));
        Application.LoadLevel("main");
    }

    /// <summary>
    /// Unpauses and restores the time scale saved when the dialog opened.
    /// </summary>
    public void OnExitNoButtonClicked()
    {
        Debug.Log("asdfsdaf");
        _paused = false;
        StartCoroutine(SFAnimUtils.CloseWindow(ExitDialog, 1, true));
        Time.timeScale = _oldTimeScale;
    }

    public void OnWaitingCancelButtonClicked()
    {
        StartCoroutine(ExitToMainMenu());
    }

    /// <summary>
    /// Lets other scripts stop or resume Update's game logic.
    /// </summary>
    public void SetPaused(bool paused)
    {
        _paused = paused;
    }
}
