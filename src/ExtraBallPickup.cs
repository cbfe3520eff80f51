/*
 * A pulsing pickup that lives as a child of a grid object. When a ball touches it, it queues extra
 * balls on that ball's BallManager, clears its grid cell and explodes. When it touches the floor,
 * it is removed without reward. Either way the parent object is taken out of BlockManager and
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExtraBallPickup : MonoBehaviour {

    public float deflectionAmount;
    float startTime;

    public float speed; //Total fraction of the Distance to cover/s

    public int numBallsToAdd;
    public TextMesh pickupLabel;
    public BlockManager blockManager;

    public GameObject pickupExplosion;
    bool isDestroyed; //Set by SelfDestruct, so a second contact in the same step changes nothing

    // Use this for initialization
    void Start () {

        pickupLabel.text = "+" + numBallsToAdd;
        // Shrinking by deflectionAmount first makes the pulse run between the original size minus
        // and plus that amount: scale 1 with 0.1 pulses between 0.9 and 1.1.
        transform.localScale = new Vector3(transform.localScale.x - deflectionAmount, transform.localScale.y - deflectionAmount, 1);

        StartCoroutine(PlayAnimation());
	}
	
	// Update is called once per frame
	void Update () {

    }

    IEnumerator PlayAnimation()
    {
        startTime = Time.time;
        Vector3 startScale = transform.localScale;
        Vector3 endScale = new Vector3(transform.localScale.x + 2 * deflectionAmount, transform.localScale.y + 2 * deflectionAmount, 1);

        float journeyLength = Vector3.Distance(startScale, endScale);

        while (true)
        {
            float distCovered = (Time.time - startTime) * speed;
            float fracJourney = distCovered / journeyLength;

            transform.localScale = Vector3.Lerp(startScale, endScale, fracJourney);

            // At each end the two targets swap and the clock restarts, so the scale ping-pongs
            // until the object is destroyed.
            if (fracJourney >= 1)
            {
                Vector3 swap = startScale;
                startScale = endScale;
                endScale = swap;

                startTime = Time.time;
            }
            yield return null;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (isDestroyed)
        {
            return;
        }

        if (collision.GetComponent<Collider2D>().CompareTag("Ball")) 
        {
            //Increase num of balls
            collision.GetComponent<Ball>().ballManager.IncreaseNumBalls(numBallsToAdd);
            // The added balls wait in ballsToBeAdded, so the current volley's landing count is
            // unaffected.
            blockManager.RegisterDamageToBlock(transform.parent.gameObject);

            GameObject explosion = Instantiate(pickupExplosion, this.transform.position, Quaternion.identity);

            Destroy(explosion, 3f);

            SelfDestruct();
        }
        else if (collision.GetComponent<Collider2D>().CompareTag("Floor"))
        {
            SelfDestruct();
        }
    }

    public void SelfDestruct()
    {
        isDestroyed = true;
        blockManager.RemoveBlockFromArrayList(transform.parent.gameObject);
        // Destroying the parent removes this child with it.
        Destroy(transform.parent.gameObject);
    }
}
