/*
 * Drives the whole game through a Play harness that builds the scene, then checks one job of the
 * game per test against that scene. Scene.Run advances a given number of frames with the given
 * keys held. RunUntil repeats frames until a condition holds or a frame limit runs out, and
 * returns whether the condition held. Play.Pickups feeds pickups of one competency straight in, so
 * states can be raised without walking, and the static AI class reaches the managers and events.
 * Each test disposes its Play through using and ends by asserting that play.Exceptions is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One test for each job of the game, through the scene that the start builds.</summary>
public class JobTests
{
    /// <summary>
    /// These are the four pools whose objects are the pickable items; tests count the items that
    /// are out of them, or close them all.
    /// </summary>
    static readonly PoolName[] ItemPools = { PoolName.Color, PoolName.Shapes, PoolName.Ability, PoolName.Audio };

    [Fact]
    public void Intro_TypesTheScriptThenZoomsIntoTheGame()
    {
        // With debug off the run starts in the intro, while the other tests pass debug: true and
        // start straight in the game.
        using var play = new Play(debug: false);
        var intro = play.Scene.Intro;
        foreach (var reply in intro.UserTextList)
        {
            // Any letter, z too, types the next character of the reply; Return sends it once it is typed.
            Assert.True(play.RunUntil(() => intro.UserText.text.StartsWith("you : "), 1000, KeyCode.Z));
            // A Return before the reply is fully typed still types a character, so the reply shows
            // its first letter rather than being sent.
            play.Scene.Run(1, KeyCode.Return);
            Assert.Equal("you : " + reply[0], intro.UserText.text);
            // This presses z reply.Length times on top of the letter Return already typed, one
            // press more than needed. For a reply of 3 letters, 1 + 3 presses would give 4
            // characters, yet the text must equal the 3 letters, so typing stops at the reply's
            // end.
            for (int i = 0; i < reply.Length; i++) play.Scene.Run(1, KeyCode.Z);
            Assert.Equal("you : " + reply, intro.UserText.text);
            // Once the reply is fully typed, Return sends it: the input line empties and the line
            // moves into the AI text with a newline.
            play.Scene.Run(1, KeyCode.Return);
            Assert.Equal("", intro.UserText.text);
            Assert.Contains("you : " + reply + System.Environment.NewLine, intro.AIText.text);
        }
        // After the last reply, the intro carries on by itself until the game object turns active,
        // within 1000 frames.
        Assert.True(play.RunUntil(() => play.Scene.Game.activeSelf, 1000));

        Assert.Contains("I can feel a human. Please, tell me your name.", intro.AIText.text);
        Assert.Contains("to hear, to move like you do.", intro.AIText.text);
        Assert.True(intro.PixelsAnimation.activeSelf);
        // A scale past 10 on the scaler is the zoom into the game.
        Assert.True(intro.Scaler.localScale.x > 10);
        Assert.False(intro.gameObject.activeSelf);
        Assert.True(play.ItemsIn(-20, 20, -20, 20) > 0);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void GameStart_ResetsThenSpawnsItemsAroundTheOrigin()
    {
        using var play = new Play(debug: true);
        var scene = play.Scene;
        // State is dirtied first so the reset can be seen: a broken effect of 5, a player scale of
        // 2, the third music source at full volume, and Color raised by three pickups.
        scene.GameManager.GridMaterial.SetFloat("_BrokenEffect", 5);
        play.Player.localScale = Vector3.one * 2;
        scene.Music.Sources[2].volume = 1;
        Play.Pickups(AICompetencies.Color, 3);

        AI.StartGame();

        Assert.Equal(0, scene.GameManager.GridMaterial.GetFloat("_BrokenEffect"));
        Assert.True(play.Player.localScale == Vector3.one);
        // After the reset only the first music source plays.
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, scene.Music.Sources.Select(s => s.volume));
        Assert.Equal(0, AI.CompetencyManager.Competencies[AICompetencies.Color].State);
        var items = ItemPools.SelectMany(p => AI.PoolManager.GetPool(p).Objects).Where(po => po.IsOut).ToList();
        Assert.NotEmpty(items);
        // Every item out of the four pools lies in the 40 by 40 square around the origin, so none
        // spawned outside it.
        Assert.Equal(items.Count, play.ItemsIn(-20, 20, -20, 20));
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Terrain_MakesChunksAroundThePlayerAndShowsThoseInView()
    {
        using var play = new Play(debug: false);
        var grid = play.Scene.CoolGrid;
        // Two frames let the grid make its chunks around the player.
        play.Scene.Run(2);

        // 7 by 7 chunks are made; the four corners lie beyond ChunkMaxView.
        Assert.Equal(45, grid.GetLastVisibleChunks().Count);
        // Chunks are indexed from -3 to 3 around the origin chunk, so (3, 3) is a corner.
        Assert.False(grid.GetChunk(new Vector2(3, 3)).IsVisible());
        var chunk = grid.GetChunk(Vector2.zero);
        var mesh = chunk.GO.GetComponent<MeshFilter>().mesh;
        Assert.Same(mesh, chunk.GO.GetComponent<MeshCollider>().sharedMesh);
        // A grid of 99 by 99 quads has two triangles of 3 indices each per quad, which gives 6 *
        // 99 * 99 indices and 100 by 100 vertices.
        Assert.Equal(6 * 99 * 99, mesh.triangles.Length);
        var noise = chunk.GetCurrentData().Noise;
        // The first vertex is the corner at x -49.5, z 49.5, so a chunk spans 99 units centred on
        // its origin; its height is the noise curve times HeightMultiplier.
        Assert.Equal(new Vector3(-49.5f, grid.noiseCurve.Evaluate(noise[0, 0]) * grid.HeightMultiplier, 49.5f), mesh.vertices[0]);
        // Index 99 * 100 + 99 is the last vertex, which matches noise[99, 99].
        Assert.Equal(grid.noiseCurve.Evaluate(noise[99, 99]) * grid.HeightMultiplier, mesh.vertices[99 * 100 + 99].y);
        Assert.All(chunk.BiomsSpots.Cast<byte>(), b => Assert.InRange(b, 0, 4));

        // 600 units is about six chunk widths of 99, so the player stands in chunk (6, 0) and
        // chunk (0, 0) falls out of view.
        play.Player.position = new Vector3(600, 0, 0);
        play.Scene.Run(2);
        Assert.True(grid.GetChunk(new Vector2(6, 0)).IsVisible());
        Assert.False(chunk.IsVisible());
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Moving_GoesACellAStepAndOpensUpAsTheAILearns()
    {
        using var play = new Play(debug: true);
        // Closing the item pools keeps items out of the walk, so no pickup can raise a competency
        // and change how moves work.
        foreach (var pool in ItemPools) AI.PoolManager.GetPool(pool).Close(true, true);
        var cells = new List<(int, int)>();
        AI.Events.OnCellChanged += (x, y) => cells.Add((x, y));
        // Step holds the keys for one frame, then gives the move 20 free frames to finish.
        void Step(params KeyCode[] keys)
        {
            play.Scene.Run(1, keys);
            play.Scene.Run(20);
        }
        void At(float x, float y, float z) => Assert.True(play.Player.position == new Vector3(x, y, z), play.Player.position.ToString());

        Step(KeyCode.RightArrow);
        At(1, 0, 0);
        Step(KeyCode.W);
        At(1, 0, 1);
        // Each step enters one new cell, and cell (1, 1) is the point x 1, z 1.
        Assert.Equal(new[] { (1, 0), (1, 1) }, cells);
        // Without diagonals only the stronger axis counts, horizontal on a tie.
        Step(KeyCode.RightArrow, KeyCode.UpArrow);
        At(2, 0, 1);

        // Three Ability pickups allow diagonals. The step is still one unit long, split as the
        // square root of 0.5 on each axis.
        Play.Pickups(AICompetencies.Ability, 3);
        Step(KeyCode.RightArrow, KeyCode.UpArrow);
        At(2 + Mathf.Sqrt(0.5f), 0, 1 + Mathf.Sqrt(0.5f));

        // After three more pickups, holding right for 50 frames and then releasing it moves the
        // player 6 units along x.
        Play.Pickups(AICompetencies.Ability, 3);
        float x0 = play.Player.position.x;
        play.Scene.Run(50, KeyCode.RightArrow);
        play.Scene.Run(1);
        Assert.Equal(x0 + 6, play.Player.position.x, 2);

        // The third set of three Ability pickups allows jumping. Space lifts the player above 1
        // within 10 frames, and the player is back on the ground at 0 within 100.
        Play.Pickups(AICompetencies.Ability, 3);
        play.Scene.Run(1, KeyCode.Space);
        play.Scene.Run(10);
        Assert.True(play.Player.position.y > 1);
        play.Scene.Run(100);
        Assert.Equal(0, play.Player.position.y);

        Assert.False(play.Scene.FreeLook.enabled);
        // The free-look camera turns on only once Shapes has had 12 pickups.
        Play.Pickups(AICompetencies.Shapes, 12);
        Assert.True(play.Scene.FreeLook.enabled);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Camera_LooksDownFollowsThePlayerAndPullsInAtTheEnd()
    {
        using var play = new Play(debug: true);
        var camera = play.Scene.CameraController.transform;
        // The camera starts at an arbitrary rotation, to show that it gets overwritten.
        camera.rotation = Quaternion.Euler(10, 20, 30);
        play.Scene.Run(1, KeyCode.D);
        play.Scene.Run(20);

        // After the player moves, the camera looks straight down, at 90 on x and 0 on y.
        Assert.Equal(90, camera.eulerAngles.x, 3);
        Assert.Equal(0, camera.eulerAngles.y, 3);
        var follower = play.Scene.Follower.transform;
        // The follower sits 3 units above and 5 behind the player, pitched down 33 degrees.
        Assert.True(follower.position == play.Player.position + new Vector3(0, 3, -5));
        Assert.Equal(33, follower.eulerAngles.x, 3);

        AI.EndGame();
        // EndGame pulls the bottom orbit in, to height 1 and radius 3.
        Assert.Equal(1, play.Scene.FreeLook.m_Orbits[2].m_Height);
        Assert.Equal(3, play.Scene.FreeLook.m_Orbits[2].m_Radius);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void PickingUp_PullsInItemsWithinReachAndMovesTheWindow()
    {
        using var play = new Play(debug: true);
        // The AI learns nothing here, so moves stay a cell a step and no competency's items vanish.
        foreach (var competency in AI.CompetencyManager.Competencies.Values) competency.Data.PickupsPerState = 1000;
        // Fills every cell within reach of cell (1, 0): x from -1 to 3, y from -2 to 2.
        for (int x = -1; x < 4; x++)
        {
            for (int y = -2; y < 3; y++)
            {
                // A chunk's cell index is the world cell minus the chunk's corner; spot value 1 is
                // written into each of these cells.
                var chunk = play.Scene.CoolGrid.GetChunkFromPos(x, y, out var corner);
                chunk.BiomsSpots[(int)(x - corner.x), (int)(y - corner.y)] = 1;
            }
        }
        // Items are spawned after the spots are written, so every filled cell gets one.
        play.Scene.Pickables.SpawnFirstPickables();
        // 5 by 5 cells gives the 25 items expected within reach.
        var inReach = Enumerable.Range(-1, 5).SelectMany(x => Enumerable.Range(-2, 5).Select(y => play.ItemAt(x, y))).ToList();
        Assert.DoesNotContain(null, inReach);
        int pickups = 0;
        AI.Events.OnitemPickUp += _ => pickups++;

        // One step right to cell (1, 0) picks up all 25 items, two cells either side on both axes.
        play.Scene.Run(1, KeyCode.RightArrow);
        play.Scene.Run(30);
        Assert.Equal(25, pickups);
        Assert.Equal(0, play.ItemsIn(-1, 4, -2, 3));
        // Picked items stay in their pool but their objects are deactivated.
        Assert.All(inReach, po => Assert.False(po.GameObject.activeSelf));

        // Past two cells from the last update, the column behind is cleared and the one ahead filled.
        Assert.True(play.ItemsIn(-20, -17, -20, 20) > 0);
        Assert.Equal(0, play.ItemsIn(20, 23, -20, 20));
        Assert.True(play.RunUntil(() => play.Player.position.x >= 2.5f, 100, KeyCode.RightArrow));
        play.Scene.Run(20);
        // Reaching x 2.5 moves the window one column: the left column empties and the right one
        // fills.
        Assert.Equal(0, play.ItemsIn(-20, -17, -20, 20));
        Assert.True(play.ItemsIn(20, 23, -20, 20) > 0);

        // Cleared cells fill again when the player comes back, those first spawned and those spawned on the way.
        Assert.True(play.RunUntil(() => play.Player.position.x <= 0.5f, 200, KeyCode.LeftArrow));
        play.Scene.Run(20);
        Assert.True(play.ItemsIn(-20, -17, -20, 20) > 0);
        Assert.Equal(0, play.ItemsIn(20, 23, -20, 20));
        Assert.True(play.RunUntil(() => play.Player.position.x >= 2.5f, 200, KeyCode.RightArrow));
        play.Scene.Run(20);
        Assert.True(play.ItemsIn(20, 23, -20, 20) > 0);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Learning_RaisesStatesThatChangeTheGame()
    {
        using var play = new Play(debug: true);
        var changes = new List<(AICompetencies, int, int)>();
        AI.Events.OnCompetencyStateChange += (c, o, n) => changes.Add((c, o, n));

        // Three pickups raise Color from state 0 to 1 with exactly one change event, and the
        // slider shows the new state.
        Play.Pickups(AICompetencies.Color, 3);
        Assert.Equal((AICompetencies.Color, 0, 1), Assert.Single(changes));
        Assert.Equal(1, play.Scene.GameManager.ColorSlider.value);

        // Six Ability pickups reach state 2. The player then harvests 2 cells, and its first child
        // shrinks to 0.6.
        Play.Pickups(AICompetencies.Ability, 6);
        Assert.Equal(2, play.Scene.Character.NbHarversCells);
        Assert.Equal(0.6f, play.Player.GetChild(0).localScale.x, 3);
        Assert.Equal(2, play.Scene.GameManager.AbilitySlider.value);

        Play.Pickups(AICompetencies.Audio, 3);
        play.Scene.Run(110);
        // At Audio state 1 the music is unchanged after 110 frames; only state 2 brings in the
        // second source.
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, play.Scene.Music.Sources.Select(s => s.volume));
        Play.Pickups(AICompetencies.Audio, 3);
        play.Scene.Run(110);
        Assert.Equal(new[] { 1f, 1f, 0f, 0f }, play.Scene.Music.Sources.Select(s => s.volume));

        // At its last state Color ends: its items vanish and no more spawn.
        var colorItems = AI.PoolManager.GetPool(PoolName.Color).Objects;
        Assert.Contains(colorItems, po => po.IsOut);
        // Nine more pickups take Color from state 1 to 4 at three a state, so 12 pickups end a
        // competency.
        Play.Pickups(AICompetencies.Color, 9);
        Assert.Equal((AICompetencies.Color, 3, 4), changes.Last());
        Assert.True(AI.CompetencyManager.Competencies[AICompetencies.Color].IsEnded);
        Assert.DoesNotContain(colorItems, po => po.IsOut);
        // Once Color has ended, its pool hands out nothing.
        Assert.Null(AI.PoolManager.GetPoolable(PoolName.Color, 1));
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void SkillVisuals_AddASphereForEachStateGainedAndRemoveOneLost()
    {
        using var play = new Play(debug: true);
        // The spheres are the player's children that carry CharacterSkillsBehaviour.
        List<GameObject> Spheres() => Enumerable.Range(0, play.Player.childCount).Select(i => play.Player.GetChild(i).gameObject)
            .Where(go => go.GetComponent<CharacterSkillsBehaviour>() != null).ToList();
        Color Albedo(GameObject sphere) => sphere.GetComponent<MeshRenderer>().material.GetColor("_Albedo");

        Play.Pickups(AICompetencies.Color, 3);
        Play.Pickups(AICompetencies.Shapes, 3);
        play.Scene.Run(10);
        Assert.Equal(2, Spheres().Count);
        // Each sphere's albedo is its skill's colour divided by 1.5, and the spheres come in the
        // order their states were gained.
        Assert.Equal(Utils.SkillToColor(AICompetencies.Color) / 1.5f, Albedo(Spheres()[0]));
        Assert.Equal(Utils.SkillToColor(AICompetencies.Shapes) / 1.5f, Albedo(Spheres()[1]));
        Assert.NotEqual(Albedo(Spheres()[0]), Albedo(Spheres()[1]));
        // The spheres orbit between 1.25 and 2 units from the player.
        Assert.All(Spheres(), s => Assert.InRange(Vector3.Distance(s.transform.position, play.Player.position), 1.25f, 2.0f));

        // Firing a state drop directly removes Color's sphere and leaves the Shapes sphere.
        AI.Events.Fire_OnCompetencyStateChange(AICompetencies.Color, 1, 0);
        Assert.Equal(Utils.SkillToColor(AICompetencies.Shapes) / 1.5f, Albedo(Assert.Single(Spheres())));
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Sound_PlaysPickupAndTypingSoundsThroughThePool()
    {
        using var play = new Play(debug: true);
        var sources = AI.PoolManager.GetPool(PoolName.SFXAudioSource).Objects;

        // Two pickups take two sound sources out of the SFX pool, each with a pitch near 1.
        Play.Pickups(AICompetencies.Shapes, 2);
        var pickupSounds = sources.Where(po => po.IsOut).Select(po => po.AudioSource).ToList();
        Assert.Equal(2, pickupSounds.Count);
        Assert.All(pickupSounds, s => Assert.InRange(s.pitch, 0.9f, 1.1f));

        AI.AudioManager.PlayRandomTypingSound();
        // The typing sound takes a further source, quieter than full volume and pitched lower.
        var typing = Assert.Single(sources.Where(po => po.IsOut).Select(po => po.AudioSource).Except(pickupSounds));
        Assert.InRange(typing.volume, 0.5f, 0.8f);
        Assert.InRange(typing.pitch, 0.2f, 0.8f);

        // A destroyed music object no longer hears the Audio competency.
        Object.Destroy(play.Scene.Music.gameObject);
        // A jump from state 0 to 2 would bring in the second source, but the volumes stay as they
        // were.
        AI.Events.Fire_OnCompetencyStateChange(AICompetencies.Audio, 0, 2);
        play.Scene.Run(110);
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, play.Scene.Music.Sources.Select(s => s.volume));
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void End_StartsOnceAllFourHaveEndedAndQuits()
    {
        using var play = new Play(debug: true);
        var manager = play.Scene.GameManager;
        // Ending three competencies at 12 pickups each is not yet enough for the end.
        foreach (var competency in new[] { AICompetencies.Color, AICompetencies.Shapes, AICompetencies.Ability })
            Play.Pickups(competency, 12);
        play.Scene.Run(10);
        Assert.DoesNotContain("End of Game", play.Logs);

        Play.Pickups(AICompetencies.Audio, 12);
        // The fourth competency ending logs the end at once.
        Assert.Contains("End of Game", play.Logs);
        float lowestPitch = 1, mostBroken = 0;
        play.RunUntil(() =>
        {
            // Clamping against the running bound keeps a running minimum floored at -1, and the
            // next line keeps a running maximum. For example, pitch 0.4 after 0.5 gives 0.4, and a
            // later 0.7 still leaves 0.4.
            lowestPitch = Mathf.Clamp(play.Scene.Music.Sources[0].pitch, -1, lowestPitch);
            mostBroken = Mathf.Clamp(manager.GridMaterial.GetFloat("_BrokenEffect"), mostBroken, float.MaxValue);
            return manager.EndText.text.Length > 0;
        }, 400);
        // Before the end text shows, the music pitch falls below -0.9 and the broken effect rises
        // past 900.
        Assert.True(lowestPitch < -0.9f);
        Assert.True(mostBroken > 900);
        Assert.True(manager.Fader.enabled);
        Assert.True(manager.BlinkingCursor.activeSelf);

        // The game finishes within 1500 frames, shown by PlayerLoop no longer running.
        Assert.True(play.RunUntil(() => !PlayerLoop.Running, 1500));
        Assert.Equal("Human user data gathered.\n Sending to Mother Brain...", manager.EndText.text);
        Assert.True(manager.PixelEffect.activeSelf);
        Assert.False(play.Scene.Game.activeSelf);
        Assert.Empty(play.Exceptions);
    }

    [Fact]
    public void Debug_StartsTheGameAndItsPickupsRaiseAllFour()
    {
        // With autoPickups on, the debug run feeds in pickups until all four competencies end
        // within 3000 frames, logging each pickup and state change.
        using var play = new Play(debug: true, autoPickups: true);
        var competencies = AI.CompetencyManager.Competencies.Values;
        Assert.True(play.RunUntil(() => competencies.All(c => c.IsEnded), 3000));
        Assert.Contains("Pick an item : Audio", play.Logs);
        Assert.Contains("Audio change state : from 3 to 4", play.Logs);
        Assert.Empty(play.Exceptions);
    }
}
