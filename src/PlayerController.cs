/*
 * Drives the player through three stages, each pulling in a different direction. FixedUpdate
 * applies a pull scaled by speed, and Update launches one jump against that pull and re-arms it
 * once the player is back past the stage's threshold. During play, trigger contacts report hits
 * and coin pickups to the current stage.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public GameObject[] Stage1Objects;

    public float Jump;
    /// <summary>
    /// Only one jump is allowed until a stage threshold resets this to zero.
    /// </summary>
    int jumpCount = 0;

    private Rigidbody rb;
    private Animator anim;

    [SerializeField] AudioSource rolling;
    [SerializeField] AudioSource sfx;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponentInChildren<Animator>();
    }

    void Update()
    {
        if ((Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space)) && jumpCount < 1 && GameManager.gameManager.CurrentGameState == GameManager.GameState.play)
        { 
            anim.SetTrigger("Jump");
            sfx.PlayOneShot(GameManager.gameManager.SfxAudio[0]);
            jumpCount += 1;
            // Clearing velocity first makes each jump independent of the motion before it.
            rb.velocity = Vector2.zero;
            rb.angularDrag = 0;
            if (GameManager.gameManager.currentStage.StageID == 0)
            {
                // Launch speed is sqrt(2·g·h) with h = Jump·LevelSpeed: with gravity -9.81, Jump 2
                // and speed 1, that gives about 6.26.
                rb.velocity = new Vector2(0, Mathf.Sqrt(-2 * Physics.gravity.y * Jump * GameManager.gameManager.LevelSpeed));
            }
            else if (GameManager.gameManager.currentStage.StageID == 1)
            {
                // Stage 1 is flipped, so its jump points down.
                rb.velocity = new Vector2(0, -Mathf.Sqrt(-2 * Physics.gravity.y * Jump * GameManager.gameManager.LevelSpeed));
            }
            else if (GameManager.gameManager.currentStage.StageID == 2)
            {
                // Stage 2 jumps along +x; assigning a Vector2 leaves the z velocity at zero.
                rb.velocity = new Vector2(Mathf.Sqrt(-2 * Physics.gravity.y * Jump * GameManager.gameManager.LevelSpeed), 0);
            }
        }

        // Each stage resets jumpCount at its own threshold: y ≤ 1, y > −57.5, or x < −3.8, but not
        // in the frame of the jump, before the player has moved.
        else if (GameManager.gameManager.currentStage.StageID == 0)
        {
            // The rolling sound plays only while the player is near the floor.
            rolling.enabled = transform.position.y < 1;

            if (transform.position.y <= 1)
            {
                jumpCount = 0;
            }
        }
        else if (GameManager.gameManager.currentStage.StageID == 1)
        {
            rolling.enabled = transform.position.y < 1;

            if (transform.position.y > -57.5f)
            {
                jumpCount = 0;
            }
        }
        else if (GameManager.gameManager.currentStage.StageID == 2)
        {
            rolling.enabled = transform.position.x < 1;

            if(transform.position.x < -3.8f)
            {
                jumpCount = 0;
            }
        }
    }

    private void OnTriggerEnter(Collider collision)
    {
        if (collision.CompareTag("Enemy") && GameManager.gameManager.CurrentGameState==GameManager.GameState.play)
        {
            GameManager.gameManager.currentStage.PlayerGetHit();
            // Deactivating the enemy keeps it from hitting again.
            collision.gameObject.SetActive(false);
            CameraShake.Shake(.25f,.5f);
        }
        else if (collision.CompareTag("Coin")   && GameManager.gameManager.CurrentGameState == GameManager.GameState.play)
        {
            GameManager.gameManager.currentStage.CollectCoins(collision.GetComponent<CoinController>());
        }
    }

    public void SetAppleGFX(int lives)
    {
        foreach (var item in Stage1Objects)
        {
            item.SetActive(false);
        }
        // Lives are clamped to 0–2, so 5 shows the third object and -1 shows the first.
        Stage1Objects[Mathf.Clamp(lives, 0, 2)].SetActive(true);
    }

    private void FixedUpdate()
    {
        Vector3 pullDir = Vector3.up;
        if(GameManager.gameManager.currentStage.StageID == 0)
        {
            // Stage 0 pulls down, stage 1 up and stage 2 toward -x, each at 9.81 times LevelSpeed,
            // and Acceleration mode ignores mass.
            pullDir = -9.81f * GameManager.gameManager.LevelSpeed * Vector3.up;
        }
        else if (GameManager.gameManager.currentStage.StageID == 1)
        {
            pullDir = -9.81f * GameManager.gameManager.LevelSpeed * Vector3.down;
        }
        else if (GameManager.gameManager.currentStage.StageID == 2)
        {
            pullDir = -9.81f * GameManager.gameManager.LevelSpeed * Vector3.right;
        }

        rb.AddForce(pullDir, ForceMode.Acceleration);
    }
}
