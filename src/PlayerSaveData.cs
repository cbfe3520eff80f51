/// <summary>
/// What SaveManager keeps between runs: the last game's score and the best one.
/// </summary>
[System.Serializable]
public class PlayerSaveData
{
    public int score;
    public int highscore;
}
