/*
 * Runs one volley of balls. LaunchBalls spawns numBalls balls one by one from the launch point,
 * and each ball reports its landing through RegisterFloorHit until CheckAllBallsHitFloor sees
 * every one down. Pickups add to ballsToBeAdded rather than numBalls, so the count being compared
 * stays fixed mid-volley until UpdateNumBallsDisplay folds it in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallManager : MonoBehaviour
{
    public int numBalls;
    public GameObject ballLaunchPoint;
    public float launchInterval;
    public float forceMagnitude;
    public GameObject ballPrefab;

    int numFloorHits; //Reset to 0
    int ballsToBeAdded;

    public TextMesh numBallsText;

    bool isLaunchingBalls;

    ArrayList balls;

    public GameManager gameManager;

    public Coroutine routine;
    // Use this for initialization

    private void Awake()
    {
        numBalls = 1;
    }
    void Start ()
    {
        balls = new ArrayList();

        UpdateNumBallsDisplay();

        isLaunchingBalls = false;
        
    }

    // Update is called once per frame
    void Update () {
    }

    IEnumerator LaunchRoutine(Vector3 launchDirection)
    {
        isLaunchingBalls = true;
        numFloorHits = 0;
        for (int i = 0; i < numBalls; i++)
        {
            GameObject ball = Instantiate(ballPrefab, ballLaunchPoint.transform.position, Quaternion.identity);
            ball.GetComponent<Ball>().ballManager = GetComponent<BallManager>();

            // The force is negated, so balls travel opposite to launchDirection; Normalize keeps
            // the push independent of launchDirection's length.
            ball.GetComponent<Rigidbody2D>().AddForce(Vector3.Normalize(launchDirection) * -forceMagnitude);
            balls.Add(ball);
            yield return new WaitForSeconds(launchInterval);
        }

        // The handle is kept in the public routine field; the coroutine starts only after the last
        // ball has been launched.
        routine = StartCoroutine(gameManager.ShowFastForwardButton());

        isLaunchingBalls = false;
    }
    public void LaunchBalls(Vector3 launchDirection)
    {
        StartCoroutine(LaunchRoutine(launchDirection));
    }

    public void RegisterFloorHit(GameObject ball)
    {
        numFloorHits++;
        
        // Only landings after the whole volley has left move the launch point, and each later
        // landing overwrites it, so the last ball to land sets where the next volley starts.
        if (!isLaunchingBalls)
        {
            ballLaunchPoint.transform.position = new Vector3(ball.transform.position.x, ballLaunchPoint.transform.position.y, ballLaunchPoint.transform.position.z);
        }
        balls.Remove(ball);
    }

    public bool CheckAllBallsHitFloor()
    {
        return numBalls == numFloorHits;
    }

    public void UpdateNumBallsDisplay()
    {
        numBalls += ballsToBeAdded;
        ballsToBeAdded = 0;
        numBallsText.text = "x" + numBalls;
    }

    public void IncreaseNumBalls(int num)
    {
        ballsToBeAdded += num;
    }

    public void FastForward()
    {
        foreach(GameObject i in balls)
        {
            // Each call multiplies the current velocity, so two calls give 16 times the speed.
            i.GetComponent<Rigidbody2D>().velocity = 4 * i.GetComponent<Rigidbody2D>().velocity;
        }
    }

    public void BallsDown()
    {
        foreach (GameObject i in balls)
        {
            i.layer = LayerMask.NameToLayer("CantHitBlock");
            i.GetComponent<Rigidbody2D>().velocity = new Vector3(0, 0);
            i.GetComponent<Rigidbody2D>().AddForce(Vector3.Normalize(new Vector2(0,1)) * -forceMagnitude);
        }
    }
}
