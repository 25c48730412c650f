/*
 * Drives the game's menus end to end: each test launches the game through Play, presses menu
 * commands by name with Host.Execute, advances frames with Host.Play, and then checks UI state,
 * the player record read back from storage, and lines in Play.Output. The helpers share this flow:
 * LaunchWithPlayer starts from a chosen saved player, EndRun plays a whole run to its results with
 * a chosen score, and SetInterstitialDelay sets a private LevelManager field by reflection. The
 * Engine collection stops xUnit from running these tests in parallel, because the engine,
 * GUIManager.Instance and LevelManager.Instance are shared statics.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    private static GUIManager Gui => GUIManager.Instance;

    /// <summary>
    /// A new PresistenceHelper on every read lets tests check what was saved, apart from the
    /// in-memory values on LevelManager.Instance.
    /// </summary>
    private static PlayerInfo Saved => new PresistenceHelper().ReadPlayer();

    private static void LaunchWithPlayer(PlayerInfo player)
    {
        Play.Launch(player);
        // The short play lets the launched scene run its first frames before the test presses
        // anything.
        Host.Play(0.2);
    }

    /// <summary>
    /// Adds the score directly instead of playing for it, and SheetOnShip(false) ends the run. The
    /// 1.6 of play lets the end of the run finish, so results such as the reward text or rate panel
    /// are in place when the caller asserts.
    /// </summary>
    private static void EndRun(int score)
    {
        Host.Execute("GUIManager.PlayNewGame");
        LevelManager.Instance.AddToScore(score);
        Play.SheetOnShip(false);
        Host.Play(1.6);
    }

    /// <summary>
    /// ShipsUIElements is indexed by ship number, and a ship counts as unlocked when the Button on
    /// its element is enabled.
    /// </summary>
    private static bool Unlocked(int ship) => Gui.ShipsUIElements[ship].GetComponent<Button>().enabled;

    [Fact]
    public void ShipPickerUnlocksByResearchersAndTheSelectedShipSailsNext()
    {
        LaunchWithPlayer(new PlayerInfo(true) { ResearcherCount = 10 });
        Host.Execute("GUIManager.ShowShips");
        Assert.True(Unlocked(1));
        Assert.False(Unlocked(2));
        // Single() also requires ship 2's element to have exactly one child, and it throws if
        // there are none or several.
        Assert.True(Gui.ShipsUIElements[2].transform.Cast<Transform>().Single().gameObject.activeSelf);

        Host.Execute("GUIManager.SelectShip 1");
        Host.Execute("GUIManager.HideShips");
        Host.Execute("GUIManager.PlayNewGame");

        // Choosing ship 1 and starting a run changes the speed text, saves CurrentShip 1 and
        // completes the first achievement, which is reported at 100%.
        Assert.Equal("Speed: 1.25 kn", LevelManager.Instance.ShipSpeedText.text);
        Assert.Equal(1, Saved.CurrentShip);
        Assert.True(LevelManager.Instance.Player.Achievements[0].IsCompleted);
        Assert.Contains("ACHIEVEMENT_ID_NEW_CAPTAIN at 100%: reported", Play.Output.ToString());
    }

    [Fact]
    public void ShipUnlockTiersAndVideoRewardTiersFollowTheResearcherCount()
    {
        LaunchWithPlayer(new PlayerInfo(true) { ResearcherCount = 60 });
        Host.Execute("GUIManager.ShowShips");
        Assert.True(Unlocked(3));
        Assert.False(Unlocked(4));
        EndRun(1);
        // At 60 researchers the rewarded video offers + 5.
        Assert.Equal("+ 5", Gui.ReseacherRewardVideoText.text);

        // 15000 - 60 = 14940 brings the total to exactly 15000, which unlocks up to ship 13 and
        // raises the video offer to + 185.
        LevelManager.Instance.AddResearcher(15000 - 60);
        Host.Execute("GUIManager.ShowMainMenu");
        Host.Execute("GUIManager.ShowShips");
        Assert.True(Unlocked(13));
        EndRun(1);
        Assert.Equal("+ 185", Gui.ReseacherRewardVideoText.text);
    }

    [Fact]
    public void ResearcherGoalShowsWhatIsLeftToTheNextTier()
    {
        LaunchWithPlayer(new PlayerInfo(true) { ResearcherCount = 30 });
        EndRun(1);

        // With 30 researchers the next tier is at 50, so the goal reads 50 - 30 = 20 remaining and
        // the slider's maximum is 50.
        Assert.Equal("20 remaining", LevelManager.Instance.ResearcherBonusRemainingText.text);
        Assert.Equal(50, LevelManager.Instance.ResearcherBonusSlider.maxValue);
    }

    [Fact]
    public void FirstAchievementIsCompletedOnlyOnce()
    {
        LaunchWithPlayer(new PlayerInfo(true) { ResearcherCount = 25 });
        Host.Execute("GUIManager.ShowShips");
        Host.Execute("GUIManager.SelectShip 1");
        Host.Execute("GUIManager.SelectShip 2");

        string output = Play.Output.ToString();
        // IndexOf equal to LastIndexOf means the text occurs at most once, so a second ship choice
        // must not report the achievement or hide the banner again.
        Assert.Equal(output.IndexOf("ACHIEVEMENT_ID_NEW_CAPTAIN at 100%"), output.LastIndexOf("ACHIEVEMENT_ID_NEW_CAPTAIN at 100%"));
        Assert.Equal(output.IndexOf("banner hidden"), output.LastIndexOf("banner hidden"));
    }

    [Fact]
    public void AudioToggleStopsAndStartsTheMusicSwitchesTheIconAndIsSaved()
    {
        Play.Launch();
        // Each toggle flips the music, the icon sprite and the saved IsAudioOn together, so two
        // presses bring all three back to on.
        Host.Execute("GUIManager.ToggleAudio");
        Assert.False(LevelManager.Instance.StartMenuAudiosource.isPlaying);
        Assert.Equal("AudioOff", Gui.AudioImage.sprite.name);
        Assert.False(Saved.IsAudioOn);

        Host.Execute("GUIManager.ToggleAudio");
        Assert.True(LevelManager.Instance.StartMenuAudiosource.isPlaying);
        Assert.Equal("AudioOn", Gui.AudioImage.sprite.name);
        Assert.True(Saved.IsAudioOn);
    }

    [Fact]
    public void RunScoreGoesToTheLeaderboardThatTheButtonShows()
    {
        Play.Launch();
        EndRun(40);
        Host.Execute("GUIManager.ShowMainMenu");
        Host.Execute("GUIManager.ShowLeaderBoard");

        // EndRun(40) is the only run, so 40 is the best score the board can list.
        Assert.Contains("Leaderboard 'DailyScoreBoard': best score 40", Play.Output.ToString());
        Assert.Contains("Analytics event: LeaderboardClick", Play.Output.ToString());
    }

    [Fact]
    public void AfterARefusedSignInATapSignsInAndTheNextShowsTheBoard()
    {
        // RefuseSignIn is static, so it is reset in finally even if an assertion fails, and later
        // tests sign in normally.
        PlayGamesPlatform.RefuseSignIn = true;
        try
        {
            Play.Launch();
            Host.Execute("GUIManager.ShowLeaderBoard");
            Assert.DoesNotContain("Leaderboard '", Play.Output.ToString());
        }
        finally
        {
            PlayGamesPlatform.RefuseSignIn = false;
        }
        // With sign-in allowed again, the first press signs in, Host.Play(0.1) gives that frames
        // to complete, and only the second press shows the board.
        Host.Execute("GUIManager.ShowLeaderBoard");
        Host.Play(0.1);
        Host.Execute("GUIManager.ShowLeaderBoard");

        Assert.Contains("Leaderboard 'DailyScoreBoard'", Play.Output.ToString());
    }

    [Fact]
    public void RunReportsAchievementProgressThatTheButtonLists()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        // A single Normal score event worth 0 points adds one step to the second achievement,
        // listed as 10% and saved as CurrentAmount 1.
        LevelManager.Instance.AddToScoreAndDisplayValue(ScoreIceType.Normal, 0, Vector3.zero, false);
        Play.SheetOnShip(false);
        Host.Play(1.6);
        Host.Execute("GUIManager.ShowMainMenu");
        Host.Execute("GUIManager.ShowAchievements");

        Assert.Contains("ACHIEVEMENT_ID_SEAMAN: 10%", Play.Output.ToString());
        Assert.Equal(1, Saved.Achievements[1].CurrentAmount);
    }

    [Fact]
    public void RewardedVideoAddsResearchersOnceAndSavesThem()
    {
        Play.Launch();
        // The reward video is offered only on a randomly picked promotional button, so runs are
        // ended until button 0 shows.
        EndRunShowing(Gui.EndGamePromotionalButtons[0]);
        Host.Execute("GUIManager.PlayRewardVideo");
        // The second press must add nothing: the count goes from 0 to exactly 1, and the button is
        // hidden.
        Host.Execute("GUIManager.PlayRewardVideo");

        Assert.Equal(1, LevelManager.Instance.ResearcherCount);
        Assert.Equal(1, Saved.ResearcherCount);
        Assert.False(Gui.EndGamePromotionalButtons[0].activeSelf);
    }

    [Fact]
    public void LockedShipAndUnearnedLootBoxTakeNoPress()
    {
        Play.Launch();
        Host.Execute("GUIManager.ShowShips");
        // A new player has ship 3 locked, so the press only logs that the button is disabled and
        // Ship0 stays selected.
        Host.Execute("GUIManager.SelectShip 3");
        EndRun(1);
        // A 1-point run earns no loot box, so the chest stays closed and the score stays 1.
        Host.Execute("GUIManager.OpenTreasureChestPanel");

        Assert.Equal("Ship0", Gui.SelectedShipImage.sprite.name);
        Assert.False(LevelManager.Instance.Player.Achievements[0].IsCompleted);
        Assert.False(Gui.LootBoxPanel.activeSelf);
        Assert.Equal(1, LevelManager.Instance.Score);
        Assert.Contains("Ship3Button is disabled: the press does nothing", Play.Output.ToString());
    }

    /// <summary>
    /// Ends runs until the results panel shows the given promotional button, which it picks at random.
    /// </summary>
    private static void EndRunShowing(GameObject button)
    {
        // The 40-run limit ends the loop even if the button never shows, so the caller's
        // assertions fail instead of the test hanging.
        for (int i = 0; i < 40 && !button.activeSelf; i++)
        {
            EndRun(1);
        }
    }

    [Fact]
    public void BannerAtLaunchAndNoAdsWithNoAds()
    {
        Play.Launch();
        Host.Play(1);
        Assert.Contains("AppLovin: banner shown", Play.Output.ToString());

        // The DoesNotContain checks below can pass only because this second launch starts
        // Play.Output afresh; otherwise the first launch's banner line would still be there.
        LaunchWithPlayer(new PlayerInfo(true) { NoAds = true });
        Host.Play(1);
        // With the delay at zero, only NoAds can be what keeps the interstitial away.
        SetInterstitialDelay(0);
        EndRun(1);
        Assert.DoesNotContain("AppLovin: banner shown", Play.Output.ToString());
        Assert.DoesNotContain("AppLovin: interstitial shown", Play.Output.ToString());
        Assert.False(UnityEngine.Object.FindObjectOfType<Purchaser>().NoAdsOptions.activeSelf);
    }

    [Fact]
    public void InterstitialOnlyOnceItsDelayHasPassed()
    {
        Play.Launch();
        EndRun(1);
        // Right after launch the delay has not passed, so the first run ends without an
        // interstitial.
        Assert.DoesNotContain("AppLovin: interstitial shown", Play.Output.ToString());

        SetInterstitialDelay(0);
        EndRun(1);
        Assert.Contains("AppLovin: interstitial shown", Play.Output.ToString());
    }

    /// <summary>
    /// Stands in for the wait: the next interstitial is due this many seconds from now.
    /// </summary>
    private static void SetInterstitialDelay(long seconds)
    {
        // GetField returns null if the field is renamed, and SetValue then throws; the boxed value
        // must be a long to match the field's type. The field is set before SetTimeToInterstial so
        // the recompute sees the new delay.
        typeof(LevelManager).GetField("_interstialSecondsDelay", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(LevelManager.Instance, seconds);
        LevelManager.Instance.SetTimeToInterstial();
    }

    [Fact]
    public void StoreShowsPricesAndAnswersUnpaidUnknownAndRestore()
    {
        Play.Launch();
        Host.Play(1.5);
        Host.Execute("Purchaser.ShowPurchasingCanvas");
        var purchaser = UnityEngine.Object.FindObjectOfType<Purchaser>();
        // Store button 2 shows the no_ads product and its price.
        Assert.Equal("no_ads \n\r$0.00", purchaser.purchaseButtonsText[2].text);

        // Buying without paying fails, so the failure is logged, ads stay on and the NoAds option
        // stays visible.
        Host.Execute("Purchaser.BuyProductID no_ads");
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'no_ads'", Play.Output.ToString());
        Assert.False(LevelManager.Instance.NoAds);
        Assert.True(purchaser.NoAdsOptions.activeSelf);

        // An unknown id such as gold shows Product unavailable in the message panel.
        purchaser.BuyProductID("gold");
        Assert.Equal("Product unavailable", purchaser.msgText.text);
        Assert.True(purchaser.msgPanel.activeSelf);

        Host.Execute("Purchaser.RestorePurchases");
        // Restore is refused because the platform is the editor.
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", Play.Output.ToString());
    }

    [Fact]
    public void PaidPurchasesAddResearchersOrRemoveAdsAndAreSaved()
    {
        Play.Launch();
        Host.Play(0.1);

        // Pay completes a purchase as if paid: a new player's 0 researchers become 4000, and
        // no_ads is saved and hides the NoAds option.
        StoreController.Pay("4000researchers");
        Assert.Equal(4000, Saved.ResearcherCount);

        StoreController.Pay("no_ads");
        Assert.True(Saved.NoAds);
        Assert.False(UnityEngine.Object.FindObjectOfType<Purchaser>().NoAdsOptions.activeSelf);
    }

    /// <summary>
    /// Ends a run in which the player, one animal short of the daily 30, picks up an animal; returns
    /// the run's score, with the loot box button on the results.
    /// </summary>
    private static int EndRunEarningTheLootBox()
    {
        // With LootDay set to today and the count at 29 of 30, one Animal iceberg reaches the
        // daily goal.
        LaunchWithPlayer(new PlayerInfo(true) { LootDay = DateTime.Now, LootLevel = 30, CurrentLootCount = 29 });
        Host.Execute("GUIManager.PlayNewGame");
        Play.IcebergOnShip(true, new IceInfo { ScoreIceType = ScoreIceType.Animal });
        Host.Play(0.1);
        Play.SheetOnShip(false);
        Host.Play(1.6);
        return LevelManager.Instance.Score;
    }

    [Fact]
    public void LootBoxEarnedByTheDailyAnimalsAddsAtLeastFiftyAndCountsTheScoreUp()
    {
        int score = EndRunEarningTheLootBox();
        Host.Execute("GUIManager.OpenTreasureChestPanel");
        // Opening the chest adds 50 to the score at once, while the shown score counts up: after 6
        // it lies strictly between score and score + 50, and after another 1.2 it reaches score +
        // 50.
        Assert.Equal(score + 50, LevelManager.Instance.Score);
        Assert.True(Gui.LootBoxPanel.activeSelf);

        Host.Play(6);
        Assert.False(Gui.LootBoxPanel.activeSelf);
        Assert.False(Gui.LootBoxButton.enabled);
        Assert.InRange(int.Parse(Gui.EndGameScoreText.text), score + 1, score + 49);
        Host.Play(1.2);
        Assert.Equal((score + 50).ToString(), Gui.EndGameScoreText.text);

        // The next goal, 65 animals, carries over to a restart the same day, and the one after it
        // is 50.
        Play.Relaunch();
        Host.Execute("GUIManager.PlayNewGame");
        for (int i = 0; i < 65; i++)
        {
            LevelManager.Instance.AddToScoreAndDisplayValue(ScoreIceType.Animal, 0, Vector3.zero, true);
        }
        Assert.Equal(50, LevelManager.Instance.AnimalSlider.maxValue);
    }

    [Fact]
    public void LootBoxClosedEarlyLeavesTheNextRunPlaying()
    {
        EndRunEarningTheLootBox();
        // The chest is closed before its count-up ends; 5.5 into the next run, the run must still
        // be playing with the results panel hidden.
        Host.Execute("GUIManager.OpenTreasureChestPanel");
        Host.Execute("GUIManager.CloseTreasureChestPanel");
        Host.Execute("GUIManager.PlayNewGame");
        Host.Play(5.5);

        Assert.True(LevelManager.Instance.IsPlaying);
        Assert.False(Gui.EndGameUIPanel.activeSelf);
    }

    [Fact]
    public void ShareSavesTheScreenshotAsAPng()
    {
        Play.Launch();
        EndRun(1);
        Host.Execute("GUIManager.TakeScreenShotAndShare");

        byte[] png = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "screenshot.png"));
        // The first eight bytes are the PNG file signature, so this checks the format, not only
        // that the file exists.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
        Assert.Contains("Analytics event: ShareClick", Play.Output.ToString());
    }

    [Fact]
    public void RatePromptFollowsANewHighScoreOverThreeHundredAndRatingOpensTheStore()
    {
        Play.Launch();
        EndRun(300);
        // 300 is not over three hundred, so no prompt appears; 301 is a new high score above it.
        Assert.False(Gui.RateGamePanel.activeSelf);
        EndRun(301);
        Assert.True(Gui.RateGamePanel.activeSelf);

        Host.Execute("GUIManager.RateGame");
        EndRunShowing(Gui.EndGamePromotionalButtons[1]);
        // Rating closes the prompt, marks HasRatedGame and opens this game's store page, and
        // promotional button 1 opens the other game's page.
        Host.Execute("GUIManager.BrowseToGame");

        Assert.False(Gui.RateGamePanel.activeSelf);
        Assert.True(LevelManager.Instance.Player.HasRatedGame);
        Assert.Contains("OpenURL: market://details?id=com.TordeVel.IceBreaker", Play.Output.ToString());
        Assert.Contains("OpenURL: market://details?id=com.IXLEDOR.MonstarSolitaire", Play.Output.ToString());
    }

    [Fact]
    public void DebugWindowOpensOnTheSeventeenthPressWithTheRemoteValues()
    {
        Play.Launch();
        for (int i = 0; i < 16; i++)
        {
            Host.Execute("GUIManager.ToggleDebugWindow");
        }
        // Sixteen presses leave the window closed, and the seventeenth opens it and logs the
        // remote values, with InterstialAdTime at its default of 45.
        Assert.False(Gui.Screenlogger.activeSelf);

        Host.Execute("GUIManager.ToggleDebugWindow");

        Assert.True(Gui.Screenlogger.activeSelf);
        Assert.Contains("InterstialAdTime: 45", Play.Output.ToString());
    }

    [Fact]
    public void RemoteValuesReplaceTheDefaultsAndABadOneKeepsItsDefault()
    {
        // A unique temp file keeps runs apart. The text soon is not a number, so InterstialAdTime
        // keeps 45 and an error is logged, while true and "1" both turn their flags on.
        string file = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid() + ".json");
        File.WriteAllText(file, "{\"InterstialAdTime\": \"soon\", \"DisableBannerInGame\": true, \"EnableDebugWindow\": \"1\"}");
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", file);
        try
        {
            Play.Launch();
            // Remote values may arrive some frames after launch, so up to 60 Host.Play(0) calls
            // run until the debug flag is on.
            for (int i = 0; i < 60 && !GameManager.Instance.EnableDebugWindow; i++)
            {
                Host.Play(0);
            }
        }
        finally
        {
            // Clearing the variable in finally keeps later launches from reading the remote file.
            Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        }

        Assert.Equal(45, GameManager.Instance.InterstialAdTime);
        Assert.Contains("ERROR Firebase interstialAdTime RemoteConfig", Play.Output.ToString());
        Assert.True(GameManager.Instance.DisableBannerInGame);
        Assert.True(GameManager.Instance.EnableDebugWindow);
    }
}
