using UnityEngine;

public class Ball : MonoBehaviour {

    public BallManager ballManager;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Landing on the floor ends this ball's part in the volley.
        if (collision.collider.CompareTag("Floor"))
        {
            ballManager.RegisterFloorHit(gameObject);
            Destroy(gameObject);
        }
    }
}
