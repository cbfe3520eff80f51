/*
 * Holds the block field both as a grid of ints and as the live objects that mirror it. blockGrid
 * stores each cell's health, with 0 for empty and -1 for an extra-ball pickup, while blockArray
 * holds every spawned block and pickup object. SpawnTopRowBlocks fills row 0 with a new random
 * row, shifts the grid down one row and slides every object down one row pitch over several
 * frames. The game-over flag is raised if a block lands in the last row. Hits and removals map an
 * object's world position back to a grid cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockManager : MonoBehaviour {

    const int REGULAR_BLOCK = 1;
    const int EMPTY_BLOCK = 0;
    const int EXTRABALL_PICKUP = -1;

    public GameManager gameManager;
    public int[,] blockGrid; //block health, 0 = empty, -1 = extraBallBlock
    ArrayList blockArray; //Stores Block elements for destruction

    public int numBlocks_X;
    public int numBlocks_Y;
    public float gapBetweenBlocks;

    float blockLength_X;
    public float blockLength_Y;

    float remainingSpaceForBlocks_X;
    float remainingSpaceForBlocks_Y;

    float blockScale_X;
    float blockScale_Y;
    public GameObject blockPrefab;
    public GameObject extraBallPickupPrefab;

    float pushdownAnimationStartTime;
    public float spawnDelay; //Time to delay spawn;

    public float pushdownAnimationSpeed; //Total fraction of the Distance to cover/s

    public bool isGameover = false;

    public GameObject starSystem;

    /// <summary>
    /// The playfield is a fixed 6 by 8 box whose top-left corner is at (-3, 4); all block positions
    /// and grid lookups derive from these values.
    /// </summary>
    float topLeftXCoord = -3f;
    float topLeftYCoord = 4f;
    float boxWidth = 6f; //Hard coded
    float boxHeight = 8f; //Hard coded
    float defaultBlockLength = 10.25f; //Hard coded

    System.Random randomGenerator = new System.Random();

    private void Awake()
    {
        isGameover = false;
        // The grid is indexed [row, column] with row 0 at the top, sized from the inspector counts
        // before any spawn.
        blockGrid = new int[numBlocks_Y, numBlocks_X];
        blockArray = new ArrayList();
        CalculateValues();
    }

    // Use this for initialization
    void Start () {
        // The gameManager field is replaced by the object tagged GameManager, whatever was
        // assigned in the inspector.
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    }
	
	// Update is called once per frame
	void Update () {

	}

    /// <summary>
    /// Splits the box into equal cells after reserving one gap beside every block. With 6 columns
    /// and a gap of 0.1, 6 - 7*0.1 = 5.3 leaves 0.883 per block. Dividing by defaultBlockLength
    /// turns that world length into a localScale factor for the prefab.
    /// </summary>
    private void CalculateValues()
    {
        //Calculte width
        remainingSpaceForBlocks_X = boxWidth - (numBlocks_X + 1) * gapBetweenBlocks;
        blockLength_X = remainingSpaceForBlocks_X / numBlocks_X;
        blockScale_X = blockLength_X / defaultBlockLength;

        //Calculate height
        remainingSpaceForBlocks_Y = boxHeight - (numBlocks_Y + 1) * gapBetweenBlocks;
        blockLength_Y = remainingSpaceForBlocks_Y / numBlocks_Y;
        blockScale_Y = blockLength_Y / defaultBlockLength;
    }

    public void SpawnAllBlocks() {

        for(int j = 0; j < numBlocks_Y; j++)
        {
            // The cell centre is the top edge minus the first gap, half a block, and j whole
            // pitches of gap plus block.
            float blockCoord_Y = topLeftYCoord - gapBetweenBlocks - blockLength_Y / 2 - j * ( gapBetweenBlocks + blockLength_Y);
            Color RandomColor = new Color(Random.value, Random.value, Random.value);

            float H1, S1, V1; //Converting to HSV
            Color.RGBToHSV(RandomColor, out H1, out S1, out V1);
            S1 = 200f/255f;
            // Each row gets one colour at saturation 200/255, shared by all its blocks; endColor
            // is that same colour converted back from HSV.
            RandomColor = Color.HSVToRGB(H1, S1, V1);

            float H2, S2, V2;
            Color.RGBToHSV(RandomColor, out H2, out S2, out V2); //Converting to HSV
            Color endColor = Color.HSVToRGB(H2, S2, V2);

            for (int i = 0; i < numBlocks_X; i++)
            {
                float blockCoord_X = topLeftXCoord + gapBetweenBlocks + blockLength_X / 2 + i* (gapBetweenBlocks + blockLength_X);

                // Cell values decide what is built: 0 builds nothing, -1 a pickup, and anything
                // else a block with that value as its health.
                if(blockGrid[j,i] == EMPTY_BLOCK)
                {
                    continue;
                }
                else if (blockGrid[j, i] == EXTRABALL_PICKUP)
                {
                    GameObject pickupInstance = Instantiate(extraBallPickupPrefab, new Vector3(blockCoord_X, blockCoord_Y, 0), Quaternion.identity);
                    pickupInstance.GetComponentInChildren<ExtraBallPickup>().blockManager = GetComponent<BlockManager>();
                    blockArray.Add(pickupInstance);
                }
                else
                {
                    GameObject blockInstance = Instantiate(blockPrefab, new Vector3(blockCoord_X, blockCoord_Y, 0), Quaternion.identity);
                    blockInstance.transform.localScale = new Vector3(blockScale_X, blockScale_Y, 1);
                    SpriteRenderer spriteRenderer = blockInstance.GetComponent<SpriteRenderer>();
                    spriteRenderer.material.color = RandomColor;
                    Block block = blockInstance.GetComponent<Block>();

                    int health = blockGrid[j, i];
                    block.SetHealth(health);
                    block.blockManager = GetComponent<BlockManager>();
                    block.endColor = endColor;
                    blockArray.Add(blockInstance);
                }
              
            }
        }
    }

    public void SpawnTopRowBlocks(int level)
    {
        int j = 0;
        float blockCoord_Y = topLeftYCoord - gapBetweenBlocks - blockLength_Y / 2 - j * (gapBetweenBlocks + blockLength_Y);
        Color RandomColor = new Color(Random.value, Random.value, Random.value);

        float H1, S1, V1; //Converting to HSV
        Color.RGBToHSV(RandomColor, out H1, out S1, out V1);
        S1 = 200f / 255f;
        RandomColor = Color.HSVToRGB(H1, S1, V1);

        float H2, S2, V2;
        Color.RGBToHSV(RandomColor, out H2, out S2, out V2); //Converting to HSV
        Color endColor = Color.HSVToRGB(H2, S2, V2);


        // Exactly one column of each new row holds a pickup. Every other column is randomly empty
        // or a regular block, since Next(0, 2) yields only 0 or 1.
        int extraBallIndex = randomGenerator.Next(0, numBlocks_X);

        for (int i = 0; i < numBlocks_X; i++)
        {
            if (i != extraBallIndex)
            {
                blockGrid[j, i] = randomGenerator.Next(0, 2);
            }
            else
            {
                blockGrid[j,i] = EXTRABALL_PICKUP;
            }
            
            float blockCoord_X = topLeftXCoord + gapBetweenBlocks + blockLength_X / 2 + i * (gapBetweenBlocks + blockLength_X);

            if(blockGrid[j,i] == REGULAR_BLOCK)
            {
                GameObject blockInstance = Instantiate(blockPrefab, new Vector3(blockCoord_X, blockCoord_Y, 0), Quaternion.identity);
                blockInstance.transform.localScale = new Vector3(blockScale_X, blockScale_Y, 1);
                SpriteRenderer spriteRenderer = blockInstance.GetComponent<SpriteRenderer>();
                spriteRenderer.material.color = RandomColor;
                Block block = blockInstance.GetComponent<Block>();

                // Health is drawn from level - level/2 up to about 2.5 times level: at level 5,
                // Next(3, 13) gives 3 to 12. The cell then stores this health in place of the
                // REGULAR_BLOCK marker.
                int blockHealth = randomGenerator.Next(level-level/2, level*2 + level/2 + 1);
                block.SetHealth(blockHealth);
                block.blockManager = GetComponent<BlockManager>();
                block.endColor = endColor;
                blockArray.Add(blockInstance);
                blockGrid[j, i] = blockHealth;
            }
            else if(blockGrid[j,i] == EXTRABALL_PICKUP)
            {
                GameObject pickupInstance = Instantiate(extraBallPickupPrefab, new Vector3(blockCoord_X, blockCoord_Y, 0), Quaternion.identity);
                pickupInstance.GetComponentInChildren<ExtraBallPickup>().blockManager = GetComponent<BlockManager>();
                blockArray.Add(pickupInstance);
            }
           
        }

        // The new row is written into grid row 0 before the shift, so afterwards it sits in grid
        // row 1, matching the one-pitch slide the objects make.
        PlayPushdownAnimation();
    }

    /// <summary>
    /// Starts the visual slide and shifts the grid at once in the same call, so the grid is one row
    /// ahead of the objects until PushDown ends.
    /// </summary>
    private void PlayPushdownAnimation()
    {
        StartCoroutine(PushDown());
        // Rows are copied from the bottom up so each row takes the row above it before that row is
        // overwritten; row 0 is then cleared.
        for (int j = numBlocks_Y-1; j >=0; j--)
        {
            for (int i = 0; i < numBlocks_X; i++)
            {
                if(j == 0)
                {
                    blockGrid[j, i] = EMPTY_BLOCK;
                }
                else
                {
                    blockGrid[j, i] = blockGrid[j-1, i];
                }

                //Check last row
                if(j == numBlocks_Y -1 && blockGrid[j,i] != EMPTY_BLOCK && blockGrid[j,i] != EXTRABALL_PICKUP)
                {
                    HandleGameover();
                }
            }
        }
    }

    IEnumerator PushdownBlock(GameObject block)
    {

        block.layer = LayerMask.NameToLayer("CantHitBlock");


        Rigidbody2D rb = block.GetComponent<Rigidbody2D>();

        yield return new WaitForSeconds(spawnDelay);
        pushdownAnimationStartTime = Time.time;

        Vector3 startPosition = rb.position;
        Vector3 endPosition = new Vector3(rb.position.x, rb.position.y - (gapBetweenBlocks + blockLength_Y));

        float journeyLength = Vector3.Distance(startPosition, endPosition);
        
        float distCovered = (Time.time - pushdownAnimationStartTime) * pushdownAnimationSpeed;
        float fracJourney = distCovered / journeyLength;


        while (fracJourney <= 1)
        {
            if (rb != null)
            {
                rb.position = Vector3.Lerp(startPosition, endPosition, fracJourney);
            }
        
            distCovered = (Time.time - pushdownAnimationStartTime) * pushdownAnimationSpeed;
            fracJourney = distCovered / journeyLength;
            yield return null;
        }

        block.layer = LayerMask.NameToLayer("Block");

        yield return null;
    }

    IEnumerator PushDown()
    {
        float startT = Time.time;

        float distanceToBeCovered = gapBetweenBlocks + blockLength_Y;
        float distanceCovered = 0;

        while(distanceCovered < distanceToBeCovered)
        {
            // Each frame every object moves by speed times frame time, so the total can pass the
            // pitch. With a pitch of 1.0, speed 2 and 0.3-second frames, the loop stops at 1.2.
            float distanceMovedThisFrame = pushdownAnimationSpeed * Time.deltaTime;
            distanceCovered += distanceMovedThisFrame;

            foreach(GameObject i in blockArray)
            {
                // Objects sit on the CantHitBlock layer while moving and are put back on Block
                // once placed.
                i.layer = LayerMask.NameToLayer("CantHitBlock");

                Rigidbody2D rb = i.GetComponent<Rigidbody2D>();

                rb.position = new Vector2(rb.position.x, rb.position.y - distanceMovedThisFrame);
            }
            yield return null;
        }

        // The overshoot, 0.2 in that example, is added back so every object ends exactly one pitch
        // lower.
        float overstep = distanceCovered - distanceToBeCovered;

        //check for extra pushdown distance, 1-2 pixels probably, update to correct, also reset layer
        foreach (GameObject i in blockArray)
        {
            Rigidbody2D rb = i.GetComponent<Rigidbody2D>();

            rb.position = new Vector2(rb.position.x, rb.position.y + overstep);

            i.layer = LayerMask.NameToLayer("Block");
        }

        yield return null;
    }

    /// <summary>
    /// Finds the cell from the object's current position. It writes the block's remaining health
    /// there, truncated to int, or EMPTY_BLOCK when the object carries no Block.
    /// </summary>
    public void RegisterDamageToBlock(GameObject block)
    {
        Rigidbody2D rb = block.GetComponent<Rigidbody2D>();

        int xCoordinate = GetGridCoordinateFromX(rb.position.x);
        int yCoordinate = GetGridCoordinateFromY(rb.position.y);

        if(block.GetComponent<Block>() != null)
        {
            blockGrid[yCoordinate, xCoordinate] = (int)block.GetComponent<Block>().health;
        }
        else
        {
            blockGrid[yCoordinate, xCoordinate] = EMPTY_BLOCK;
        }
    }

    public void RemoveBlockFromArrayList(GameObject block)
    {
        // Only objects with a SpriteRenderer are scored, and they are read as Blocks. The score
        // gained is the block's starting health, and the star effect takes its current tint.
        if (block.GetComponent<SpriteRenderer>() != null) //Hacky
        {
            gameManager.AddToScore((int)block.GetComponent<Block>().healthCapacity);

            var ps = starSystem.GetComponent<ParticleSystem>();

            var main = ps.main;
            main.startColor = block.GetComponent<SpriteRenderer>().material.color;
        }


        Rigidbody2D rb = block.GetComponent<Rigidbody2D>();

        int xCoordinate = GetGridCoordinateFromX(rb.position.x);
        int yCoordinate = GetGridCoordinateFromY(rb.position.y);

        // Clearing the cell and dropping the object from blockArray keeps PushDown from moving it
        // afterwards.
        blockGrid[yCoordinate, xCoordinate] = EMPTY_BLOCK;
        blockArray.Remove(block);
    }

    /// <summary>
    /// Finds the column index by truncation. The box width, twice -topLeftXCoord, is split into
    /// equal columns, so with 6 columns each is 1 wide and x = 0.5 gives (0.5 + 3) / 1 = 3.5, which
    /// becomes column 3.
    /// </summary>
    int GetGridCoordinateFromX(float xCoord)
    {
        float xFromCorner = xCoord - topLeftXCoord;
        float blockWidthTotal = topLeftXCoord*-2 / numBlocks_X;

        int xCoordinate = (int) (xFromCorner / (blockWidthTotal));

        return xCoordinate;
    }

    /// <summary>
    /// Both terms are negative below the top edge, so the quotient is a positive row. With 8 rows
    /// each is -1 high, and y = 2.5 gives (2.5 - 4) / -1 = 1.5, which becomes row 1.
    /// </summary>
    int GetGridCoordinateFromY(float yCoord)
    {
        float yFromCorner = yCoord - topLeftYCoord;
        float blockHeightTotal = topLeftYCoord *-2 / numBlocks_Y;

        int yCoordinate = (int) (yFromCorner / (blockHeightTotal));

        return yCoordinate;
    }

    GameObject GetBlockFromCoord(float xCoord, float yCoord)
    {
        float x = xCoord * (blockLength_X + gapBetweenBlocks) + (blockLength_X / 2 + gapBetweenBlocks) + topLeftXCoord ;
        float y = topLeftYCoord - yCoord * (blockLength_Y + gapBetweenBlocks) - (blockLength_Y / 2 + gapBetweenBlocks);

        Vector2 targetPosCoord = new Vector2(x, y);
        float maxDistance = 0.01f; //Tolerance for floating point comparison
        foreach (GameObject i in blockArray)
        {
            Vector2 blockPosition = i.GetComponent<Rigidbody2D>().position;
            if(Vector2.Distance(blockPosition, -targetPosCoord) < maxDistance)
            {
                return i;
            }
        }

        return null;
    }

    public void HandleGameover()
    {
        isGameover = true;
    }

    /// <summary>
    /// Logs the grid one row per line, top row first.
    /// </summary>
    public void printArr()
    {
        for(int i = 0; i < numBlocks_Y; i++)
        {
            string rowText = string.Empty;
            for(int j = 0; j < numBlocks_X; j++)
            {
                rowText += blockGrid[i, j] + " ";
            }
            Debug.Log(rowText);
        }
    }
}
