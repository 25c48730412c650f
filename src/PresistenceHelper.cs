/*
 * Saves and loads a PlayerInfo as a file under the app's persistent data folder. The normal path
 * serializes the profile to compact JSON, passes it through EncryptionHelper with the stored key
 * and writes the bytes; reading reverses those steps. A plain-text pair of methods writes and
 * reads the JSON beside it with a ".txt" suffix. Delete removes the encrypted file.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
public class PresistenceHelper
{
    //since only we are dealing with the game. This doesnt need to be to strong and need to be readable
    private readonly string _key = "<encryption-key>";
    private readonly string _path;
    private string _filename = "player.dat";

    public PresistenceHelper(string filename){
        this._filename = filename;
        // Example: with the default name this becomes persistentDataPath + "/player.dat".
        _path = string.Format("{0}/{1}", Application.persistentDataPath, filename);
    }
    /// <summary>
    /// Chains to the named constructor so that _path is always built.
    /// </summary>
    public PresistenceHelper():this("player.dat")
    {


    }

    /// <summary>
    /// Saves player info to disk
    /// </summary>
    /// <param name="playerInfo"></param>
    public void SavePlayer(PlayerInfo playerInfo)
    {
        var setting = new JsonSerializerSettings();
        setting.Formatting = Formatting.None;
        // Null properties are left out of the JSON, so on reading they keep whatever the
        // deserializer's constructor set.
        setting.NullValueHandling = NullValueHandling.Ignore;
        
        var data = JsonConvert.SerializeObject(playerInfo, setting);
        
        var stream = EncryptionHelper.EncryptWithHash(data, _key);
        // Overwrites any earlier save in a single write.
        File.WriteAllBytes(_path, stream);
    }

    /// <summary>
    /// Saves Player data as a plain json data. Not gonna implement in production
    /// </summary>
    /// <param name="playerInfo"></param>
    public void SavePlayerPlainText(PlayerInfo playerInfo)
    {
        var setting = new JsonSerializerSettings();
        setting.Formatting = Formatting.None;
        setting.NullValueHandling = NullValueHandling.Ignore;

        var data = JsonConvert.SerializeObject(playerInfo, setting);
        
        // Example: the default file gives ".../player.dat.txt", kept apart from the encrypted
        // save.
        File.WriteAllText(_path + ".txt", data);
    }



    public PlayerInfo ReadPlayer()
    {
        // A missing file yields null rather than a new PlayerInfo, so callers must create the
        // starting profile themselves.
        if (!File.Exists(_path))
        {
            return null;
        }
        var data = File.ReadAllBytes(_path);
        // Failures in decryption or deserialization are not caught here and reach the caller.
        var json = EncryptionHelper.DecryptNVerify(data, _key);
        var player = JsonConvert.DeserializeObject<PlayerInfo>(json);
        return player;
    }

    public PlayerInfo ReadPlayerPlainText()
    {
        var filename = _path + ".txt";

        if (!File.Exists(filename))
        {
            return null;
        }

        var data = File.ReadAllText(filename);
        var player = JsonConvert.DeserializeObject<PlayerInfo>(data);
        return player;

    }


    public void Delete()
    {
        // Only the encrypted file is removed; any ".txt" copy stays.
        if ( File.Exists(_path))
        {
            File.Delete(_path);
        }
    }
}
