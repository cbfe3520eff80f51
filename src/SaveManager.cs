using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Keeps PlayerSaveData in one file under Application.persistentDataPath, so the high score lasts
/// from one run to the next.
/// </summary>
public static class SaveManager
{
    static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

    static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "playerData.json"); }
    }

    // With no file yet, both values are 0.
    public static PlayerSaveData Load()
    {
        if (!File.Exists(SavePath))
        {
            return new PlayerSaveData();
        }
        return JsonSerializer.Deserialize<PlayerSaveData>(File.ReadAllText(SavePath), jsonOptions);
    }

    public static void Save(bool isHighscore, int value)
    {
        PlayerSaveData playerData = Load();

        if (isHighscore)
        {
            playerData.highscore = value;
        }
        else
        {
            playerData.score = value;
        }
        File.WriteAllText(SavePath, JsonSerializer.Serialize(playerData, jsonOptions));
    }
}
