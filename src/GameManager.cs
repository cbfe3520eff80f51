using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the rounds: a drag aims and launches the volley, and once every ball has landed the next
/// level's row comes in, until a block reaches the last row.
/// </summary>
public class GameManager : MonoBehaviour {

    public BlockManager blockManager;
    public BallManager ballManager;

    public Text scoreText;
    public GameObject fastForwardButton;
    public float fastForwardDelay; //Time after the volley has left before the button shows
    public GameObject gameoverScreen;

    int level;
    int score;
    bool isVolleyInPlay;
    Vector3 pressPosition;

	// Use this for initialization
	void Start () {
        level = 1;
        score = 0;
        scoreText.text = "" + score;

        blockManager.SpawnTopRowBlocks(level);
	}

	// Update is called once per frame
	void Update () {

        if (blockManager.isGameover)
        {
            return;
        }

        if (!isVolleyInPlay)
        {
            if (Input.GetMouseButtonDown(0))
            {
                pressPosition = Input.mousePosition;
            }
            if (Input.GetMouseButtonUp(0))
            {
                // The balls fly opposite to the drag.
                ballManager.LaunchBalls(Input.mousePosition - pressPosition);
                isVolleyInPlay = true;
            }
        }
        else if (ballManager.CheckAllBallsHitFloor())
        {
            isVolleyInPlay = false;

            ballManager.StopCoroutine(ballManager.routine);
            fastForwardButton.SetActive(false);

            level++;
            blockManager.SpawnTopRowBlocks(level);
            ballManager.UpdateNumBallsDisplay();

            if (blockManager.isGameover)
            {
                SaveManager.Save(false, score);
                gameoverScreen.SetActive(true);
            }
        }
	}

    public IEnumerator ShowFastForwardButton()
    {
        yield return new WaitForSeconds(fastForwardDelay);
        fastForwardButton.SetActive(true);
    }

    public void AddToScore(int amount)
    {
        score += amount;
        scoreText.text = "" + score;
    }
}
