/*
 * Checks the player save file: a round trip through PresistenceHelper returns the same data, the
 * bytes on disk hide the field names, and an altered or short file reads back as null.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveFileTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty save folder.
    /// </summary>
    public SaveFileTests()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid());
    }

    [Fact]
    public void SavedPlayerIsReadBackEqualAndNotInPlainText()
    {
        var player = new PlayerInfo(true) { HighScore = 412, ResearcherCount = 37, CurrentShip = 2 };
        player.Achievements[3].CurrentAmount = 250;
        player.Achievements[0].IsCompleted = true;
        var helper = new PresistenceHelper();

        helper.SavePlayer(player);

        // Comparing the serialized forms checks that every serialized field survives the round
        // trip.
        Assert.Equal(JsonConvert.SerializeObject(player), JsonConvert.SerializeObject(helper.ReadPlayer()));
        string onDisk = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "player.dat")));
        Assert.DoesNotContain("HighScore", onDisk);
        Assert.DoesNotContain("ACHIEVEMENT_ID", onDisk);
    }

    [Fact]
    public void FileWithOneByteChangedIsRefused()
    {
        var helper = new PresistenceHelper();
        helper.SavePlayer(new PlayerInfo(true) { HighScore = 99 });
        string path = Path.Combine(Application.persistentDataPath, "player.dat");
        byte[] data = File.ReadAllBytes(path);

        // The low bit of every seventh byte is flipped in turn, each time on a fresh copy of the
        // saved bytes, so only one byte differs per read.
        for (int i = 0; i < data.Length; i += 7)
        {
            byte[] tampered = (byte[])data.Clone();
            tampered[i] ^= 1;
            File.WriteAllBytes(path, tampered);
            Assert.Null(helper.ReadPlayer());
        }
    }

    [Fact]
    public void FileCutShortIsRefused()
    {
        // A 20-byte file, too short for a full save, must give null and not an exception.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "player.dat"), new byte[20]);

        Assert.Null(new PresistenceHelper().ReadPlayer());
    }
}
