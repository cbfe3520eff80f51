/*
 * Plays one scripted game on the scene through to game over, printing each round's state. Each
 * round aims with a drag, hits the weakest block once per ball, takes a pickup if one exists, ends
 * the volley by recalling the balls in round 2 or by fast-forward otherwise, and then lands every
 * ball.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: loads the scene and plays one whole game, round after round until game over, as a
/// person and the engine would.
/// </summary>
public static class Program
{
    public static void Main()
    {
        GameScene scene = GameScene.Load();
        // Half a second of frames lets each Start run, which spawns the first row before the first
        // launch.
        scene.Run(0.5f);

        for (int round = 1; !scene.blockManager.isGameover; round++)
        {
            Console.WriteLine($"Round {round}: balls {scene.ballManager.numBallsText.text}, score {scene.gameManager.scoreText.text}");
            scene.blockManager.printArr();

            // Dragging down and to one side aims the volley up and to the other.
            Ball[] balls = scene.Launch(new Vector3(0f, 0f), new Vector3(round % 3 - 1, -3f));
            foreach (Ball ball in balls)
            {
                // Blocks are searched again for each ball, so the same weakest block can take
                // several hits.
                Block block = UnityEngine.Object.FindObjectsOfType<Block>().OrderBy(b => b.health).FirstOrDefault();
                if (block != null)
                {
                    float health = block.health;
                    scene.Hit(block.gameObject, ball);
                    Console.WriteLine(block.health > 0 ? $"  block hit: {health} -> {block.health}" : $"  block of {block.healthCapacity} breaks: score {scene.gameManager.scoreText.text}");
                }
            }
            ExtraBallPickup pickup = UnityEngine.Object.FindObjectsOfType<ExtraBallPickup>().FirstOrDefault();
            if (pickup != null)
            {
                scene.TakePickup(pickup, balls[0]);
                Console.WriteLine("  a ball takes a pickup");
            }

            if (round == 2)
            {
                scene.ballManager.BallsDown();
                Console.WriteLine("  balls down");
            }
            else
            {
                // Frames run until the button is shown, so FastForward is only called once the
                // game offers it.
                while (!scene.gameManager.fastForwardButton.activeSelf)
                {
                    scene.Frame();
                }
                scene.ballManager.FastForward();
                Console.WriteLine("  fast forward");
            }

            scene.EndRound(balls);
        }

        GameoverScreen screen = scene.gameManager.gameoverScreen.GetComponent<GameoverScreen>();
        Console.WriteLine($"Game over: balls {scene.ballManager.numBallsText.text}, score {screen.scoreText.text}, high score {screen.highscoreText.text}");
        scene.blockManager.printArr();
    }
}
