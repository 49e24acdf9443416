/*
 * Runs the online match handshake and persists across scene loads. BeginMatchMaking shows a
 * searching label and asks SFLobby.Multiplayer for a game; OnMatchFound then routes incoming
 * messages to MessageHandler and sends this player's stats. When the opponent's stats arrive, time
 * is paused and an accept dialog opens with a ten-second countdown. Each side sends an
 * SFReplayMessage; the game starts once both have accepted, in either order. This player
 * declining, a timeout or the opponent leaving closes the dialog and calls OnMatchFailed.
 * _windowOpen, _opponentAccepted and _countDown carry that state between the callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SFMatchMaker : MonoBehaviour
{
	public static SFMatchMaker Instance;

	public CanvasGroup SearchingText;

	public Transform MatchDialog;
	public Text NameText;
	public Text WinsText;
	public Text TotalGamesText;
	public Text WinRateText;
	public Text PracticeScoreText;

	public UnityAction OnMatchFailed;

	public Button AcceptButton;
	public Button DeclineButton;
	public Text CountDownText;
	public Text WaitingOpponentText;

	/// <summary>
	/// Handle of the running CountDown, kept so that accepting, declining and closing can stop it;
	/// null when none is running.
	/// </summary>
	Coroutine _countDown;
	/// <summary>
	/// Set when the opponent's accept arrives before this player has accepted.
	/// </summary>
	bool _opponentAccepted;
	/// <summary>
	/// True while the accept dialog is up; OnOpponentLeft and OnAcceptButtonClicked do nothing
	/// while it is false.
	/// </summary>
	bool _windowOpen;

	#region Singleton
	public void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		Instance = this;
	}
	#endregion

	void Start()
	{
		SearchingText.gameObject.SetActive(false);
		MatchDialog.gameObject.SetActive(false);
		// The animation runs for the object's whole life; whether it shows depends only on
		// SearchingText being active.
		StartCoroutine(AnimateSearchText());
	}

	public void BeginMatchMaking(bool isServer)
	{
		// An active searching label means a search is already running, so repeat calls do nothing.
		if (SearchingText.gameObject.activeSelf)
		{
			return;
		}

		_opponentAccepted = false;
		SearchingText.gameObject.SetActive(true);

		SFLobby.Multiplayer.InitGame(OnMatchFound, isServer);

		Debug.Log("ponger init game called");
	}

	public void OnMatchFound(bool res)
	{
		Debug.Log("ponger match found res=" + res);
		SearchingText.gameObject.SetActive(false);

		if (!res)
		{
			if (OnMatchFailed != null)
			{
				OnMatchFailed();
			}
			return;
		}

		SFLobby.Multiplayer.SetReceiveHandler(MessageHandler);
		SFLobby.Multiplayer.SetOnOponnentLeftAction(OnOpponentLeft);

		SFPlayerStatsMessage stats = new SFPlayerStatsMessage();

		stats.OpponentName = Social.localUser.userName;
		stats.OpponentTotalGames = PlayerPrefs.GetInt("TotalMatches", 0);
		stats.OpponentTotalWins = PlayerPrefs.GetInt("MatchesWon", 0);
		stats.OpponentPracticeScore = PlayerPrefs.GetInt("PracticeHiscore", 0);

		// The stats are sent through ExecuteDelayed with a 0.5 delay rather than immediately.
		SFAnimUtils.GetInstance().ExecuteDelayed(() =>
		{
			SFLobby.Multiplayer.SendMessageToOponnent(stats);
		}, 0.5f);
	}

	public void OnReceivedStats(SFPlayerStatsMessage stats)
	{
		Debug.Log("ponger received opponent stats");

		// A time scale of 0 freezes scaled time, which is why CountDown and the search animation
		// use real time.
		Time.timeScale = 0f;
		SFSystem systemRef = FindObjectOfType<SFSystem>();
		if (systemRef != null)
		{
			systemRef.SetPaused(true);
		}

		NameText.text = stats.OpponentName;
		WinsText.text = string.Empty + stats.OpponentTotalWins;
		TotalGamesText.text = string.Empty + stats.OpponentTotalGames;

		// The win rate is rounded to a whole percent and is 0 when no games were played; for
		// example, 7 wins of 9 games gives 77.8, shown as 78%.
		int percent = stats.OpponentTotalGames == 0 ? 0 : Mathf.RoundToInt(100f * stats.OpponentTotalWins / stats.OpponentTotalGames);
		WinRateText.text = string.Empty + percent + "%";
		PracticeScoreText.text = string.Empty + stats.OpponentPracticeScore;

		WaitingOpponentText.gameObject.SetActive(false);
		CountDownText.gameObject.SetActive(true);
		AcceptButton.interactable = true;
		DeclineButton.interactable = true;

		SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.MatchFoundSound);

		_windowOpen = true;

		StartCoroutine(SFAnimUtils.ShowWindow(MatchDialog, true));

		_countDown = StartCoroutine(CountDown());
	}

	public void OnAcceptButtonClicked()
	{
		if (!_windowOpen) return;
		// Stopping the countdown keeps it from timing out while this player waits for the
		// opponent.
		StopCoroutine(_countDown);
		_countDown = null;

		WaitingOpponentText.gameObject.SetActive(true);
		CountDownText.gameObject.SetActive(false);
		AcceptButton.interactable = false;
		DeclineButton.interactable = false;

		SFReplayMessage acceptMsg = new SFReplayMessage();
		// Replay true is the accept signal that the opponent's OnReplayMessageReceived reads.
		acceptMsg.Replay = true;
		SFLobby.Multiplayer.SendMessageToOponnent(acceptMsg);

		// If the opponent accepted earlier, the game starts now; otherwise the opponent's later
		// message finds WaitingOpponentText active and starts it there.
		if (_opponentAccepted)
		{
			StartGame();
		}
	}

	public void OnDeclineButtonClicked()
	{
		AcceptButton.interactable = false;
		DeclineButton.interactable = false;

		_windowOpen = false;
		StartCoroutine(SFAnimUtils.CloseWindow(MatchDialog, 1f, true));

		SFSystem systemRef = FindObjectOfType<SFSystem>();
		if (systemRef != null)
		{
			systemRef.SetPaused(false);
		}

		Time.timeScale = 1f;

		if (_countDown != null)
		{
			StopCoroutine(_countDown);
			_countDown = null;
		}

		SFReplayMessage acceptMsg = new SFReplayMessage();
		acceptMsg.Replay = false;
		SFLobby.Multiplayer.SendMessageToOponnent(acceptMsg);

		// StopGame runs through ExecuteDelayed with 0.5, after the decline message has been sent.
		SFAnimUtils.GetInstance().ExecuteDelayed(() =>
		{
			SFLobby.Multiplayer.StopGame();
		}, 0.5f);

		if (OnMatchFailed != null)
		{
			OnMatchFailed();
		}
	}

	public IEnumerator CountDown()
	{
		// The short wait and the real-time clock keep the count running while Time.timeScale is 0.
		yield return new WaitForSecondsRealtime(0.2f);
		CountDownText.gameObject.SetActive(true);
		WaitingOpponentText.gameObject.SetActive(false);
		float startTime = Time.realtimeSinceStartup;
		float waitTime = 10;
		while (true)
		{
			float deltaTime = Time.realtimeSinceStartup - startTime;
			// Rounding shows 10 down to 1, and the loop ends once less than half a second remains:
			// 9.4 s elapsed leaves 0.6, shown as 1, while 9.6 s leaves 0.4, which rounds to 0 and
			// ends the loop.
			int counterTime = Mathf.RoundToInt(waitTime - deltaTime);
			if (counterTime <= 0)
			{
				break;
			}
			CountDownText.text = string.Empty + counterTime;
			yield return null;
		}

		// Reached only on timeout, because accepting, declining and closing stop this coroutine
		// first.
		SFLobby.Multiplayer.StopGame();
		CloseWindowWithMessage("Timeout!");
	}

	public void OnReplayMessageReceived(SFReplayMessage replayMessage)
	{
		Debug.Log("ponger replay message received replay=" + replayMessage.Replay);
		
		// A false replay, the opponent declining, changes nothing here.
		if (!replayMessage.Replay)
		{
		}
		else
		{
			// An active waiting label means this player has already accepted, so both sides are
			// ready.
			if (WaitingOpponentText.gameObject.activeSelf == true)
			{
				StartGame();
			}
			else
			{
				_opponentAccepted = true;
			}

		}
	}

	void CloseWindowWithMessage(string msg)
	{
		Debug.Log("ponger close window called. msg=" + msg);

		if (_countDown != null)
		{
			StopCoroutine(_countDown);
			_countDown = null;
		}

		_windowOpen = false;

		StartCoroutine(SFAnimUtils.CloseWindow(MatchDialog, 1f, true));

		if (OnMatchFailed != null)
		{
			OnMatchFailed();
		}

		SFSystem systemRef = FindObjectOfType<SFSystem>();
		if (systemRef != null)
		{
			systemRef.SetPaused(false);
		}

		// An empty message, as StartGame passes, restores time at once; otherwise time stays
		// frozen until the message dialog's OK button is pressed.
		if (msg.Length == 0)
		{
			Time.timeScale = 1f;
			return;
		}

		SFMessageDialog.Instance.OkButtonClickedAction = () =>
		{
			Time.timeScale = 1f;
		};

		SFMessageDialog.Instance.Show(msg);
	}

	void StartGame()
	{
		// CloseWindowWithMessage also calls OnMatchFailed on this path.
		CloseWindowWithMessage(string.Empty);
		SFAnimUtils.GetInstance().ExecuteDelayed(() =>
			{
				// From here on, incoming messages go to SFSystem.MessageCache instead of
				// MessageHandler.
				SFLobby.Multiplayer.SetReceiveHandler(SFSystem.MessageCache.OnMessageReceived);
				SFSystem.WinScore = 3;
				SFSystem.MatchMode = SFMatchMode.Online;
				Application.LoadLevel("test");
			}, 0.4f);
	}

	public void OnOpponentLeft()
	{
		Debug.Log("ponger opponent left windowOpen=" + _windowOpen);

		// A departure outside the accept dialog is ignored.
		if (!_windowOpen)
		{
			return;
		}

		SFLobby.Multiplayer.StopGame();
		CloseWindowWithMessage("Opponent disconnected.");
	}

	public void MessageHandler(SFMessage message)
	{
		// 1007 is the type code that FromBytes maps to SFPlayerStatsMessage.
		if (message.MsgType == 1007)
		{
			OnReceivedStats((SFPlayerStatsMessage)message);
		}
		else if (message.MsgType == SFMessage.Replay)
		{
			OnReplayMessageReceived((SFReplayMessage)message);
		}
	}

	public IEnumerator AnimateSearchText()
	{
		float startTime = Time.realtimeSinceStartup;
		string text = "Searching for Online Match";
		Text textComponent = SearchingText.GetComponent<Text>();
		while (true)
		{
			// The sine is mapped to 0..1 and then to an alpha of 0.7..1.0, pulsing about every
			// 1.57 s.
			float alpha = Mathf.Sin(Time.realtimeSinceStartup * 4) * 0.5f + 0.5f;

			SearchingText.alpha = alpha * 0.3f + 0.7f;

			// The dot count cycles 0 to 3, stepping three times a second; at 2.5 s, for example, 7
			// % 4 gives 3 dots.
			int numDots = (int)(Time.realtimeSinceStartup * 3) % 4;
			string finalText = text;
			for (int i = 0; i < numDots; ++i)
			{
				finalText += ".";
			}

			textComponent.text = finalText;

			yield return null;
		}
	}
}
