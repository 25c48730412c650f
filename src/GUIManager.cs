/*
 * Runs the game's menus, live score display and end-of-run screen, reading and writing shared
 * state on the LevelManager singleton and calling AdManager, AchievementManager and a
 * LeaderBoardManager on the same object. Update polls each frame for a granted video reward and
 * drives timed count-ups for two sliders and for the end score. EndGame builds the result screen;
 * the loot box flow adds a score bonus, runs timed coroutines and ends in RecalculateEndGame,
 * which rebuilds that screen and counts the score up. Ship unlocks come from the researcher count
 * and are compared with _previousMaxShip to announce each new ship.
 */
using System;
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start expects a LeaderBoardManager component on the same GameObject; EndGame and ShowLeaderBoard
/// use it.
/// </summary>
public class GUIManager : MoreMountains.Tools.Singleton<GUIManager>
{
	public Text ScoreText;
    public Text ResearcherCountText;
    public Text ResearcherScoreCountText;
	public Text EndGameScoreText;
	public Text ShipScoreMultiplierText;
    public Text IcebergScoreText;
    public Text HighScoreText;
    public Text ReseacherRewardVideoText;
	public GameObject MainUIPanel;
	public GameObject EndGameUIPanel;
	public GameObject Screenlogger;
	public GameObject ShipsPanel;
	public GameObject RateGamePanel;
	public Image AudioImage;
    public Image AudioImage2;
    public Sprite AudioOnSprite;
    public Sprite AudioOffSprite;
	/// <summary>
	/// Indexed by ship number; ShipsUIElements shares that index and needs at least 14 entries,
	/// since ShowShips, SelectShip and HasNewShip loop to 14.
	/// </summary>
	public Sprite[] Ships;
    public Image SelectedShipImage;
    public Sprite[] FlagSprites;
    public Image FlagImage;
    public GameObject[] ShipsUIElements;
	public Sprite GhostShip;
	public GameObject ShareButton;
    public GameObject NewHighScoreImage;
    public GameObject NewShipPanel;
    public Image NewShipImage;
    public GameObject LeaderboardBtn;
    public AudioSource UISFXAudioSource; 
    public AudioClip CoinsAudioClip;
    public AudioClip LootboxAudioClip;
    public AudioClip ScoreCountingUpAudioClip;

	LeaderBoardManager _leaderBoardManager;
    /// <summary>
    /// EndGame shows exactly one of the first two entries, so at least two are needed; a granted
    /// video reward hides them all.
    /// </summary>
    public GameObject[] EndGamePromotionalButtons;
	
	/// <summary>
	/// Set by Update when AdManager reports a reward and cleared in that same frame once the reward
	/// has been applied.
	/// </summary>
	bool _isAdRewardedAndClosed = false;
	ShareScreenHelper _shareScreenHelper;
	/// <summary>
	/// Highest ship index known to be unlocked; loaded from MaxAvailableShip after start-up and
	/// raised by HasNewShip, so each unlock is announced once.
	/// </summary>
	int _previousMaxShip = 0;
    /// <summary>
    /// Researchers granted per rewarded video; recomputed from the researcher count by
    /// SetResearcherVideoRewardAmount at every EndGame.
    /// </summary>
    private int _researcherVideoRewardAmount = 1;

    /// <summary>
    /// Counts taps on the debug trigger; ToggleDebugWindow only acts once this exceeds 15.
    /// </summary>
    private int _debugCount = 0;
    public Text TapToPlayText;
    public Text BestScoreText;
    public Text ScoreLangText;
    public Text NewShipUnlockedText;
    public Text HavingFun;
    public Text RateUsNowText;
    public GameObject LootBoxPanel;
    public Text LootBoxCollectText;
    public Button LootBoxButton;
    public Text LootBoxPrizeText;
    private bool _LeaderboardClicked = false;
    public ParticleSystem lootBox1PS;
    public Sprite LootBoxClosedSprite;
    public Sprite LootBoxOpenSprite;
    public Image LootboxImage;
    public GameObject LootboxCoinImage;
    /// <summary>
    /// While set, Update moves EndGameScoreText from scoreBeforeBonus to the current score over
    /// pointAnimDurationSec seconds, with pointAnimTimer holding the elapsed time.
    /// </summary>
    private bool _isCountingScoreUp;
    private float pointAnimDurationSec = 2f;
    private float pointAnimTimer = 0f;
    private int scoreBeforeBonus;

