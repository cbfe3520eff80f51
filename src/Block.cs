/*
 * A breakable block. Each ball contact lowers health by one, tints the sprite, updates the label
 * and reports the new health to BlockManager. At zero health the block explodes and removes itself
 * from the manager's list and grid.
 */
using UnityEngine;

public class Block : MonoBehaviour
{
    public float health;
    public float healthCapacity;
    TextMesh text;
    public GameObject blockExplosion;
    AudioSource soundPlayer;
    public AudioClip blockHitSoundEffect;
    SpriteRenderer spriteRenderer;
    public Color endColor;
    public Color intialColor;
    public BlockManager blockManager;

	// Use this for initialization
	void Awake ()
    {
        text = GetComponentInChildren<TextMesh>();
        soundPlayer = GetComponent<AudioSource>();
        
        soundPlayer.clip = blockHitSoundEffect;

        spriteRenderer = GetComponent<SpriteRenderer>();

        // A random colour shown at fixed saturation 200/255. BlockManager sets the material colour
        // and endColor right after Instantiate, which follows this Awake, so for blocks it spawns
        // its values replace these.
        intialColor = new Color(Random.value, Random.value, Random.value);

        float H, S, V;
        Color.RGBToHSV(intialColor, out H, out S, out V); //Converting to HSV
        S = 200f/255f; //Changing Saturation
        spriteRenderer.material.color = Color.HSVToRGB(H, S, V); //Converting back to RGB

        float H1, S1, V1;
        Color.RGBToHSV(intialColor, out H1, out S1, out V1);
        endColor = Color.HSVToRGB(H1, S1, V1);
    }

    // Use this for initialization
    void Start ()
    {
        UpdateText();
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // A block already at 0 waits for Destroy; a second contact in the same step changes nothing.
        if (collision.collider.CompareTag("Ball") && health > 0)
        {
            // The sound plays only when this hit leaves at least one health, so the destroying hit
            // is silent.
            if (health > 1)
                soundPlayer.Play();

            health--;

            // The blend weight is the remaining fraction: a block with capacity 4 hit down to 3
            // moves its colour 75% of the way to endColor.
            spriteRenderer.material.color = Color.Lerp(spriteRenderer.material.color, endColor, health / healthCapacity);

            blockManager.RegisterDamageToBlock(this.gameObject);
            
            UpdateText();

            if (health <= 0)
            {
                SelfDestruct();
            }
        }
    }

    void UpdateText()
    {
        if (health > 0)
        {
            text.text = "" + health;
        }
        else
        {
            text.text = "";
        }
    }

    public void SelfDestruct()
    {
        GameObject explosion = Instantiate(blockExplosion, this.transform.position, Quaternion.identity);

        var ps = explosion.GetComponent<ParticleSystem>();

        var main = ps.main;
        main.startColor = endColor;

        Destroy(explosion, 3f);
        // The block is removed from the manager before Destroy, since that call reads this block's
        // position, healthCapacity and colour.
        blockManager.RemoveBlockFromArrayList(this.gameObject);
        Destroy(this.gameObject);
    }

    public void SetHealth(int healthAmount)
    {
        health = healthAmount;
        healthCapacity = healthAmount;
        
        UpdateText();
    }
}
