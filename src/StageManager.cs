/*
 * Runs one stage of the game. Show registers the stage with the game manager and resets lives,
 * item counts, lighting, UI and camera, then starts coroutines that keep spawning pooled coins and
 * an enemy while the game state is play. CollectCoins counts each pickup against a quota of the
 * per-type requirement times the current round and updates the stage progress slider; once the
 * quota is met the stage ends. PlayerGetHit takes a life and switches to the dead state at zero.
 * Spawn delays are divided by the manager's level speed, so a faster level spawns more often.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StageManager : MonoBehaviour
{
    public int StageID;
    /// <summary>
    /// Indexed by item type; the same index selects entries in requirementsItemText, ReqItemsCount
    /// and Itemscollected.
    /// </summary>
    public bool[] AllowedItems;
    /// <summary>
    /// Requirement per round for each type; the target counted is this value times Round, e.g. 4 at
    /// Round 2 needs 8.
    /// </summary>
    public int[] ReqItemsCount;
    public int[] Itemscollected;
    [SerializeField] Transform[] SpawnPoints;
    public Transform PooledObjectsParent;
    [SerializeField] Transform[] EnemiesArray;
    [SerializeField] GameObject warningObj;
    [SerializeField] Transform healthHolder;
    [SerializeField] Transform CameraPosition;
    [SerializeField] ObjectSpawner[] LevelProps;

    public PlayerController Player;


    private int lives;

    public void Show()
    {
        GameManager.gameManager.currentStage = this;
        gameObject.SetActive(true);
        InitilizeStage();
    }

    void InitilizeStage()
    {
        // Stops spawners left from an earlier Show of this stage so they do not run alongside the
        // new ones.
        StopAllCoroutines();

        lives = 3;
        SetLifeUI(lives);

        if (StageID == 0)
        {
            // The apple graphic index is lives minus one, so 3 lives gives index 2.
            Player.SetAppleGFX(lives - 1);
            foreach (Transform slider in GameManager.gameManager.sliderHolder)
            {
                slider.GetComponent<Image>().fillAmount = 0f;
            }
        }

        if (StageID == 1)
        {
            GameManager.gameManager.sun.intensity = 0f;
        }
        else
        {
            GameManager.gameManager.sun.intensity = 1f;
        }

        for (int i = 0; i < AllowedItems.Length; i++)
        {
            GameManager.gameManager.requirementsItemText[i].transform.parent.gameObject.SetActive(AllowedItems[i]);
        }

        // Only the first three children of StageUIHolder are toggled, and only the one matching
        // StageID stays visible.
        for (int i = 0; i < 3; i++)
        {
            GameManager.gameManager.StageUIHolder.GetChild(i).gameObject.SetActive(StageID == i);
        }

        for (int i = 0; i < Itemscollected.Length; i++)
        {
            Itemscollected[i] = 0;
        }
        // Runs after the reset so the text shows the full requirement for the current round.
        UpdateItemCount();

        StartCoroutine(EnemySpawner());
        StartCoroutine(CoinSpawner());
        foreach (ObjectSpawner obj in LevelProps)
        {
            obj.StartSpawn();
        }

        if (StageID == 0 && GameManager.gameManager.Round == 1)
        {
            GameManager.gameManager.ShowHelp();
        }

        Camera.main.transform.position = CameraPosition.position;
        Camera.main.transform.rotation = CameraPosition.rotation;
        // Switching to play last lets the spawner coroutines act on their next wait.
        GameManager.gameManager.CurrentGameState = GameManager.GameState.play;
    }

    void UpdateItemCount()
    {
        for (int i = 0; i < GameManager.gameManager.requirementsItemText.Length; i++)
        {
            GameManager.gameManager.requirementsItemText[i].transform.parent.gameObject.SetActive(AllowedItems[i]);
            // Shows what is still needed: with ReqItemsCount 5, Round 2 and 3 collected the text
            // reads x 7.
            GameManager.gameManager.requirementsItemText[i].text = "x " + ((ReqItemsCount[i] * GameManager.gameManager.Round) - Itemscollected[i]).ToString();
        }
    }

    public void PlayerGetHit()
    {
        lives -= 1;
        SetLifeUI(lives);

        if (StageID == 0)
        {
            GameManager.gameManager.PlaySound("AppleBite", 1, 1);
            Player.SetAppleGFX(lives - 1);
        }

        // SetLifeUI clamps the count, so lives going negative shows no icons rather than failing.
        if (lives <= 0)
        {
            GameManager.gameManager.LevelSpeed = 0;
            GameManager.gameManager.CurrentGameState = GameManager.GameState.dead;
            GameManager.gameManager.GameOver.GetChild(0).GetComponent<TextMeshProUGUI>().text = GameManager.gameManager.scoreDistance.ToString();
            GameManager.gameManager.GameOver.gameObject.SetActive(true);
        }
    }

    public void CollectCoins(CoinController currentCoin)
    {
        GameManager.gameManager.PlaySound("Sfx_collect", 1, 1);
        // Pre-increments then clamps to the round's target, so extra pickups of a type never raise
        // its count above its target.
        Itemscollected[currentCoin.type] = Mathf.Clamp(++Itemscollected[currentCoin.type], 0, (ReqItemsCount[currentCoin.type] * GameManager.gameManager.Round));
        UpdateItemCount();

        // Only the first three types feed the total; requirements 2, 3 and 0 at Round 2 give 10,
        // and 5 collected fills the slider to 0.5.
        int totalCount = (ReqItemsCount[0] + ReqItemsCount[1] + ReqItemsCount[2]) * GameManager.gameManager.Round;
        int collectedCount = (Itemscollected[0] + Itemscollected[1] + Itemscollected[2]);
        GameManager.gameManager.sliderHolder.GetChild(StageID).GetComponent<Image>().fillAmount = (float)collectedCount / totalCount;
        if ((totalCount - collectedCount) <= 0)
        {
            StartCoroutine(FinishStage());
        }

        // A pooled pickup effect appears where the coin was and AutoDisable switches it off later.
        GameObject currentpickUp = GameManager.gameManager.PickupPooler.GetpooledObject();
        currentpickUp.transform.SetParent(PooledObjectsParent);
        currentpickUp.transform.position = currentCoin.transform.position;
        currentpickUp.SetActive(true);
        StartCoroutine(AutoDisable(currentpickUp));
        currentCoin.gameObject.SetActive(false);
    }

    IEnumerator FinishStage()
    {
        foreach (GameObject coin in GameManager.gameManager.CoinPooler.pooledObjects)
        {
            coin.SetActive(false);
        }

        // Leaving the play state stops both spawners from spawning, since each checks for play
        // before spawning.
        GameManager.gameManager.CurrentGameState = GameManager.GameState.next;

        yield return new WaitForSeconds(3);
        GameManager.gameManager.NextStage();
    }
    IEnumerator AutoDisable(GameObject obj)
    {
        // The delay shrinks as LevelSpeed grows: 3 seconds at speed 1, 1.5 at speed 2.
        yield return new WaitForSeconds(3 / GameManager.gameManager.LevelSpeed);
        obj.SetActive(false);
    }
    IEnumerator CoinSpawner()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(3f, 6f) / GameManager.gameManager.LevelSpeed);
            if (GameManager.gameManager.CurrentGameState == GameManager.GameState.play)
            {
                // Rerolls until the random type is marked allowed.
                int randomPickUp = Random.Range(0, AllowedItems.Length);
                while (!AllowedItems[randomPickUp])
                {
                    randomPickUp = Random.Range(0, AllowedItems.Length);
                }

                GameObject CoinObj = GameManager.gameManager.CoinPooler.GetpooledObject();
                // Stage 2 moves coins along up; every other stage moves them along right.
                if (StageID != 2)
                {
                    CoinObj.GetComponent<UnitMovements>().MoveAxis = Vector3.right;
                }
                else
                {
                    CoinObj.GetComponent<UnitMovements>().MoveAxis = Vector3.up;
                }
                CoinObj.GetComponent<CoinController>().SetType(randomPickUp);
                CoinObj.transform.SetParent(PooledObjectsParent);
                CoinObj.transform.position = SpawnPoints[Random.Range(0, SpawnPoints.Length)].position;
                CoinObj.SetActive(true);
            }
        }
    }
    IEnumerator EnemySpawner()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(5f, 10f) / GameManager.gameManager.LevelSpeed);
            if (GameManager.gameManager.CurrentGameState == GameManager.GameState.play)
            {
                // Ten toggles, each waiting 0.2 divided by LevelSpeed, give five blinks with a
                // sound on each, 2 seconds in all at speed 1.
                bool isVisible = false;
                for (int i = 0; i < 10; i++)
                {
                    isVisible = !isVisible;
                    warningObj.SetActive(isVisible);
                    if (isVisible)
                    {
                        GameManager.gameManager.PlaySound("Sfx_Alert2", 1, 1);
                    }
                    yield return new WaitForSeconds(0.2f / GameManager.gameManager.LevelSpeed);
                }
                warningObj.SetActive(false);

                // Checked again because the state can change during the warning blinks.
                if (GameManager.gameManager.CurrentGameState == GameManager.GameState.play)
                {
                    // Only the first enemy transform is used; it is moved to a random spawn point
                    // and reactivated each time.
                    Transform Obj = EnemiesArray[0];
                    if (StageID == 0 || StageID == 2)
                    {
                        GameManager.gameManager.PlaySound("Ravan", 1, 1);
                    }

                    Obj.position = SpawnPoints[Random.Range(0, SpawnPoints.Length)].position;
                    Obj.gameObject.SetActive(true);
                }
            }
        }
    }
    public void SetLifeUI(int lives)
    {
        // The parameter hides the field; clamping to 0 to 3 makes negative counts show nothing,
        // then all icons under the second child of healthHolder are hidden and the first lives of
        // them shown again.
        lives = Mathf.Clamp(lives, 0, 3);
        foreach (Transform _life in healthHolder.GetChild(1))
            _life.gameObject.SetActive(false);
        for (int i = 0; i < lives; i++)
            healthHolder.GetChild(1).GetChild(i).gameObject.SetActive(true);
    }
}