    /// <summary>
    /// While set, Update fills AnimalSlider and ResearcherBonusSlider from zero over 1.5 s; EndGame
    /// and a granted video reward start it.
    /// </summary>
    private bool _countupSliders = false;
    public Slider AnimalSlider;
    private float sliderPointAnimDurationSec = 1.5f;
    private float sliderPointAnimTimer = 0f;

    private float ResearcherPointAnimDurationSec = 1.5f;
    private float ResearcherPointAnimTimer = 0f;
    public Slider ResearcherBonusSlider;

    void Start()
	{
        SetLocalization();
        _shareScreenHelper = new ShareScreenHelper();
		_leaderBoardManager = GetComponent<LeaderBoardManager>();

        // Waits 0.1 s before reading the current and highest ship from LevelManager and setting
        // _previousMaxShip.
        StartCoroutine(LoadShipInfoAfter(0.1f));
    }

    private void Update()
    {
        // Live score and researcher texts only refresh during play, so their last values stay on
        // screen after the run ends.
        if (Singleton<LevelManager>.Instance.IsPlaying)
        {
            ScoreText.text = Singleton<LevelManager>.Instance.Score.ToString();
            ResearcherCountText.text = Singleton<LevelManager>.Instance.ResearcherCount.ToString();
        }

        // AdManager's flag is reset as soon as it is seen, so each reward is applied in one frame
        // only.
        if (Singleton<AdManager>.Instance != null && Singleton<AdManager>.Instance.IsAdRewarded)
        {
            Singleton<AdManager>.Instance.ResetAdStatus();
            _isAdRewardedAndClosed = true;
        }

        // The save follows AddResearcher so the reward is stored, and the slider fill replays to
        // show the new researcher total.
        if (_isAdRewardedAndClosed)
        {
            for (int i = 0; i < EndGamePromotionalButtons.Length; i++)
            {
                EndGamePromotionalButtons[i].SetActive(false);
            }

            _isAdRewardedAndClosed = false;
            Singleton<LevelManager>.Instance.AddResearcher(_researcherVideoRewardAmount);
            Singleton<AdManager>.Instance.RequestRewardVideo();
            Singleton<LevelManager>.Instance.SetTimeToInterstial();
            Singleton<LevelManager>.Instance.SaveGame();
            Singleton<LevelManager>.Instance.UpdateResearchGoalInfo();
            _countupSliders = true;
        }

        if (_countupSliders)
        {
            sliderPointAnimTimer += Time.deltaTime;
            float animalSliderProgress = sliderPointAnimTimer / sliderPointAnimDurationSec;
            // Mathf.Lerp clamps progress to 1, so an overshooting frame still lands on the exact
            // target; the int cast truncates, e.g. target 7 at progress 0.5 shows 3.
            int animalSliderValue = (int) Mathf.Lerp(0f, Singleton<LevelManager>.Instance.Player.CurrentLootCount, animalSliderProgress);
            AnimalSlider.value = animalSliderValue;
            if (animalSliderProgress >= 1)
            {
                _countupSliders = false;
                sliderPointAnimTimer = 0;
            }

            ResearcherPointAnimTimer += Time.deltaTime;
            float researcherSliderProgress = ResearcherPointAnimTimer / ResearcherPointAnimDurationSec;
            int researcherSliderValue = (int)Mathf.Lerp(0f, Singleton<LevelManager>.Instance.Player.ResearcherCount, researcherSliderProgress);
            ResearcherBonusSlider.value = researcherSliderValue;
            if (researcherSliderProgress >= 1)
            {
                _countupSliders = false;
                ResearcherPointAnimTimer = 0;
            }
        }

        if (_isCountingScoreUp)
        {
            pointAnimTimer += Time.deltaTime;
            float pointAnimProgress = pointAnimTimer / pointAnimDurationSec;
            // Example: scoreBeforeBonus 1000 and score 1240, one second into the two-second run,
            // shows 1120.
            int currentScoreValue = (int)Mathf.Lerp(scoreBeforeBonus, Singleton<LevelManager>.Instance.Score, pointAnimProgress);
            EndGameScoreText.text = currentScoreValue.ToString();
            if (pointAnimProgress >= 1)
            {
                _isCountingScoreUp = false;
                pointAnimTimer = 0;
                // Stops the counting sound started by RecalculateEndGame and brings back the menu
                // music that OpenTreasureChestPanel stopped.
                UISFXAudioSource.Stop();
                if (Singleton<LevelManager>.Instance.IsAudioOn)
                    Singleton<LevelManager>.Instance.StartMenuAudiosource.Play();
            }
        }
    }

