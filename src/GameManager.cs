/*
 * Holds the game-wide state: mode, round, speed multiplier, distance score and the shared pools,
 * reached through a static reference that Awake sets. Start resets the run, shows the first stage
 * and starts a coroutine that counts distance while the mode is play. NextStage cycles through
 * three stages, and each full cycle raises the speed that other scripts use to scale spawning,
 * jumping and pull. PlaySound plays a named clip on a pooled audio object and deactivates that
 * object when playback stops.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so that Start methods elsewhere, such as the poolers', can read it.
    /// </summary>
    public static GameManager gameManager;
    public enum GameState
    {
        menu,
        play,
        pause,
        dead,
        next
    }

    public GameState CurrentGameState;

    [SerializeField] Transform StagesHolder;
    public StageManager currentStage;

    public ObjectsPooler CoinPooler;
    public ObjectsPooler SoundPooler;
    public ObjectsPooler PickupPooler;

    public int Round = 1;

    public Light sun;

    public float LevelSpeed = 1;

    public AudioClip[] SfxAudio;

    [SerializeField] TextMeshProUGUI distanceText;
    public Transform sliderHolder;
    public TextMeshProUGUI[] requirementsItemText;

    public GameObject HelpInfo;
    public Transform StageUIHolder;
    public Transform GameOver;


    public int scoreDistance;
    int scoreSlider;

    void Awake()
    { gameManager = this;}

    // Start is called before the first frame update
    void Start()
    {
        InitilizeGame();
    }

    void InitilizeMenu()
    {
           
    }
    void InitilizeGame()
    {
        scoreDistance = 0;
        Round = 1;
        LevelSpeed = 1;

        // Child order must match stage IDs, because NextStage picks the child to show by ID.
        StagesHolder.GetChild(0).GetComponent<StageManager>().Show();
        StartCoroutine(ScorePerMinute());
    }

    public void ShowHelp()
    {
        StartCoroutine(IEShowHelp());
    }

    IEnumerator IEShowHelp()
    {
        HelpInfo.SetActive(true);
        yield return new WaitForSeconds(3);
        HelpInfo.SetActive(false);
    }

    public void NextStage()
    {
        int stageID = currentStage.StageID;
        // IDs run 0, 1, 2 and then wrap, so leaving stage 2 starts a new round that is 0.5 faster:
        // for example, speed 1 becomes 1.5.
        if (stageID == 2)
        {
            Round += 1;
            LevelSpeed += 0.5f;
            stageID = 0;
        }
        else
        {
            stageID += 1;
        }

        // Every stage is hidden first, so only the next one stays active.
        foreach (Transform item in StagesHolder)
        {
            item.gameObject.SetActive(false);
        }

        StagesHolder.GetChild(stageID).GetComponent<StageManager>().Show();
    }

    IEnumerator ScorePerMinute()
    {
        while (true)
        {
            // The score ticks faster as speed rises: at LevelSpeed 1.5 the wait is about 0.067 s.
            yield return new WaitForSeconds(0.1f / LevelSpeed);
            if (CurrentGameState == GameState.play)
            {
                scoreDistance += 1;
                distanceText.text = scoreDistance.ToString();
            }
        }
    }

    public void PlaySound(string sound, float volume = 1, float pitch=1)
    {
        GameObject g = SoundPooler.GetpooledObject();
        g.transform.localPosition = Vector3.zero;
        AudioSource source = g.GetComponent<AudioSource>();
        source.pitch = pitch;
        source.volume = volume;
        g.SetActive(true);
        AudioClip audio = null;
        // This is a linear search by clip name, and the first match wins.
        foreach (var item in SfxAudio)
        {
            if (item.name == sound)
            {
                audio = item;
                break;
            }
        }
        if (audio != null)
        {
            source.PlayOneShot(audio);
            StartCoroutine(DisableSound(source));
        }
        else
        {
            Debug.Log(sound + " --> Not Found!");
            // Deactivating the object marks it free for the pool again straight away.
            g.SetActive(false);
        }
    }

    IEnumerator DisableSound(AudioSource audio)
    {
        // Polling every half second means the object can stay busy up to 0.5 s after its clip
        // ends.
        while (audio.isPlaying)
        {
            yield return new WaitForSeconds(0.5f);
        }
        audio.gameObject.SetActive(false);
    }
}
