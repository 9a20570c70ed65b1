// The host's part, which Unity does from a scene file: builds the scene's objects in code, in their
// plainest form (blank placeholders, no art), loads it as build index 0 with the stand-in in
// stubs/, and runs its frames from typed commands.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class SceneBuilder
{
    /// <summary>
    /// Static handles into the built scene, filled by Build and BuildStage and read by Status and
    /// the tests; each array is indexed by stage id 0 to 2. A rebuild through Host.Load overwrites
    /// them, so they always point at the latest scene.
    /// </summary>
    public static StageManager[] Stages = new StageManager[3];
    public static Transform[] Hearts = new Transform[3];
    public static GameObject[] Warnings = new GameObject[3], Enemies = new GameObject[3];
    public static ObjectSpawner[] Props = new ObjectSpawner[3];
    public static TextMeshProUGUI Distance;
    public static GameObject Tile, Spinner;

    // Where each stage's player rests, on a ground, under a ceiling or against a wall: within one
    // step of a jump from its reset line.
    static readonly Vector3[] Rest = { new Vector3(0, 0.95f, 0), new Vector3(0, -57.45f, 0), new Vector3(-3.85f, 0, 0) };
    /// <summary>
    /// Direction from each stage's rest point to its surface. Stage 0: rest (0, 0.95) plus (0, -1)
    /// puts the 1-thick surface at y -0.05, so its top is at 0.45. That is exactly the bottom of
    /// the player's 1-unit box, and BoxCollider.Overlaps uses strict less-than, so the player rests
    /// without counting as overlapping.
    /// </summary>
    static readonly Vector3[] Pull = { Vector3.down, Vector3.up, new Vector3(-1, 0, 0) };

    /// <summary>
    /// Keeping Build registered under index 0 lets a later SceneManager.LoadScene(0) rebuild the
    /// same scene. Host.Load clears the old scene, runs Build and then sends Awake.
    /// </summary>
    public static void Load()
    {
        Host.Scenes[0] = Build;
        Host.Load(0);
    }

    /// <summary>
    /// Parenting comes first because SetParent keeps the world position; the coordinates set
    /// afterwards are therefore local to the parent. During a load, SetActive(true) does not send
    /// Awake yet, since Host.Wake waits until Build has finished.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent);
        g.transform.localPosition = new Vector3(x, y, z);
        g.SetActive(active);
        return g;
    }

    /// <summary>Adds a component and sets its fields by name, as the scene file's serializer would.</summary>
    static T Add<T>(GameObject g, params object[] fields) where T : Component, new()
    {
        // The fields are taken as name and value pairs. An unknown name makes GetField return
        // null, so SetValue throws NullReferenceException. An odd count runs past the end of the
        // array. Private fields declared on a base class are not found, because GetField searches
        // only typeof(T).
        T component = g.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        return component;
    }

    /// <summary>
    /// The pool list starts empty. The tests see pooledAmount copies in it once the scene has
    /// woken, for example 5 coins.
    /// </summary>
    static ObjectsPooler Pooler(GameObject g, GameObject prefab, int amount) =>
        Add<ObjectsPooler>(g, "pooledObject", prefab, "pooledAmount", amount, "pooledObjects", new List<GameObject>());

    static TextMeshProUGUI Text(string name, Transform parent, string text = "") => Add<TextMeshProUGUI>(Make(name, parent), "text", text);

    /// <summary>
    /// The length is what AudioSource.isPlaying counts down after PlayOneShot, so it decides how
    /// long a pooled sound source stays busy.
    /// </summary>
    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    /// <summary>
    /// Components are woken in the order they are added here, because Host.Wake walks
    /// Host.components from the start. The GameManager is added only after every stage and the UI
    /// exist, so all the objects its fields point at are already built.
    /// </summary>
    static void Build()
    {
        GameObject camera = Make("Main Camera", null);
        // Camera.main finds the camera only by this tag, and only while the camera is active.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();
        Light sun = Make("Sun", null).AddComponent<Light>();
        Make("Restart", null).AddComponent<RestartLevel>();

        // Prefabs are inactive roots: the poolers copy them.
        GameObject coin = Make("Coin", null, active: false);
        coin.tag = "Coin";
        // There is one shape child for each item type 0 to 2. The spawn test expects only the
        // child matching the coin's type to be active.
        Add<CoinController>(coin, "Shapes", new[] { Make("Shape0", coin.transform), Make("Shape1", coin.transform), Make("Shape2", coin.transform) });
        Add<UnitMovements>(coin, "MoveSpeed", -10f);
        // As a trigger, the coin sends OnTriggerEnter to the player instead of stopping the
        // player's body in Physics.Step.
        Add<BoxCollider>(coin, "isTrigger", true);
        GameObject sound = Make("Sound", null, active: false);
        sound.AddComponent<AudioSource>();
        GameObject pickup = Make("Pickup", null, active: false);

        GameObject manager = Make("GameManager", null);
        Transform holder = Make("StagesHolder", manager.transform).transform;
        for (int id = 0; id < 3; id++)
            Stages[id] = BuildStage(id, holder);

        Transform ui = Make("Canvas", null).transform;
        Distance = Text("Distance", ui, "0");
        Transform sliders = Make("Sliders", ui).transform;
        Transform stageUI = Make("StageUI", ui).transform;
        TextMeshProUGUI[] labels = new TextMeshProUGUI[3];
        for (int i = 0; i < 3; i++)
        {
            Make("Slider" + i, sliders).AddComponent<Image>();
            Make("StageUI" + i, stageUI);
            labels[i] = Text("Count", Make("Item" + i, ui).transform);
        }
        GameObject help = Make("HelpInfo", ui, active: false);
        Text("Text", help.transform, "Click or press Space to jump");
        Transform gameOver = Make("GameOver", ui, active: false).transform;
        Text("Score", gameOver);

        // The GameManager's fields are set by name. requirementsItemText is indexed by item type,
        // and each label's parent Item object is what LabelsShown tests for visibility.
        Add<GameManager>(manager, "StagesHolder", holder, "currentStage", Stages[0],
            "CoinPooler", Pooler(Make("CoinPooler", manager.transform), coin, 5),
            "SoundPooler", Pooler(Make("SoundPooler", manager.transform), sound, 5),
            "PickupPooler", Pooler(Make("PickupPooler", manager.transform), pickup, 3),
            "sun", sun, "distanceText", Distance, "sliderHolder", sliders, "requirementsItemText", labels,
            "HelpInfo", help, "StageUIHolder", stageUI, "GameOver", gameOver,
            "SfxAudio", new[] { Clip("Sfx_jump", 0.3f), Clip("AppleBite", 0.5f), Clip("Sfx_collect", 0.5f), Clip("Sfx_Alert2", 0.2f), Clip("Ravan", 1) });

        // The tile's world x is 10 and its Edge child sits at local -10, which is world x 0. The
        // ground test expects the tile to jump 30 forward once it reaches x -20.
        Tile = Make("GroundTile", null, 10);
        Make("Edge", Tile.transform, -10);
        Tile.AddComponent<GroundSpawner>();
        Add<UnitMovements>(Tile, "MoveAxis", Vector3.right, "MoveSpeed", -10f);
        Spinner = Make("Spinner", null);
        Add<SimpleRotate>(Spinner, "axis", Vector3.up, "speed", 90f);
    }

    /// <summary>
    /// Worked positions for stage 0: spawn is (0, 0.95) + (1, 0)·20 = (20, 0.95), where the tests
    /// see coins and enemies appear. For stage 2, spawn is (-3.85, 0) + (0, 1)·20 = (-3.85, 20),
    /// and the surface is (-4.85, 0).
    /// </summary>
    static StageManager BuildStage(int id, Transform holder)
    {
        // Only stage 0 starts active. The other stages wake the first time they are shown.
        GameObject stage = Make("Stage" + id, holder, active: id == 0);
        Vector3 rest = Rest[id];
        // Items come along -x toward the player, and fall along -y on stage 2.
        Vector3 axis = id == 2 ? Vector3.up : Vector3.right;
        Vector3 spawn = rest + axis * 20;
        Vector3 surface = rest + Pull[id];
        // The surface is a long bar lying across the pull direction: 200 wide for the floor and
        // ceiling stages, 200 tall for stage 2's wall.
        Add<BoxCollider>(Make("Surface", stage.transform, surface.x, surface.y), "size", id == 2 ? new Vector3(1, 200, 10) : new Vector3(200, 1, 10));
        Transform point = Make("SpawnPoint", stage.transform, spawn.x, spawn.y).transform;

        GameObject enemy = Make("Enemy", stage.transform, active: false);
        enemy.tag = "Enemy";
        Add<BoxCollider>(enemy, "isTrigger", true);
        Add<UnitMovements>(enemy, "MoveAxis", axis, "MoveSpeed", -10f);
        GameObject warning = Make("Warning", stage.transform, active: false);
        Transform health = Make("Health", stage.transform).transform;
        Make("Frame", health);
        Transform hearts = Make("Hearts", health).transform;
        GameObject player = Make("Player", stage.transform, rest.x, rest.y);
        GameObject[] apples = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            Make("Heart" + i, hearts);
            apples[i] = Make("Apple" + i, player.transform);
        }

        // The prefab has no parent and starts inactive, so it never moves or collides itself. Only
        // the pooler's copies do.
        GameObject prop = Make("Prop", null, active: false);
        Make("Model", prop.transform);
        Add<UnitMovements>(prop, "MoveAxis", axis, "MoveSpeed", -10f);
        GameObject props = Make("Props", stage.transform);
        // For stage 0 the point is (20, 0.95, 0) + (10, 0, 0) + (0, 0, 5) = (30, 0.95, 5), the
        // position the spawner test checks. The z offset of 5 keeps props out of the player's box,
        // which covers z from -0.5 to 0.5.
        Vector3 propPoint = spawn + axis * 10 + new Vector3(0, 0, 5);
        ObjectSpawner spawner = Add<ObjectSpawner>(props, "pooler", Pooler(props, prop, 3), "Interval", 2f, "RandomRotate", id == 0,
            "SpawnPoints", new[] { Make("PropPoint", props.transform, propPoint.x, propPoint.y, propPoint.z).transform });

        // The player's box keeps the default size of 1. The Rigidbody makes Physics.Step move it
        // and stop it against the surface.
        Add<BoxCollider>(player);
        player.AddComponent<Rigidbody>();
        Make("Model", player.transform).AddComponent<Animator>();
        // Two AudioSources are added, and "rolling" is the first. GetComponent<AudioSource>()
        // returns that one, which the jump test relies on.
        PlayerController controller = Add<PlayerController>(player, "Jump", 2f, "Stage1Objects", apples,
            "rolling", player.AddComponent<AudioSource>(), "sfx", player.AddComponent<AudioSource>());

        Hearts[id] = hearts;
        Warnings[id] = warning;
        Enemies[id] = enemy;
        Props[id] = spawner;
        // Each stage allows two of the three item types and needs one of each. Stage 0 gives
        // {true, true, false} and counts {1, 1, 0}; stage 1 gives {false, true, true}; stage 2
        // gives {true, false, true}.
        bool[] allowed = { id != 2, id != 0, id != 1 };
        return Add<StageManager>(stage, "StageID", id, "AllowedItems", allowed, "ReqItemsCount", allowed.Select(a => a ? 1 : 0).ToArray(),
            "Itemscollected", new int[3], "SpawnPoints", new[] { point }, "PooledObjectsParent", Make("Pooled", stage.transform).transform,
            "EnemiesArray", new[] { enemy.transform }, "warningObj", warning, "healthHolder", health,
            "CameraPosition", Make("CameraPosition", stage.transform, rest.x, rest.y + 3, -10).transform, "LevelProps", new[] { spawner },
            "Player", controller);
    }

    /// <summary>
    /// Counts the active heart children under the current stage's Hearts holder. A full health bar
    /// gives 3.
    /// </summary>
    public static int HeartsShown() => Hearts[GameManager.gameManager.currentStage.StageID].Cast<Transform>().Count(h => h.gameObject.activeSelf);

    /// <summary>
    /// A label counts as shown when its parent Item object is active, even if the label itself is
    /// inactive.
    /// </summary>
    public static string[] LabelsShown() =>
        GameManager.gameManager.requirementsItemText.Where(t => t.transform.parent.gameObject.activeSelf).Select(t => t.text).ToArray();

    public static string Status()
    {
        GameManager game = GameManager.gameManager;
        StageManager stage = game.currentStage;
        Vector3 p = stage.Player.transform.position;
        string labels = string.Join(", ", LabelsShown());
        // Each slider's fill is written with at most two decimals, for example "0/0.5/0".
        string sliders = string.Join("/", game.sliderHolder.Cast<Transform>().Select(s => s.GetComponent<Image>().fillAmount.ToString("0.##")));
        string status = $"{game.CurrentGameState} stage {stage.StageID} round {game.Round} speed {game.LevelSpeed} score {Distance.text}"
            + $" hearts {HeartsShown()} items [{labels}] sliders {sliders} player ({p.x:0.00}, {p.y:0.00})";
        if (game.HelpInfo.activeSelf)
            status += " | help: " + game.HelpInfo.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;
        if (Warnings[stage.StageID].activeSelf)
            status += " | WARNING";
        if (game.GameOver.gameObject.activeSelf)
            status += " | GAME OVER, score " + game.GameOver.GetChild(0).GetComponent<TextMeshProUGUI>().text;
        return status;
    }
}

public static class Program
{
    public static void Main()
    {
        // With the invariant culture, typed numbers parse with a dot and the status prints with a
        // dot, whatever the machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        SceneBuilder.Load();
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            line = line.Trim();
            // The seconds are rounded to whole 0.02 s frames: "1" gives 50 frames. "0.01" gives
            // Math.Round(0.5), which rounds to even and so runs 0 frames.
            if (float.TryParse(line, out float seconds))
                Host.Run(seconds);
            else if (line == "space" || line == "click" || line == "r")
            {
                if (line == "click")
                    Host.Click();
                else
                    Host.Press(line == "r" ? KeyCode.R : KeyCode.Space);
                // Press and Click only queue the input. This frame is what moves it into the state
                // that GetKeyDown and GetMouseButtonDown read.
                Host.Frame();
            }
            else
            {
                // A line that is not understood prints this usage line and skips the status.
                System.Console.WriteLine("usage: N (play N seconds) | space | click | r, one a line");
                continue;
            }
            System.Console.WriteLine(SceneBuilder.Status());
        }
    }
}
