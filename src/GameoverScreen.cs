/*
 * Shows the saved score and best score, then passes the higher of the two to SaveManager.Save.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameoverScreen : MonoBehaviour {

    public Text scoreText;
    public Text highscoreText;

	// Use this for initialization
	void Start () {

        PlayerSaveData playerData = SaveManager.Load();

        int currentScore = playerData.score;
        int highScore = playerData.highscore;

        // The best score is shown before the comparison, so a new record appears beside the older
        // best.
        scoreText.text = "" + currentScore;
        highscoreText.text = "" + highScore;

        if(currentScore > highScore)
        {
            highScore = currentScore;
        }
        SaveManager.Save(true, highScore);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
