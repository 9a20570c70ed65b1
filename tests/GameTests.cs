/*
 * Checks each job of the game by loading the example scene fresh in the constructor and running
 * one frame, so every script has had Awake and Start. Tests advance time with Host.Frame and
 * Host.Run, give input through Host.Press and Host.Click, and read state through
 * GameManager.gameManager and SceneBuilder's static handles. Sounds and animations leave no state,
 * so they are checked by counting lines in the captured console. Host, SceneBuilder and the
 * console are static, so each test depends on the constructor's reload to start from a clean
 * scene.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of the game, each on a freshly loaded example scene.</summary>
public class GameTests
{
    /// <summary>
    /// Console output is redirected here so that Count can find the "sound:" and "animation:" lines
    /// the stub prints.
    /// </summary>
    readonly StringWriter console = new StringWriter();
    /// <summary>
    /// These are properties rather than fields, so after a reload they read the new scene's
    /// objects, as the R test needs.
    /// </summary>
    GameManager game => GameManager.gameManager;
    StageManager stage => game.currentStage;
    Transform player => stage.Player.transform;
    Rigidbody body => stage.Player.GetComponent<Rigidbody>();

    public GameTests()
    {
        Console.SetOut(console);
        SceneBuilder.Load();
        Host.Frame();
    }

    /// <summary>
    /// Runs at most seconds / 0.02 frames and stops as soon as done holds; 3.2 s allows up to 160
    /// frames. It returns the final check, so a condition met on the last frame still passes.
    /// </summary>
    static bool RunUntil(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds / 0.02f && !done(); i++)
            Host.Frame();
        return done();
    }

    /// <summary>Brings a coin or an enemy onto the player for one frame, as if it had come.</summary>
    void Touch(GameObject thing)
    {
        thing.transform.position = player.position;
        thing.SetActive(true);
        Host.Frame();
    }

    /// <summary>
    /// The coin comes back inactive and typed. The caller positions or touches it, and Touch
    /// activates it.
    /// </summary>
    GameObject Coin(int type)
    {
        GameObject coin = game.CoinPooler.GetpooledObject();
        coin.GetComponent<CoinController>().SetType(type);
        coin.transform.SetParent(stage.PooledObjectsParent);
        return coin;
    }

    float Fill(int slider) => game.sliderHolder.GetChild(slider).GetComponent<Image>().fillAmount;
    /// <summary>
    /// Splitting on the text gives one more piece than there are occurrences, so "a x a" split on
    /// "a" counts 2.
    /// </summary>
    int Count(string text) => console.ToString().Split(text).Length - 1;

    /// <summary>
    /// Only x and y are compared, to three decimals, because z carries camera and prop depth
    /// offsets.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
    }

    [Fact]
    public void StartBeginsARoundOnTheFirstStage()
    {
        Assert.Equal((0, 0, 1, 1f, GameManager.GameState.play), (stage.StageID, game.scoreDistance, game.Round, game.LevelSpeed, game.CurrentGameState));
        // The camera position is stage 0's rest point raised by 3 at depth -10: (0, 0.95 + 3,
        // -10).
        Near(new Vector3(0, 3.95f, -10), Camera.main.transform.position);
        // The help text is up by 2.9 s and gone by 3.0 s.
        Host.Run(2.9f);
        Assert.True(game.HelpInfo.activeSelf);
        Host.Run(0.1f);
        Assert.False(game.HelpInfo.activeSelf);
    }

    [Fact]
    public void DistanceScoreRisesOnlyInPlay()
    {
        Host.Run(1);
        Assert.Equal((10, "10"), (game.scoreDistance, SceneBuilder.Distance.text));
        game.CurrentGameState = GameManager.GameState.pause;
        Host.Run(1);
        Assert.Equal(10, game.scoreDistance);
    }

    [Fact]
    public void ShowSetsUpTheStage()
    {
        Assert.Equal(3, SceneBuilder.HeartsShown());
        Assert.Equal(new[] { false, false, true }, stage.Player.Stage1Objects.Select(o => o.activeSelf));
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { Fill(0), Fill(1), Fill(2) });
        Assert.Equal(new[] { "x 1", "x 1" }, SceneBuilder.LabelsShown());
        Assert.Equal(1, game.sun.intensity);
        Assert.Single(SceneBuilder.Props[0].pooler.pooledObjects, p => p.activeSelf);
        game.NextStage();
        Assert.Equal(0, game.sun.intensity);
        Assert.Equal(new[] { false, true, false }, game.StageUIHolder.Cast<Transform>().Select(s => s.gameObject.activeSelf));
        Assert.Equal(new[] { 0, 0, 0 }, stage.Itemscollected);
    }

    [Fact]
    public void SpaceOrClickJumpsOnceUntilTheResetLine()
    {
        AudioSource rolling = stage.Player.GetComponent<AudioSource>();
        game.CurrentGameState = GameManager.GameState.pause;
        Host.Press(KeyCode.Space);
        Host.Frame();
        Assert.Equal(Vector3.zero, body.velocity);
        game.CurrentGameState = GameManager.GameState.play;
        Host.Press(KeyCode.Space);
        Host.Frame();
        // This is the launch speed that reaches a height of Jump = 2 under gravity 9.81:
        // √(2·9.81·2) ≈ 6.264.
        Assert.Equal(Mathf.Sqrt(2 * 9.81f * 2), body.velocity.y, 3);
        Assert.Equal((1, 1), (Count("animation: Jump"), Count("sound: Sfx_jump")));
        Host.Run(0.3f);
        Assert.False(rolling.enabled);
        float falling = body.velocity.y;
        Host.Click();
        Host.Frame();
        Assert.True(body.velocity.y < falling);
        Assert.True(RunUntil(() => rolling.enabled, 1.5f));
        Host.Click();
        Host.Frame();
        Assert.Equal(Mathf.Sqrt(2 * 9.81f * 2), body.velocity.y, 3);
    }

    [Fact]
    public void EachStageJumpsAndPullsItsOwnWay()
    {
        game.LevelSpeed = 2;
        // Doubling LevelSpeed doubles the height: √(2·9.81·2·2) ≈ 8.859. The pull per frame
        // becomes 9.81·2·0.02 ≈ 0.392.
        float jump = Mathf.Sqrt(2 * 9.81f * 2 * 2), pull = 9.81f * 2 * 0.02f;
        Vector3[] jumps = { new Vector3(0, jump, 0), new Vector3(0, -jump, 0), new Vector3(jump, 0, 0) };
        Vector3[] pulls = { new Vector3(0, -pull, 0), new Vector3(0, pull, 0), new Vector3(-pull, 0, 0) };
        for (int id = 0; id < 3; id++)
        {
            Host.Press(KeyCode.Space);
            Host.Frame();
            Vector3 v = body.velocity;
            Host.Frame();
            Vector3 change = body.velocity - v;
            Near(jumps[id], v);
            Near(pulls[id], change);
            // Airborne, a press does nothing; back on the ground past the reset line, it jumps.
            Host.Press(KeyCode.Space);
            Host.Frame();
            Host.Run(1.5f);
            Host.Press(KeyCode.Space);
            Host.Frame();
            // Two jumps are made per stage and the count never resets, so stage id 2 expects 6.
            Assert.Equal(2 * (id + 1), Count("animation: Jump"));
            game.NextStage();
            Host.Frame();
        }
    }

    [Fact]
    public void CoinsSpawnEveryThreeToSixSecondsAsAnAllowedType()
    {
        Host.Run(2.9f);
        Assert.DoesNotContain(game.CoinPooler.pooledObjects, c => c.activeSelf);
        Assert.True(RunUntil(() => game.CoinPooler.pooledObjects.Any(c => c.activeSelf), 3.2f));
        GameObject coin = game.CoinPooler.pooledObjects.Single(c => c.activeSelf);
        CoinController controller = coin.GetComponent<CoinController>();
        Assert.True(stage.AllowedItems[controller.type]);
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == controller.type), controller.Shapes.Select(s => s.activeSelf));
        Assert.Equal(Vector3.right, coin.GetComponent<UnitMovements>().MoveAxis);
        // The coin appears at stage 0's spawn point: rest (0, 0.95) plus 20 along x.
        Assert.Equal(new Vector3(20, 0.95f, 0), coin.transform.position);
    }

    [Fact]
    public void TouchingACoinCollectsItUpToTheQuota()
    {
        Assert.True(RunUntil(() => stage.Itemscollected.Sum() == 1, 9));
        int type = Array.IndexOf(stage.Itemscollected, 1);
        Assert.Equal(1, Count("sound: Sfx_collect"));
        Assert.Equal("x 0", game.requirementsItemText[type].text);
        // One of stage 0's two required items is collected, so the first slider reads 0.5.
        Assert.Equal(0.5f, Fill(0));
        Assert.DoesNotContain(game.CoinPooler.pooledObjects, c => c.activeSelf);
        GameObject pickup = game.PickupPooler.pooledObjects.Single(p => p.activeSelf);
        Assert.InRange(pickup.transform.position.x, 0.5f, 1);
        Assert.Equal(player.position.y, pickup.transform.position.y);
        // A second coin of a type whose quota is already met changes no count, label or slider.
        Touch(Coin(type));
        Assert.Equal((1, "x 0", 0.5f), (stage.Itemscollected[type], game.requirementsItemText[type].text, Fill(0)));
        Host.Run(2.9f);
        Assert.True(pickup.activeSelf);
        Assert.True(RunUntil(() => !pickup.activeSelf, 0.1f));
    }

    [Fact]
    public void MeetingEveryQuotaMovesToTheNextStageAndRound()
    {
        for (int id = 0; id < 3; id++)
        {
            Assert.Equal(id, stage.StageID);
            GameObject elsewhere = Coin(0);
            elsewhere.transform.position = new Vector3(40, 40, 0);
            elsewhere.SetActive(true);
            foreach (int type in Enumerable.Range(0, 3).Where(t => stage.AllowedItems[t]))
                Touch(Coin(type));
            Assert.Equal(GameManager.GameState.next, game.CurrentGameState);
            Assert.DoesNotContain(game.CoinPooler.pooledObjects, c => c.activeSelf);
            Host.Run(3);
            // The active stage wraps: after stage 2, (2 + 1) % 3 brings back stage 0.
            Assert.Equal(Enumerable.Range(0, 3).Select(i => i == (id + 1) % 3), SceneBuilder.Stages.Select(s => s.gameObject.activeSelf));
        }
        Assert.Equal((2, 1.5f), (game.Round, game.LevelSpeed));
        Assert.Equal(new[] { "x 2", "x 2" }, SceneBuilder.LabelsShown());
    }

    [Fact]
    public void EnemiesComeAfterAWarningWhileInPlay()
    {
        GameObject warning = SceneBuilder.Warnings[0], enemy = SceneBuilder.Enemies[0];
        stage.ReqItemsCount[0] = 99; // so that the coins don't end the stage first
        Assert.True(RunUntil(() => warning.activeSelf, 10.1f));
        // Pausing while the warning shows keeps the enemy from coming. Only a new warning in play
        // releases it.
        game.CurrentGameState = GameManager.GameState.pause;
        Host.Run(2.1f);
        Assert.False(enemy.activeSelf);
        game.CurrentGameState = GameManager.GameState.play;
        Assert.True(RunUntil(() => warning.activeSelf, 10.1f));
        Assert.True(RunUntil(() => enemy.activeSelf, 2.1f));
        Assert.False(warning.activeSelf);
        Assert.Equal((10, 1), (Count("sound: Sfx_Alert2"), Count("sound: Ravan")));
        // The enemy comes from the same spawn point as coins, (20, 0.95, 0).
        Assert.Equal(new Vector3(20, 0.95f, 0), enemy.transform.position);
    }

    [Fact]
    public void ThreeHitsEndTheGame()
    {
        GameObject enemy = SceneBuilder.Enemies[0];
        Touch(enemy);
        Assert.False(enemy.activeSelf);
        Assert.Equal((2, 1), (SceneBuilder.HeartsShown(), Count("sound: AppleBite")));
        Assert.Equal(new[] { false, true, false }, stage.Player.Stage1Objects.Select(o => o.activeSelf));
        Touch(enemy);
        Touch(enemy);
        Assert.Equal((0, 0f, GameManager.GameState.dead), (SceneBuilder.HeartsShown(), game.LevelSpeed, game.CurrentGameState));
        Assert.True(game.GameOver.gameObject.activeSelf);
        Assert.Equal(game.scoreDistance.ToString(), game.GameOver.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        int score = game.scoreDistance, coins = game.CoinPooler.pooledObjects.Count(c => c.activeSelf);
        // After death, 12 seconds change neither the score nor the active coins, and no warning
        // sounds.
        Host.Run(12);
        Assert.Equal((score, coins), (game.scoreDistance, game.CoinPooler.pooledObjects.Count(c => c.activeSelf)));
        Assert.Equal(0, Count("Sfx_Alert2"));
    }

    [Fact]
    public void SpawnersPlacePropsEveryInterval()
    {
        ObjectSpawner spawner = SceneBuilder.Props[0];
        GameObject first = spawner.pooler.pooledObjects.Single(p => p.activeSelf);
        Assert.True(first.GetComponent<UnitMovements>().enabled);
        // With RandomRotate on, the model child was turned. The parent prop itself is moved, not
        // rotated.
        Assert.NotEqual(Quaternion.identity, first.transform.GetChild(0).localRotation);
        spawner.RandomRotate = false;
        first.SetActive(false);
        Host.Run(2);
        Assert.True(first.activeSelf);
        // Props appear at stage 0's prop point, (20 + 10, 0.95, 5).
        Assert.Equal(new Vector3(30, 0.95f, 5), first.transform.position);
        Assert.Equal(Quaternion.identity, first.transform.GetChild(0).localRotation);
    }

    [Fact]
    public void UnitsMoveByStageAndLeaveOffScreen()
    {
        // These are the expected moves per 0.02 s frame. Stage 0 gives -0.2, which is -10 per
        // second, stage 1 is slower, and stage 2 moves along -y.
        Vector3[] steps = { new Vector3(-0.2f, 0, 0), new Vector3(-0.15f, 0, 0), new Vector3(0, -0.2f, 0) };
        for (int id = 0; id < 3; id++)
        {
            GameObject enemy = SceneBuilder.Enemies[id];
            enemy.transform.position = new Vector3(40, 40, 0);
            enemy.SetActive(true);
            Host.Frame();
            Vector3 from = enemy.transform.position;
            Host.Frame();
            Vector3 step = enemy.transform.position - from;
            Near(steps[id], step);
            // x = -50 takes a unit off screen on the sideways stages 0 and 1 but not on stage 2. y
            // = -10 does the opposite.
            enemy.transform.position = new Vector3(-50, 40, 0);
            Host.Frame();
            Assert.Equal(id == 2, enemy.activeSelf);
            enemy.transform.position = new Vector3(40, -10, 0);
            enemy.SetActive(true);
            Host.Frame();
            Assert.Equal(id != 2, enemy.activeSelf);
            game.NextStage();
        }
    }

    [Fact]
    public void PoolsHandOutReuseAndGrow()
    {
        ObjectsPooler pool = game.CoinPooler;
        Assert.Equal(5, pool.pooledObjects.Count);
        Assert.All(pool.pooledObjects, c => Assert.Same(stage.PooledObjectsParent, c.transform.parent));
        GameObject first = pool.GetpooledObject();
        // The pool hands out the first inactive copy, so the same object comes back until it is
        // activated.
        Assert.Same(pool.pooledObjects[0], first);
        first.SetActive(true);
        Assert.Same(pool.pooledObjects[1], pool.GetpooledObject());
        pool.pooledObjects.ForEach(c => c.SetActive(true));
        // With all 5 copies active, the pool grows a sixth at index 5. With willGrow off, it
        // returns null instead.
        GameObject grown = pool.GetpooledObject();
        Assert.Same(pool.pooledObjects[5], grown);
        grown.SetActive(true);
        pool.willGrow = false;
        Assert.Null(pool.GetpooledObject());
    }

    [Fact]
    public void PlaySoundFreesItsSourceAfterTheClip()
    {
        game.PlaySound("Ravan", 0.5f, 2);
        GameObject source = game.SoundPooler.pooledObjects[0];
        Assert.Equal(1, Count("sound: Ravan (volume 0.5, pitch 2)"));
        // The source stays busy while the clip plays and is freed at some point between 0.9 s and
        // 1.6 s.
        Host.Run(0.9f);
        Assert.True(source.activeSelf);
        Host.Run(0.7f);
        Assert.False(source.activeSelf);
        game.PlaySound("Nope");
        Assert.Equal(1, Count("Nope --> Not Found!"));
    }

    [Fact]
    public void GroundTileJumpsThreeGapsForward()
    {
        Transform tile = SceneBuilder.Tile.transform;
        // Moving at 0.2 per frame from x 10, the tile needs 150 frames, about 3 s, to reach -20.
        Assert.True(RunUntil(() => tile.position.x <= -20, 3.1f));
        float x = tile.position.x;
        Host.Frame();
        // In that one frame the tile jumps 30 forward and also makes its usual move of -0.2.
        Assert.Equal(x + 30 - 0.2f, tile.position.x, 3);
        Assert.Equal(0, tile.position.y);
    }

    [Fact]
    public void SpinnerTurnsFiveTimesFasterPastTheThreshold()
    {
        Transform spinner = SceneBuilder.Spinner.transform;
        // Reads the turn about y in degrees from the rotation: 2·atan2(y, w)·180/π.
        float Angle() => 2 * MathF.Atan2(spinner.rotation.y, spinner.rotation.w) * 180 / MathF.PI;
        float a = Angle();
        Host.Frame();
        // At 90 degrees per second, one 0.02 s frame turns 1.8 degrees. Past the threshold the
        // turn is five times that, 9 degrees.
        Assert.Equal(1.8f, Angle() - a, 3);
        Assert.True(RunUntil(() => spinner.rotation.y > 0.6944444f, 1));
        a = Angle();
        Host.Frame();
        Assert.Equal(9, Angle() - a, 3);
    }

    [Fact]
    public void AHitShakesTheCameraAndPutsItBack()
    {
        Vector3 stood = Camera.main.transform.position;
        Touch(SceneBuilder.Enemies[0]);
        // For 12 frames after the hit, the camera is jittered within 0.5 on x and y only. The
        // frame after that, it is back where it stood.
        for (int i = 0; i < 12; i++)
        {
            Vector3 off = Camera.main.transform.position - stood;
            Assert.True(off.x != 0 && Math.Abs(off.x) <= 0.5f && Math.Abs(off.y) <= 0.5f && off.z == 0);
            Host.Frame();
        }
        Host.Frame();
        Assert.Equal(stood, Camera.main.transform.position);
    }

    [Fact]
    public void RReloadsAFreshGame()
    {
        GameManager old = game;
        Touch(SceneBuilder.Enemies[0]);
        Host.Run(1);
        Host.Press(KeyCode.R);
        // SceneManager.LoadScene only records the index. The host reloads at the end of that
        // frame, and the following frame runs the new scene's Start.
        Host.Frame();
        Host.Frame();
        Assert.NotSame(old, game);
        Assert.Equal((0, 0, 3, GameManager.GameState.play), (stage.StageID, game.scoreDistance, SceneBuilder.HeartsShown(), game.CurrentGameState));
    }
}
