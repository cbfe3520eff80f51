/*
 * Builds a playable scene of game objects and their settings, then drives it from outside with
 * frames, simulated touches and contacts sent as messages. Load must run first, because every
 * other method reads the managers and the floor it stores. Load keeps prefabs and scene objects
 * inactive while their fields are set, then activates only the scene objects, so each Awake sees
 * finished values. Frame wraps the engine frame with a floor check for pickups. Drag, Launch, Hit,
 * TakePickup, Land and EndRound are built from Frame and from messages, with no physics involved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds what the editor's scene holds, with its inspector values, and does the engine's part
/// that the stand-in leaves to the host: frames, touches and contacts.
/// </summary>
public class GameScene
{
    public GameManager gameManager;
    public BlockManager blockManager;
    public BallManager ballManager;
    public AdvertManager advertManager;
    /// <summary>
    /// Frame and Land read this collider's y position, and its object carries the "Floor" tag that
    /// Ball checks on contact.
    /// </summary>
    public Collider2D floor;

    /// <summary>
    /// With the floor at y -4, a pickup gets its floor contact once its centre drops below y -3.6.
    /// </summary>
    const float pickupHalfHeight = 0.4f; //A pickup's trigger meets the floor this far above its centre

    public static GameScene Load()
    {
        // Empties the engine's lists and resets time to zero, so each Load starts a fresh scene.
        Engine.NewScene();
        var scene = new GameScene();

        // Prefabs: built inactive, so only their copies run.
        GameObject explosion = Inactive("Explosion");
        explosion.AddComponent<ParticleSystem>();

        GameObject blockPrefab = Inactive("Block");
        blockPrefab.AddComponent<SpriteRenderer>();
        blockPrefab.AddComponent<AudioSource>();
        blockPrefab.AddComponent<Rigidbody2D>();
        Child("Health", blockPrefab).AddComponent<TextMesh>();
        Block block = blockPrefab.AddComponent<Block>();
        // The explosion lies outside the block prefab's hierarchy, so each copy made by
        // Instantiate keeps pointing at this one shared, inactive explosion.
        block.blockExplosion = explosion;
        block.blockHitSoundEffect = new AudioClip();

        GameObject pickupPrefab = Inactive("ExtraBallPickup");
        pickupPrefab.AddComponent<Rigidbody2D>();
        GameObject pickupChild = Child("Pickup", pickupPrefab);
        pickupChild.AddComponent<Collider2D>();
        // The pickup script sits on the child, so Frame finds components whose gameObject is this
        // child; messages go to it, and its position follows the parent's.
        ExtraBallPickup pickup = pickupChild.AddComponent<ExtraBallPickup>();
        pickup.pickupLabel = pickupChild.AddComponent<TextMesh>();
        pickup.deflectionAmount = 0.1f;
        pickup.speed = 1f;
        pickup.numBallsToAdd = 1;
        pickup.pickupExplosion = explosion;

        GameObject ballPrefab = Inactive("Ball", "Ball");
        ballPrefab.AddComponent<Rigidbody2D>();
        ballPrefab.AddComponent<Collider2D>();
        ballPrefab.AddComponent<Ball>();

        // Scene objects: inactive until their values are in place, as the engine loads them.
        var sceneObjects = new List<GameObject>();
        // Collects each scene object so that the loop at the end can activate them all after every
        // field is set.
        GameObject Add(string name, string tag = "Untagged")
        {
            GameObject gameObject = Inactive(name, tag);
            sceneObjects.Add(gameObject);
            return gameObject;
        }

        GameObject floorObject = Add("Floor", "Floor");
        floorObject.transform.position = new Vector3(0f, -4f);
        scene.floor = floorObject.AddComponent<Collider2D>();

        GameObject starSystem = Add("StarSystem");
        starSystem.AddComponent<ParticleSystem>();

        scene.blockManager = Add("BlockManager").AddComponent<BlockManager>();
        scene.blockManager.numBlocks_X = 7;
        scene.blockManager.numBlocks_Y = 9;
        scene.blockManager.gapBetweenBlocks = 0.1f;
        scene.blockManager.blockPrefab = blockPrefab;
        scene.blockManager.extraBallPickupPrefab = pickupPrefab;
        scene.blockManager.spawnDelay = 0.1f;
        scene.blockManager.pushdownAnimationSpeed = 4f;
        scene.blockManager.starSystem = starSystem;

        GameObject ballManagerObject = Add("BallManager");
        scene.ballManager = ballManagerObject.AddComponent<BallManager>();
        scene.ballManager.ballLaunchPoint = Add("BallLaunchPoint");
        // This is 0.2 above the floor at y -4.
        scene.ballManager.ballLaunchPoint.transform.position = new Vector3(0f, -3.8f);
        scene.ballManager.numBallsText = Child("NumBalls", ballManagerObject).AddComponent<TextMesh>();
        scene.ballManager.launchInterval = 0.1f;
        scene.ballManager.forceMagnitude = 10f;
        scene.ballManager.ballPrefab = ballPrefab;

        // Made with Inactive rather than Add, so the activation loop leaves it hidden until
        // something sets it active, as GameManager does at game over.
        GameObject gameoverScreen = Inactive("GameoverScreen");
        GameoverScreen screen = gameoverScreen.AddComponent<GameoverScreen>();
        screen.scoreText = Child("Score", gameoverScreen).AddComponent<Text>();
        screen.highscoreText = Child("Highscore", gameoverScreen).AddComponent<Text>();

        scene.gameManager = Add("GameManager", "GameManager").AddComponent<GameManager>();
        scene.gameManager.blockManager = scene.blockManager;
        scene.gameManager.ballManager = scene.ballManager;
        scene.gameManager.scoreText = Add("Score").AddComponent<Text>();
        // Also left inactive; GameManager's ShowFastForwardButton turns it on after
        // fastForwardDelay, and Program waits for that.
        scene.gameManager.fastForwardButton = Inactive("FastForwardButton");
        scene.gameManager.fastForwardDelay = 1f;
        scene.gameManager.gameoverScreen = gameoverScreen;
        scene.ballManager.gameManager = scene.gameManager;

        scene.advertManager = Add("AdvertManager").AddComponent<AdvertManager>();

        // Activation runs Awake in the order the objects were added, children together with their
        // parents; Start and Update wait for the first Frame.
        foreach (GameObject gameObject in sceneObjects)
        {
            gameObject.SetActive(true);
        }
        return scene;
    }

    /// <summary>
    /// A new object starts active, so switching it off before any component is added keeps
    /// AddComponent from calling Awake early.
    /// </summary>
    static GameObject Inactive(string name, string tag = "Untagged")
    {
        var gameObject = new GameObject(name) { tag = tag };
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// The child itself stays active, so it becomes live exactly when its parent does.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>One frame; a pickup pushed down onto the floor gets its trigger contact.</summary>
    public void Frame()
    {
        Engine.Frame();
        foreach (ExtraBallPickup pickup in UnityEngine.Object.FindObjectsOfType<ExtraBallPickup>())
        {
            // With the floor at -4, a pickup at y -3.7 gives -4.1 < -4 and gets the trigger, while
            // one at -3.5 gives -3.9 and does not.
            if (pickup.transform.position.y - pickupHalfHeight < floor.transform.position.y)
            {
                pickup.gameObject.SendMessage("OnTriggerEnter2D", floor);
            }
        }
    }

    public void Run(float seconds)
    {
        // At 0.02 seconds a frame, Run(1f) takes about 50 frames, and the last frame may pass end
        // slightly.
        float end = Time.time + seconds;
        while (Time.time < end)
        {
            Frame();
        }
    }

    /// <summary>A touch pressed at one point and released at another, a frame each.</summary>
    public void Drag(Vector3 from, Vector3 to)
    {
        // Input flags are cleared at the end of each engine frame, so press and release need
        // separate frames: GameManager records the press in the first and launches on release in
        // the second, aiming by to minus from.
        Input.Press(from);
        Frame();
        Input.Release(to);
        Frame();
    }

    /// <summary>A drag, then frames until the whole volley has left the launch point.</summary>
    public Ball[] Launch(Vector3 from, Vector3 to)
    {
        Drag(from, to);
        Ball[] balls;
        // Only live Ball components are counted, so the inactive prefab is never included.
        while ((balls = UnityEngine.Object.FindObjectsOfType<Ball>()).Length < ballManager.numBalls)
        {
            Frame();
        }
        return balls;
    }

    public void Hit(GameObject target, Ball ball)
    {
        // Stands in for a physics contact: every behaviour on the target receives
        // OnCollisionEnter2D with the ball's collider, and nothing moves.
        target.SendMessage("OnCollisionEnter2D", new Collision2D(ball.GetComponent<Collider2D>()));
    }

    public void TakePickup(ExtraBallPickup pickup, Ball ball)
    {
        pickup.gameObject.SendMessage("OnTriggerEnter2D", ball.GetComponent<Collider2D>());
    }

    /// <summary>The ball comes down onto the floor straight below where it is, inside the box.</summary>
    public void Land(Ball ball)
    {
        // A ball at x 4.2 is placed at (2.9, -4) before the floor contact, which Ball answers by
        // reporting to its manager and destroying itself.
        ball.transform.position = new Vector3(Math.Clamp(ball.transform.position.x, -2.9f, 2.9f), floor.transform.position.y);
        ball.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(floor));
    }

    /// <summary>Every ball lands, then a second passes for the next row to push in.</summary>
    public void EndRound(Ball[] balls)
    {
        foreach (Ball ball in balls)
        {
            Land(ball);
        }
        // Lets GameManager see in its next Update that every ball is down and spawn the next row,
        // and gives that row time to move in.
        Run(1f);
    }
}
