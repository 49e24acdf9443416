/*
 * Drives the main menu scene. Start shows the stored win record, may roll an ad on later visits,
 * and wires callbacks into the platform achievements, match maker and IAP singletons. Once the
 * platform authenticates, matchmaking begins automatically unless an ad was shown, in which case
 * the play button is enabled instead. The purchase and restore buttons register
 * OnPurchaseCompletedAction on SFIAPManager and show a fader until it fires. A successful
 * remove-ads purchase, or an owned product found when IAP initializes, calls RemoveAds, which
 * stores the removed_ads flag read on later visits. The other buttons switch screens, toggle audio
 * or load the test scene with a match mode.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.UI;

public class SFLobby : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives reloads of this scene; RemoveAds sets it and Start reads it to
	/// disable the purchase button.
	/// </summary>
	public static bool RemovedAds;
	public static SFMultiplayer Multiplayer;

	public Button PlayButton;
	public Button ClientButton;
	public Toggle ClientToggle;

	public Text MusicButtonText;
	public Text SfxButtonText;

	public Transform MainScreen;
	public Transform SettingsScreen;
	public Transform MatchMakingDialog;
	public SFBatDialog BatDialog;

	public GameObject FaderObject;

	public Button RemoveAdsButton;
	public Button RestorePurchasesButton;
	public Button AchievementButton;
	public Button LeaderboardButton;

	public Text StatsText;

	/// <summary>
	/// Static, so only the app's first Start skips the ad roll; later returns to the lobby may show
	/// one.
	/// </summary>
	static bool _firstTime = true;

	public void Start()
	{
		int matchesWon = PlayerPrefs.GetInt("MatchesWon", 0);
		int totalMatches = PlayerPrefs.GetInt("TotalMatches", 0);
		StatsText.text = matchesWon + "/" + totalMatches;

		bool showAd = false;

		SFAnimUtils.GetInstance();

		if (_firstTime)
		{
			_firstTime = false;
		}
		else
		{
			bool removedAds = PlayerPrefs.GetInt("removed_ads", 0) != 0;

			if (!removedAds)
			{
				// One random value picks the ad: below 0.15 a rewarded video, from 0.15 up to 0.25
				// an interstitial; for example, 0.2 shows an interstitial and 0.6 shows none.
				float rand = UnityEngine.Random.value;
				if (rand < 0.15f)
				{
					showAd = true;

					SFVideoPlayerUnityAds.Instance.ShowRewardedAd((watched) =>
					{
						if (!watched)
						{
							return;
						}

						SFAppMetrica.Instance.ReportEvent("watched_unity_ads_video", false);

						// The sent_view_event flag limits the Kochava ad view event to the first
						// watched video; the SFAppMetrica event is reported for every watched one.
						bool sentViewEvent = PlayerPrefs.GetInt("sent_view_event", 0) == 1;
						if (!sentViewEvent)
						{
							PlayerPrefs.SetInt("sent_view_event", 1);
							Kochava.Event adViewEvent = new Kochava.Event(Kochava.EventType.AdView);
							Kochava.Tracker.SendEvent(adViewEvent);
						}
					});
				}
				else if (rand < (0.15f + 0.1f))
				{
					showAd = true;
					SFAdmob.Instance.ShowInterstitial((show) => { });
				}
			}
		}

		// Stays disabled until authentication completes with an ad shown, or until OnMatchFailed
		// enables it.
		PlayButton.interactable = false;
		SFPlatformAchievementsManager.Instance.SetOnAuthenticatedAction(() =>
		{
			AchievementButton.interactable = true;
			LeaderboardButton.interactable = true;

			// Assigned anew on each lobby Start. The null check covers this scene's button having
			// been destroyed while SFMatchMaker, which persists across scene loads, still holds
			// the callback.
			SFMatchMaker.Instance.OnMatchFailed = () =>
			{
				if (PlayButton != null)
				{
					PlayButton.interactable = true;
				}
			};
					
			if (showAd)
			{
				PlayButton.interactable = true;
			}
			else
			{
				// A player whose client toggle is off joins as server.
				SFMatchMaker.Instance.BeginMatchMaking(!ClientToggle.isOn);
			}
		});

		// This replaces any previous handler. SFIAPManager calls it only from OnInitialized, so if
		// the store initialized before this scene loaded, the static RemovedAds check below is
		// what disables the button.
		SFIAPManager.Instance.OnIAPManagerInitializedAction = () =>
		{
			bool isProductPurchased = SFIAPManager.Instance.IsProductPurchased(SFIAPManager.RemoveAdsProductId);
			if (isProductPurchased)
			{
				RemoveAds();
			}
		};

		if (RemovedAds)
		{
			RemoveAdsButton.interactable = false;
		}

		Time.timeScale = 1f;
		// -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on.
		Screen.sleepTimeout = -1;
		ClientToggle.gameObject.SetActive(false);

		UpdateButtons();
	}

	public void OnOnlineMatchButtonClicked()
	{
		SFMatchMaker.Instance.BeginMatchMaking(!ClientToggle.isOn);
		// OnMatchFailed enables the button again if the search fails.
		PlayButton.interactable = false;
	}

	void BeginOnlineMatch()
	{
		SFSystem.MatchMode = SFMatchMode.Online;
		SFSystem.WinScore = 3;
		SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
		StartCoroutine(SFAnimUtils.ShowWindow(MatchMakingDialog, true));

		// The negated toggle picks the server role, as in BeginMatchMaking.
		Multiplayer.InitGame(OnAllConnected, !ClientToggle.isOn);
	}

	public void OnMatchMakingCancelButtonClicked()
	{
		StartCoroutine(SFAnimUtils.CloseWindow(MatchMakingDialog, 1f, true));
		Multiplayer.StopGame();
	}

	public void OnAllConnected(bool res)
	{
		if (!res)
		{
			return;
		}

		// Only a successful connection loads the game scene; on failure the matchmaking dialog
		// stays open.
		Application.LoadLevel("test");
	}

	public void OnPracticeModeButtonClicked()
	{
		BeginPracticeMode();
	}

	void BeginPracticeMode()
	{
		SFSystem.WinScore = 3;
		SFSystem.MatchMode = SFMatchMode.Practice;
		Application.LoadLevel("test");
	}

	public void OnLocalMatchButtonClicked()
	{
		BeginLocalMatch();
	}

	void BeginLocalMatch()
	{
		SFSystem.WinScore = 3;
		SFSystem.MatchMode = SFMatchMode.Local;
		Application.LoadLevel("test");
	}

	public void OnLeaderboardsButtonClicked()
	{
		SFPlatformAchievementsManager.Instance.ShowLeaderboardsPage();
	}

	public void OnAchievementsButtonClicked()
	{
		SFPlatformAchievementsManager.Instance.ShowAchievementsPage();
	}

	public void OnSettingsButtonClicked()
	{
		StartCoroutine(SFAnimUtils.CloseWindow(MainScreen, 1f, false));
		StartCoroutine(SFAnimUtils.ShowWindow(SettingsScreen, false));
		SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
	}

	public void OnRemoveAdsButtonClicked()
	{
		// Registered just before buying, because SFIAPManager clears the callback after delivering
		// one result.
		SFIAPManager.Instance.OnPurchaseCompletedAction = OnPurchaseCompletedAction;
		FaderObject.gameObject.SetActive(true);

		SFIAPManager.Instance.BuyProduct(SFIAPManager.RemoveAdsProductId);
	}

	void OnPurchaseCompletedAction(string id, bool res)
	{
		FaderObject.gameObject.SetActive(false);

		// Results for other product ids only hide the fader.
		if (id != SFIAPManager.RemoveAdsProductId)
		{
			return;
		}

		if (res)
		{			
			RemoveAds();
		}

		string msg = res ? "Ads Removed Succesfully!" : "Purchase Failed!";

		SFMessageDialog.Instance.Show(msg);
	}

	void UpdateButtons()
	{
		MusicButtonText.text = "Music:" + (SFAudioManager.Instance.GetMusicVolume() ? "On" : "Off");
		SfxButtonText.text = "Sfx:" + (SFAudioManager.Instance.GetSfxVolume() ? "On" : "Off");
	}

	public void OnSettingsMusicButtonClicked()
	{
		SFAudioManager.Instance.SetMusicVolume(!SFAudioManager.Instance.GetMusicVolume());
		UpdateButtons();
	}
	
	public void OnSettingsSfxButtonClicked()
	{
		SFAudioManager.Instance.SetSfxVolume(!SFAudioManager.Instance.GetSfxVolume());
		UpdateButtons();
	}

	public void OnSettingsBackButtonClicked()
	{
		StartCoroutine(SFAnimUtils.CloseWindow(SettingsScreen, 1f, false));
		StartCoroutine(SFAnimUtils.ShowWindow(MainScreen, false));
		SFAudioManager.Instance.SfxAudioSource.PlayOneShot(SFAudioManager.Instance.PopupSound);
	}

	public void OnSettingsPlayer1BatClicked()
	{
		BatDialog.Show(true);
	}

	public void OnSettingsPlayer2BatClicked()
	{
		BatDialog.Show(false);
	}

	public void OnSettingsRestorePurchaseButtonClicked()
	{
		// Reuses the purchase callback: restored transactions arrive through ProcessPurchase and
		// so reach it.
		SFIAPManager.Instance.OnPurchaseCompletedAction = OnPurchaseCompletedAction;
		FaderObject.gameObject.SetActive(true);
		SFIAPManager.Instance.RestorePurchases();
	}

	public void OnPlayerBatBackButtonClicked()
	{
		StartCoroutine(SFAnimUtils.CloseWindow(BatDialog.transform, 1f, true));
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape quits only from the main screen and does nothing on other screens.
			if (MainScreen.gameObject.activeSelf)
			{
				Application.Quit();
			}
		}
	}

	void RemoveAds()
	{
		// Persisting the flag is what stops Start from rolling ads on later visits.
		PlayerPrefs.SetInt("removed_ads", 1);
		SFAdPlacement adPlacement = FindObjectOfType<SFAdPlacement>();
		if (adPlacement != null)
		{
			Destroy(adPlacement.gameObject);
		}
		RemoveAdsButton.interactable = false;
		RemovedAds = true;
		SFAdmob.Instance.ShowBanner(false);
	}

	/// <summary>
	/// Rolls once: below 0.3 it shows an interstitial and runs action afterwards, from 0.3 up to
	/// 0.4 it runs nothing, and at 0.4 or above it runs action at once.
	/// </summary>
	void ShowAd(UnityAction action)
	{
		float rand = UnityEngine.Random.value;
		if (rand < 0.3f)
		{
			SFAdmob.Instance.ShowInterstitial((x) =>
			{
				action();
			});
		}
		else if (rand < 0.4f)
		{
		}
		else
		{
			action();
		}
	}
}