    public void PlayNewGame()
	{
        // Clears the high-score badge left by the previous EndGame before the new run starts.
        NewHighScoreImage.SetActive(false);
		Singleton<LevelManager>.Instance.StartGame ();
		MainUIPanel.SetActive (false);
		EndGameUIPanel.SetActive (false);
    }

	public void ShowLeaderBoard()
	{
        // On the first click the button's Animator is turned off and its scale reset to 1, leaving
        // it still; EndGame only restarts that animation while it has never been clicked.
        if (!_LeaderboardClicked) {
            Animator leaderboardAnim = LeaderboardBtn.GetComponent<Animator>();
            leaderboardAnim.enabled = false;

            _LeaderboardClicked = true;
            LeaderboardBtn.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        _leaderBoardManager.OnShowLeaderBoard();
        LogAnalyticsEvent("LeaderboardClick");
    }

    public void PlayRewardVideo()
    {
        Singleton<AdManager>.Instance.RequestAndShowRewardVideo();
    }

    public void RecalculateEndGame()
    {
        // Rebuilds the whole result screen with the score that now includes the loot box bonus,
        // which also rerolls the promotional button, resubmits the daily score and restarts the
        // sliders.
        EndGame();

        // The count-up then replaces EndGameScoreText frame by frame, starting from
        // scoreBeforeBonus.
        _isCountingScoreUp = true;
        if (Singleton<LevelManager>.Instance.IsAudioOn) {
            UISFXAudioSource.clip = ScoreCountingUpAudioClip;
            UISFXAudioSource.Play();
        }
    }

	public void EndGame()
	{
        Singleton<LevelManager>.Instance.IsPlaying = false;
        // The reward amount appears on the result screen, so it is set from the current researcher
        // count before the screen opens.
        SetResearcherVideoRewardAmount();
        
        if(Singleton<LevelManager>.Instance.IsNewHighScore)
        {
            NewHighScoreImage.SetActive(true);
            // The rate prompt needs a new high score, a score above 300, and no earlier RateGame
            // call.
            if (!Singleton<LevelManager>.Instance.Player.HasRatedGame && Singleton<LevelManager>.Instance.Score > 300)
            {
                RateGamePanel.SetActive(true);
            }
        }
        
        for (int i = 0; i < EndGamePromotionalButtons.Length; i++)
        {
            EndGamePromotionalButtons[i].SetActive(false);
        }

        // Random.Range with ints excludes 5, giving 0 to 4: one run in five shows the second
        // promotional button, the rest the first.
        int index = UnityEngine.Random.Range(0, 5);

        if (index == 4)
        {
            EndGamePromotionalButtons[1].SetActive(true);
        }
        else
        {
            EndGamePromotionalButtons[0].SetActive(true);
        }

        int score = Singleton<LevelManager>.Instance.TotalScore ();
        
        HighScoreText.text = Singleton<LevelManager>.Instance.HighScore.ToString();
        EndGameScoreText.text = score.ToString ();
        IcebergScoreText.text = Singleton<LevelManager>.Instance.Score.ToString();
        ResearcherScoreCountText.text = Singleton<LevelManager>.Instance.ResearcherSessionCount.ToString();

        EndGameUIPanel.SetActive (true);
    
		// The daily score submitted is TotalScore, the same value first written to
		// EndGameScoreText.
		_leaderBoardManager.UpdateDailyScore (score);
		ShareButton.SetActive (true);

        // HasNewShip has already raised _previousMaxShip; it is stored as MaxAvailableShip and
        // saved, then the newest ship is shown and selected, which also runs SelectShip's
        // achievement check.
        if (HasNewShip())
        {
            Singleton<LevelManager>.Instance.MaxAvailableShip = _previousMaxShip;
            Singleton<LevelManager>.Instance.SaveGame();
            NewShipImage.sprite = Ships[_previousMaxShip];
            NewShipPanel.SetActive(true);
            SelectShip(Singleton<LevelManager>.Instance.MaxAvailableShip);
        }

        if (!_LeaderboardClicked) {
            Animator leaderboardAnim = LeaderboardBtn.GetComponent<Animator>();
            leaderboardAnim.enabled = true;
        }

        // The loot box offer is only enabled while LevelManager allows it; CloseTreasureChestPanel
        // clears that flag.
        if (Singleton<LevelManager>.Instance.ShowLootBoxButton)
        {
            LootBoxCollectText.gameObject.SetActive(true);
            LootBoxButton.enabled = true;
        }

        _countupSliders = true;
    }

    public void ToggleDebugWindow()
    {
        // The check runs before the increment: calls 1 to 16 only count, and the 17th and every
        // later call toggle the log window.
        if (_debugCount > 15)
        {
            Screenlogger.SetActive(!Screenlogger.activeSelf);
            if (Screenlogger.activeSelf)
            {
                print(String.Format("Version: {0}", Application.version));
                print(String.Format("InterstialAdTime: {0}", GameManager.Instance.InterstialAdTime));
                print(String.Format("DisableBannerInGame: {0}", GameManager.Instance.DisableBannerInGame));
                print(String.Format("EnableDebugWindow: {0}", GameManager.Instance.EnableDebugWindow));
            }
        }
        _debugCount += 1;
    }

	public void ShowMainMenu()
	{
		EndGameUIPanel.SetActive (false);
		MainUIPanel.SetActive (true);
	}

	public void ShowShips()
	{
        NewShipPanel.SetActive(false);

        int researcherCount = Singleton<LevelManager>.Instance.ResearcherCount;
		// Locked ships get GhostShip and a disabled button, with children whose name contains
		// Image shown; unlocked ships get their own sprite and those children hidden.
		for (int i = 0; i < 14; ++i)
		{
            Image img = ShipsUIElements[i].GetComponent<Image>();
			Button button = ShipsUIElements[i].GetComponent<Button>();
			if (IsShipAvailable (i, researcherCount)) {
				button.enabled = true;
				img.sprite = Ships [i];
                foreach (Transform child in ShipsUIElements[i].transform)
                {
                    if (child.gameObject.name.Contains("Image"))
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            } else {
				button.enabled = false;
				img.sprite = GhostShip;
                foreach (Transform child in ShipsUIElements[i].transform)
                {
                    if (child.gameObject.name.Contains("Image"))
                    {
                        child.gameObject.SetActive(true);
                    }
                }
            }
		}

        ShipsPanel.SetActive (true);
    }

	public void HideShips()
	{
        ShipsPanel.SetActive (false);
	}

	public void ToggleAudio()
	{
		Singleton<LevelManager>.Instance.IsAudioOn = !Singleton<LevelManager>.Instance.IsAudioOn;
		Singleton<LevelManager>.Instance.SetAudio (Singleton<LevelManager>.Instance.IsAudioOn);
    }

	public void SetAudioIcon(bool isOn)
	{
		if (isOn) {
			AudioImage.sprite = AudioOnSprite;
            AudioImage2.sprite = AudioOnSprite;
		} else {
			AudioImage.sprite = AudioOffSprite;
            AudioImage2.sprite = AudioOffSprite;
        }
	}

	public void BrowseToGame()
	{
        // Opens one of two store links depending on GameManager.IsAmazonBuild; the click is logged
        // either way, though LogAnalyticsEvent skips that build.
        if (GameManager.IsAmazonBuild)
        {
            Application.OpenURL("amzn://apps/android?asin=B077ZH8J7G");
        }
        else
        {
            Application.OpenURL("market://details?id=com.IXLEDOR.MonstarSolitaire");
        }
        LogAnalyticsEvent("MonstarClick");
    }

	/// <summary>
	/// Thresholds of 10, 25, 50, 100, 200, 500, 1000, 1600, 2500, 5000, 7500, 11000 and 15000
	/// researchers unlock ships 1 to 13 in turn, and ship 0 is available for any count. Example:
	/// 120 researchers falls in the below-200 band, so ships 0 to 4 are available and 5 is not.
	/// </summary>
	private bool IsShipAvailable(int shipNumber, int researcherCount)
	{
		if (researcherCount < 10) {
			if (shipNumber == 0) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 25) {
			if (shipNumber <= 1) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 50) {
			if (shipNumber <= 2) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 100) {
			if (shipNumber <= 3) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 200) {
			if (shipNumber <= 4) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 500) {
			if (shipNumber <= 5) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 1000) {
			if (shipNumber <= 6) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 1600) {
			if (shipNumber <= 7) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 2500) {
			if (shipNumber <= 8) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 5000) {
			if (shipNumber <= 9) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 7500) {
			if (shipNumber <= 10) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 11000) {
			if (shipNumber <= 11) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount < 15000) {
			if (shipNumber <= 12) {
				return true;
			} else {
				return false;
			}
		} else if (researcherCount >= 15000) {
			if (shipNumber <= 13) {
				return true;
			} else {
				return false;
			}
		}

		return false;
	}

	public void TakeScreenShotAndShare()
	{
        // The share button is hidden while the screenshot coroutine runs; OnApplicationPause shows
        // it again on resume if the result screen is still open.
        ShareButton.SetActive (false);
		StartCoroutine(_shareScreenHelper.TakeScreenshotAndSave(Singleton<LevelManager>.Instance.HighScore));
        LogAnalyticsEvent("ShareClick");
    }

	public void SelectShip(int shipNumber)
	{
        SelectShip(shipNumber, true);

        // Only the first selection of a ship other than 0 completes achievement 0; when ads are
        // on, that also removes the banner and marks it to be shown at the next game start.
        if (shipNumber > 0 && !Singleton<LevelManager>.Instance.Player.Achievements [0].IsCompleted) {
			Singleton<LevelManager>.Instance.Player.Achievements [0].IsCompleted = true;
			if (!Singleton<LevelManager>.Instance.NoAds) {
				Singleton<AdManager>.Instance.DestroyBanner ();
				Singleton<LevelManager>.Instance.ShowBannerOnGameStart = true;
				Singleton<LevelManager>.Instance.SetTimeToInterstial ();
			}
			Singleton<AchievementManager>.Instance.UpdateProgress (Singleton<LevelManager>.Instance.Player.Achievements [0].Id, 100d);
		}
    }

	public void SelectShip(int shipNumber, bool update)
	{
		// With update false the choice is only shown, not stored in LevelManager; the start-up
		// load uses this form.
		if (update) {
			Singleton<LevelManager>.Instance.SetCurrentShip (shipNumber);
        }
        // Ship numbers without a flag sprite leave the UI untouched. Scales are reset to 1 before
        // the chosen entry grows to 1.25 in x and y, so only one entry is enlarged.
        if (shipNumber < FlagSprites.Length)
        {
            FlagImage.sprite = FlagSprites[shipNumber];
            for (int i = 0; i < 14; ++i) {
                ShipsUIElements[i].transform.localScale = new Vector3(1f, 1f, 1f);
            }
            ShipsUIElements[shipNumber].transform.localScale += new Vector3(0.25f, 0.25f, 0f);
            SelectedShipImage.sprite = Ships[shipNumber];
        }
	}

	IEnumerator LoadShipInfoAfter(float time)
	{
		yield return new WaitForSeconds(time);
		SelectShip (Singleton<LevelManager>.Instance.CurrentShip, false);
		_previousMaxShip = Singleton<LevelManager>.Instance.MaxAvailableShip;
	}

	void OnApplicationPause(bool pause)
	{
        // pause is false on resume; this brings back the share button that TakeScreenShotAndShare
        // hides.
        if (!pause && EndGameUIPanel.activeSelf)
        {
            ShareButton.SetActive(true);
        }
    }

    private void SetResearcherVideoRewardAmount()
    {
        // Bands follow IsShipAvailable's thresholds from 25 to 11000; below 25, including negative
        // counts, the reward stays 1. Example: 120 researchers gives 8.
        _researcherVideoRewardAmount = 1;
        int researcherCount = Singleton<LevelManager>.Instance.ResearcherCount;
        if (researcherCount >= 25 && researcherCount < 50)
        {
            _researcherVideoRewardAmount = 3;
        }
        else if (researcherCount >= 50 && researcherCount < 100)
        {
            _researcherVideoRewardAmount = 5;
        }
        else if (researcherCount >= 100 && researcherCount < 200)
        {
            _researcherVideoRewardAmount = 8;
        }
        else if (researcherCount >= 200 && researcherCount < 500)
        {
            _researcherVideoRewardAmount = 15;
        }
        else if (researcherCount >= 500 && researcherCount < 1000)
        {
            _researcherVideoRewardAmount = 20;
        }
        else if (researcherCount >= 1000 && researcherCount < 1600)
        {
            _researcherVideoRewardAmount = 25;
        }
        else if (researcherCount >= 1600 && researcherCount < 2500)
        {
            _researcherVideoRewardAmount = 50;
        }
        else if (researcherCount >= 2500 && researcherCount < 5000)
        {
            _researcherVideoRewardAmount = 100;
        }
        else if (researcherCount >= 5000 && researcherCount < 7500)
        {
            _researcherVideoRewardAmount = 125;
        }
        else if (researcherCount >= 7500 && researcherCount < 11000)
        {
            _researcherVideoRewardAmount = 150;
        }
        else if (researcherCount >= 11000)
        {
            _researcherVideoRewardAmount = 185;
        }

        ReseacherRewardVideoText.text = "+ " + _researcherVideoRewardAmount.ToString();
    }

    private bool HasNewShip()
    { 
        // Finds the highest unlocked ship, stopping at the first locked one; returns true only
        // when it exceeds _previousMaxShip, which it then raises, so another call with the same
        // count returns false.
        int maxShip = 0;
        int researcherCount = Singleton<LevelManager>.Instance.ResearcherCount;
        for (int i = 0; i < 14; ++i)
        {
            if (IsShipAvailable(i, researcherCount))
            {
                maxShip = i;
            } else
            {
                break;
            }
        }
        if(maxShip > _previousMaxShip)
        {
            _previousMaxShip = maxShip;
            return true;
        }
        return false;
    }

    public void CloseNewShipPanel()
    {
        NewShipPanel.SetActive(false);
    }

    public void ShowAchievements()
    {
        Singleton<AchievementManager>.Instance.ShowAcievements();
        LogAnalyticsEvent("AchievementClick");
    }

    /// <summary>
    /// Setting HasRatedGame keeps EndGame from showing the rate panel again.
    /// </summary>
    public void RateGame()
    {
        if (GameManager.IsAmazonBuild)
        {
            Application.OpenURL("amzn://apps/android?asin=B077ZH8J7G");
        }
        else
        {
            Application.OpenURL("market://details?id=com.TordeVel.IceBreaker");
        }
        RateGamePanel.SetActive (false);
		Singleton<LevelManager> .Instance.Player.HasRatedGame = true;
        LogAnalyticsEvent("RateGameClick");
    }

    public void CloseRateGame()
    {
        RateGamePanel.SetActive(false);
    }

    private void SetLocalization()
    {
        TapToPlayText.text = TextHelper.GetTranslation("TapToPlay");
        BestScoreText.text = TextHelper.GetTranslation("BestScore");
        ScoreLangText.text = TextHelper.GetTranslation("Score");
        NewShipUnlockedText.text = TextHelper.GetTranslation("NewShipUnlocked");
        HavingFun.text = TextHelper.GetTranslation("HavingFun");
        RateUsNowText.text = TextHelper.GetTranslation("RateUsNow");
    }

    void LogAnalyticsEvent(string id)
    {
        // Events go to Firebase Analytics except when GameManager.IsAmazonBuild is set.
        if (GameManager.IsAmazonBuild)
        {
            return;
        }
        Firebase.Analytics.FirebaseAnalytics.LogEvent(id);
    }

    public void OpenTreasureChestPanel()
    {
        LootboxImage.sprite = LootBoxClosedSprite;
        LootBoxPrizeText.text = string.Empty;
        // Share of the score: 0.1 with chance 5 in 10, 0.2 with 3 in 10, 0.3 with 2 in 10; each
        // LootBoxLevel adds 10%. Example: score 1000, share 0.2, level 2 gives about 1000 × 0.2 ×
        // 1.2 = 240.
        int bonusIndex = UnityEngine.Random.Range(0, 10);
        float[] bonusShares = new float[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.2f, 0.2f, 0.2f, 0.3f, 0.3f };
        int bonus = (int) ( (Singleton<LevelManager>.Instance.Score * bonusShares[bonusIndex]) * (1 + (Singleton<LevelManager>.Instance.LootBoxLevel * 0.1f)) );
        // Rounded to a multiple of 10, then raised to at least 50; e.g. score 100, share 0.1,
        // level 0 gives 10, which becomes 50.
        bonus = bonus.RoundOff();
        if (bonus < 50)
        {
            bonus = 50;
        }
        string bonustext = String.Format("{0} bonus!", bonus);
        LootBoxPanel.SetActive(true);
        // The old score is kept for the count-up before the bonus is added to LevelManager's
        // score.
        scoreBeforeBonus = Singleton<LevelManager>.Instance.Score;
        Singleton<LevelManager>.Instance.AddToScore(bonus);
        // Timeline from now: shake at 0.75 s, open and show the prize at 1.5 s, coins at 2.5 s,
        // and closing at 5 s unless the panel was closed first.
        StartCoroutine(ShakeLootBox(0.75f));
        StartCoroutine(OpenLootBox(1.5f, bonustext));
        StartCoroutine(ShowCoinsAfter(2.5f));
        StartCoroutine(CloseTreasurePanelAfter(5f));
        if (Singleton<LevelManager>.Instance.IsAudioOn)
        {
            // Menu music stops here and Update restarts it when the score count-up ends.
            Singleton<LevelManager>.Instance.StartMenuAudiosource.Stop();
            UISFXAudioSource.clip = LootboxAudioClip;
            UISFXAudioSource.Play();
        }
}

    IEnumerator ShakeLootBox(float time)
    {
        yield return new WaitForSeconds(time);
        CameraShake.myCameraShake.ShakeCamera(0.3f, 1f);
    }

    IEnumerator OpenLootBox(float time, string text)
    {
        yield return new WaitForSeconds(time);
        LootboxImage.sprite = LootBoxOpenSprite;
        lootBox1PS.Play(true);
        LootBoxPrizeText.text = text;
        iTween.PunchScale(LootBoxPrizeText.gameObject, new Vector3(2f, 2f, 0f), 2f);
    }

    IEnumerator ShowCoinsAfter(float time)
    {
        yield return new WaitForSeconds(time);
        LootboxCoinImage.SetActive(true);
        if (Singleton<LevelManager>.Instance.IsAudioOn)
        {
            // The coin clip replaces the loot box clip on the shared UI audio source.
            UISFXAudioSource.clip = CoinsAudioClip;
            UISFXAudioSource.Play();
        }
    }

    IEnumerator CloseTreasurePanelAfter(float time)
    {
        yield return new WaitForSeconds(time);
        CloseTreasureChestPanel();
    }

    /// <summary>
    /// Runs once, from the button or from the 5 s timer: it stops the loot box's timers, so a panel
    /// closed early is not closed again during the next run.
    /// </summary>
    public void CloseTreasureChestPanel()
    {
        // StopAllCoroutines ends every coroutine started by this component, not only the four loot
        // box ones.
        StopAllCoroutines();
        LootBoxPanel.SetActive(false);
        LootBoxCollectText.gameObject.SetActive(false);
        LootBoxButton.enabled = false;
        LootboxCoinImage.SetActive(false);
        Singleton<LevelManager>.Instance.ShowLootBoxButton = false;
        // RecalculateEndGame comes after ShowLootBoxButton is cleared, so the rebuilt result
        // screen does not enable the loot box offer again.
        RecalculateEndGame();
    }
}

public static class IceBreakerExtensionMethods
{
    public static int RoundOff(this int i)
    {
        // Rounds to the nearest multiple of 10; Math.Round sends halves to even, so 235 gives 240
        // and 245 also gives 240.
        return ((int)Math.Round(i / 10.0)) * 10;
    }
}
