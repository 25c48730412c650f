using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helpers: a launch on a fresh data folder, and the ship's surroundings.
/// </summary>
public static class Play
{
    public static StringWriter Output;

    /// <summary>
    /// Launches the start's scene on a new data folder, holding the given saved player if any, and
    /// records what the game prints.
    /// </summary>
    public static void Launch(PlayerInfo saved = null)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());
        if (saved != null)
        {
            new PresistenceHelper().SavePlayer(saved);
        }
        Relaunch();
    }

    /// <summary>
    /// Launches again on the same data folder, as the next run of the game.
    /// </summary>
    public static void Relaunch()
    {
        // A new run of the game starts with no store connection.
        UnityEngine.Object.FindObjectOfType<Purchaser>()?.UnRegister();
        Output = new StringWriter();
        Console.SetOut(Output);
        Host.Launch();
    }

    public static ShipController Ship => UnityEngine.Object.FindObjectOfType<ShipController>();

    public static IceSheetController[] Sheets => UnityEngine.Object.FindObjectsOfType<IceSheetController>();

    /// <summary>
    /// Drops a new sheet of the given kind onto the ship, as the column would bring it.
    /// </summary>
    public static IceSheetController SheetOnShip(bool breakable)
    {
        var sheet = UnityEngine.Object.Instantiate(LevelManager.Instance._mainIcePrebfabs[2]).GetComponent<IceSheetController>();
        sheet.InitializeObstacle(breakable);
        sheet.transform.position = Ship.transform.position;
        return sheet;
    }

    /// <summary>
    /// Drops an iceberg onto the ship, set up as LevelManager sets up the ones it spawns.
    /// </summary>
    public static IcebergController IcebergOnShip(bool breakable, IceInfo iceInfo)
    {
        var iceberg = UnityEngine.Object.Instantiate(LevelManager.Instance._icebergPrefab).GetComponent<IcebergController>();
        iceberg.InitializeObstacle(breakable, iceInfo);
        iceberg.transform.position = Ship.transform.position;
        return iceberg;
    }

    /// <summary>
    /// Plays until a tap now would carry the ship across the column wholly within one sheet that
    /// matches, taps, and returns that sheet.
    /// </summary>
    public static IceSheetController TapInto(Func<IceSheetController, bool> matches)
    {
        for (int frame = 0; frame < 1200; frame++)
        {
            float y = Ship.transform.position.y;
            // The ship reaches the column about 0.33 s after the tap and leaves it 0.2 s later; the
            // column meanwhile comes down past it at 3.2 units a second. The ship's box is 0.5 high.
            var sheet = Sheets.FirstOrDefault(s => matches(s)
                && y + 0.75f > s.transform.position.y - s.GetHeight() / 2 + 0.1f
                && y + 0.25f + 1.75f < s.transform.position.y + s.GetHeight() / 2 - 0.1f);
            if (sheet != null)
            {
                Host.Execute("tap");
                return sheet;
            }
            Host.Play(0);
        }
        throw new InvalidOperationException("No such sheet came by");
    }
}
