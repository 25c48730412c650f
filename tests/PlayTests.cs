/*
 * Drives whole play sessions through the Play and Host helpers and checks the visible state of the
 * shared GUIManager and LevelManager singletons. Play.Launch starts a session and
 * GUIManager.PlayNewGame begins a run. Host.Play then advances time by the given seconds, so the
 * effects of taps, sheets and icebergs can be asserted afterwards. Every test begins with Launch,
 * since the singletons and the time scale carry over between tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters here because they share
/// engine singletons and the time scale.
/// </summary>
[Collection("Engine")]
public class PlayTests
{
    private static GUIManager Gui => GUIManager.Instance;

    [Fact]
    public void FirstLaunchStartsFreshAndTheNextRunBringsTheSavedPlayerBack()
    {
        Play.Launch();
        Assert.Equal(0, LevelManager.Instance.HighScore);
        Assert.True(Gui.MainUIPanel.activeSelf);
        Assert.Equal("Tap to play", Gui.TapToPlayText.text);

        // The save is written during the first session, and Relaunch comes after it, so the new
        // session starts with ship 2 and a high score of 321.
        new PresistenceHelper().SavePlayer(new PlayerInfo(true) { HighScore = 321, CurrentShip = 2, MaxAvailableShip = 2, ResearcherCount = 30 });
        Play.Relaunch();
        Host.Play(0.2);
        Assert.Equal("Ship2", Gui.SelectedShipImage.sprite.name);
        Host.Execute("GUIManager.PlayNewGame");
        Assert.Equal("ShipSprite2", Play.Ship.GetComponent<SpriteRenderer>().sprite.name);
        // A solid sheet on the ship ends the run, and the high score shown afterwards is still the
        // saved 321.
        Play.SheetOnShip(false);
        Host.Play(1.6);
        Assert.Equal("321", Gui.HighScoreText.text);
    }

    [Fact]
    public void NewGameBuildsTheFieldAndSheetsFallWhileTheShipRuns()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        Assert.False(Gui.MainUIPanel.activeSelf);
        // A new game places 31 sheets, and the first sheet's height is recorded so its fall can be
        // measured.
        Assert.Equal(31, Play.Sheets.Length);
        float sheetY = Play.Sheets[0].transform.position.y;

        Host.Play(1);

        // After one second the first sheet must have dropped by more than 1.5 units, and the
        // distance counter must be above 0.01.
        Assert.True(Play.Sheets[0].transform.position.y < sheetY - 1.5f);
        Assert.True(LevelManager.Instance._nauticalMilesTraveled > 0.01f);
        Assert.StartsWith("Distance: ", LevelManager.Instance.NauticalMilesText.text);
    }

    [Fact]
    public void TapAcrossABreakableSheetScoresItsBonusAndCountsIt()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");

        // The chosen sheet is breakable and taller than 1.4, so the tap crosses it. The expected
        // score is 1 plus its DifficultyBonus; for example, a bonus of 2 gives 3.
        var sheet = Play.TapInto(s => s.ScoreIceType == ScoreIceType.Normal && s.GetHeight() > 1.4f);
        Host.Play(0.5);

        Assert.True(LevelManager.Instance.IsPlaying);
        Assert.Equal(1 + sheet.DifficultyBonus, LevelManager.Instance.Score);
        Assert.Equal("1", LevelManager.Instance.NextLevelText.text);
        // Another half second lets the ship finish crossing to the left lane.
        Host.Play(0.5);
        Assert.True(LevelManager.Instance.IsShipOnLeftSide);
    }

    [Fact]
    public void TapIntoASolidSheetCrashesAndTheResultsAreShownAndSaved()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        // Seeding 7 points means the end screen, the high score and the saved file must all show
        // 7.
        LevelManager.Instance.AddToScore(7);

        Play.TapInto(s => s.ScoreIceType == ScoreIceType.None);
        // At 0.8 seconds the run has stopped but the end panel is not up yet; it appears within
        // the next second.
        Host.Play(0.8);
        Assert.False(LevelManager.Instance.IsPlaying);
        Assert.False(Gui.EndGameUIPanel.activeSelf);
        Host.Play(1);

        Assert.True(Gui.EndGameUIPanel.activeSelf);
        Assert.Equal("7", Gui.EndGameScoreText.text);
        Assert.Equal("7", Gui.HighScoreText.text);
        // Ending the run removes the ship and every sheet.
        Assert.Null(Play.Ship);
        Assert.Empty(Play.Sheets);
        Assert.Equal(7, new PresistenceHelper().ReadPlayer().HighScore);
    }

    [Fact]
    public void IcebergsComeDownScoreCarryCargoAndCrash()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        // Just over three seconds of play must have spawned at least one iceberg.
        Host.Play(3.1);
        Assert.NotEmpty(Object.FindObjectsOfType<IcebergController>());

        // Each pickup gets its own short step, so its effect lands before the next assert.
        Play.IcebergOnShip(true, new IceInfo { ScoreIceType = ScoreIceType.Normal, Points = 1 });
        Host.Play(0.1);
        Assert.Equal(2, LevelManager.Instance.Score);

        Play.IcebergOnShip(true, new IceInfo { ScoreIceType = ScoreIceType.ResearchTeam, Points = 3 });
        Host.Play(0.1);
        Assert.Equal(3, LevelManager.Instance.ResearcherCount);
        Assert.Equal(1, LevelManager.Instance.TotalResearchersPickup);

        Play.IcebergOnShip(true, new IceInfo { ScoreIceType = ScoreIceType.Animal, Points = 2 });
        Host.Play(0.1);
        // The expected score adds 3 and 12 across the research and animal pickups to the 2 held
        // before.
        Assert.Equal(2 + 3 + 12, LevelManager.Instance.Score);
        Assert.Equal(1, LevelManager.Instance.AnimalSlider.value);

        Play.IcebergOnShip(true, new IceInfo { ScoreIceType = ScoreIceType.Atomic });
        Host.Play(0.1);
        Assert.True(Play.Ship.IsShipPoweredUp);
        Assert.Equal("11x", LevelManager.Instance.PowerUpText.text);
        Assert.True(LevelManager.Instance.PlayerMsgPanel.activeSelf);
        Assert.Equal("Atomic mode enabled!", LevelManager.Instance.PlayerInfoMsgText.text);
        // The message panel hides again within a second.
        Host.Play(1);
        Assert.False(LevelManager.Instance.PlayerMsgPanel.activeSelf);

        // The first solid iceberg costs the powered-up ship only its power-up; the second, with no
        // power-up left, ends the run.
        Play.IcebergOnShip(false, LevelManager.Instance.GetIcebergSprite(false, false));
        Host.Play(0.1);
        Assert.True(LevelManager.Instance.IsPlaying);
        Assert.False(Play.Ship.IsShipPoweredUp);
        Play.IcebergOnShip(false, LevelManager.Instance.GetIcebergSprite(false, false));
        Host.Play(0.1);
        Assert.False(LevelManager.Instance.IsPlaying);
    }

    [Fact]
    public void PowerUpUsesAChargeAndASolidSheetThenCostsThePowerUpNotTheRun()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");

        // Powering up sets the counter to 9x and marks the ship as powered up.
        Host.Execute("LevelManager.PowerUpShip");
        Assert.Equal("9x", LevelManager.Instance.PowerUpText.text);
        Assert.True(Play.Ship.IsShipPoweredUp);

        var sheet = Play.SheetOnShip(false);
        Host.Play(0.1);

        Assert.True(LevelManager.Instance.IsPlaying);
        Assert.False(Play.Ship.IsShipPoweredUp);
        // The solid sheet it hit is hidden instead of ending the run.
        Assert.False(sheet.GetComponent<SpriteRenderer>().enabled);

        // Until it goes, the removed sheet is no obstacle: the ship coming back onto it sails on.
        sheet.transform.position = Play.Ship.transform.position - new Vector3(3, 0, 0);
        // A zero-length step applies the move before the sheet is placed back on the ship.
        Host.Play(0);
        sheet.transform.position = Play.Ship.transform.position;
        Host.Play(0.1);
        Assert.True(LevelManager.Instance.IsPlaying);
    }

    [Fact]
    public void BreakableSheetIsFollowedBySolidAndAtMostThreeSolidSheetsComeInARow()
    {
        Play.Launch();
        bool previous = false;
        int run = 0;
        int longest = 0;
        // Over 2000 draws, two breakable results never come in a row, and the longest run of solid
        // ones must be exactly 3. For example, solid, solid, solid, breakable is allowed, but a
        // fourth solid in a row is not.
        for (int i = 0; i < 2000; i++)
        {
            bool breakable = LevelManager.Instance.IsBreakableIce();
            Assert.False(previous && breakable);
            run = breakable ? 0 : run + 1;
            longest = System.Math.Max(longest, run);
            previous = breakable;
        }
        Assert.Equal(3, longest);
    }

    [Fact]
    public void SolidSheetWithinFiveFramesOfABreakDoesNotEndTheRun()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        // Marking a break on the current frame puts the solid sheet inside the five-frame window,
        // so the ship keeps its lane.
        LevelManager.Instance.LastIceBreakFrameNum = Time.frameCount;

        Play.SheetOnShip(false);
        Host.Play(0);

        Assert.True(LevelManager.Instance.IsPlaying);
        Assert.Contains("Ship: right lane", Host.Screen());
    }

    [Fact]
    public void LevelRisesOnlyWhenTheSlowMotionEnds()
    {
        Play.Launch();
        Host.Execute("GUIManager.PlayNewGame");
        for (int i = 0; i < 5; i++)
        {
            // Five scoring calls reach the level-up, which drops the time scale to 0.2 and shows
            // the banner for the next level.
            LevelManager.Instance.AddToScoreAndDisplayValue(ScoreIceType.Normal, 0, Vector3.zero, false);
        }
        Assert.Equal(0.2f, Time.timeScale);
        Assert.Equal("Level 6!", LevelManager.Instance.LevelUpText.text);

        // At 0.4 seconds the level still reads 5. After another 0.2 the slow motion is over, the
        // level reads 6 and the next-level counter restarts at 0.
        Host.Play(0.4);
        Assert.Equal("5", LevelManager.Instance.CurrentLevelText.text);
        Host.Play(0.2);

        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("6", LevelManager.Instance.CurrentLevelText.text);
        Assert.Equal("0", LevelManager.Instance.NextLevelText.text);
    }
}
