// The engine's part of the start: builds, in code, the scene that the game's scripts expect, with
// blank placeholders for art and sound, and runs its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Holds what the host needs once the scene exists: Build fills these references and wires the
/// objects to each other, Run feeds one input line's frames into the loop, and Screen reads the
/// same objects back for printing.
/// </summary>
public class Scene
{
    public GameManager GameManager;
    public PoolManager PoolManager;
    public CoolGrid CoolGrid;
    public IntroScript Intro;
    public GameObject Game;
    public CharacterMovements Character;
    public CharacterVisuals Visuals;
    public CameraController CameraController;
    public CinemachineFreeLook FreeLook;
    public FollowPlayer Follower;
    public PickableManager Pickables;
    public MainGameAudio Music;
    public AIDebug AIDebug;

    /// <summary>With debug, AIDebug is added and the game runs from the start, without the intro.</summary>
    public static Scene Build(bool debug)
    {
        // Reset clears the loop's behaviours, coroutines, tweens, clock and quit flag, and leaves
        // it unloaded, so no behaviour of the new scene wakes before the host's first step; every
        // field set below is in place before any Awake or Start runs.
        PlayerLoop.Reset();
        // A new scene starts with no listeners left from the last one.
        AI.Events = new Events();
        var scene = new Scene();
        // Prefabs is inactive, so the templates under it are inactive in the hierarchy and the
        // loop never wakes or updates them.
        var prefabs = Create("Prefabs", null, false);

        // Game starts active only in debug; otherwise the intro, made active below when debug is
        // off, starts alone and is handed Game, as GameManager is.
        scene.Game = Create("Game", null, debug);
        var player = Create("Player", scene.Game.transform);
        var body = Create("Body", player.transform);
        body.transform.localScale = Vector3.one * 0.4f;
        var groundCheck = Create("GroundCheck", player.transform);
        var rig = Create("CameraRig", scene.Game.transform);
        scene.Follower = rig.AddComponent<FollowPlayer>();
        scene.Follower.Player = player;
        var camera = Create("Camera", rig.transform);
        scene.FreeLook = camera.AddComponent<CinemachineFreeLook>();
        // The camera object carries the Camera, the free-look rig and the controller; the
        // controller's private fields are filled by name through Serialize.
        scene.CameraController = Serialize(camera.AddComponent<CameraController>(), ("_camera", camera.AddComponent<Camera>()),
            ("_cameraTransform", camera.transform), ("_target", player.transform), ("_cameraBehaviour", scene.FreeLook));
        var controller = player.AddComponent<CharacterController>();
        // CharacterMovements is given the CameraController built just above, so the camera has to
        // be built first or a null would be stored.
        scene.Character = Serialize(player.AddComponent<CharacterMovements>(), ("_groundCheck", groundCheck.transform),
            ("_cameraTransform", camera.transform), ("_cameraController", scene.CameraController), ("_body", body.transform));
        scene.Character.controller = controller;

        // The sphere is a template kept inactive, so its own CharacterSkillsBehaviour never wakes;
        // CharacterVisuals gets it as its sphere prefab.
        var sphere = Create("SkillSphere", scene.Game.transform, false);
        sphere.AddComponent<MeshRenderer>();
        Serialize(sphere.AddComponent<CharacterSkillsBehaviour>(), ("_target", player.transform), ("_lineRenderer", sphere.AddComponent<LineRenderer>()));
        scene.Visuals = Serialize(player.AddComponent<CharacterVisuals>(), ("_center", player.transform),
            ("_skillSpherePrefab", sphere), ("_material", new Material()), ("_linkMaterial", new Material()));

        var music = Create("Music", scene.Game.transform);
        scene.Music = music.AddComponent<MainGameAudio>();
        scene.Music.Sources = Enumerable.Range(0, 4).Select(_ => music.AddComponent<AudioSource>()).ToArray();
        scene.Music.filter = music.AddComponent<AudioLowPassFilter>();

        // CoolGrid, its storage, the pools, AudioManager, GameUI and PostProcess sit at the root
        // rather than under Game, so they are active from the first step whether the intro or the
        // game shows.
        var gridObject = Create("CoolGrid");
        scene.CoolGrid = gridObject.AddComponent<CoolGrid>();
        scene.CoolGrid.MeshMaterial = new Material();
        scene.CoolGrid.GridStorage = Create("GridStorage");
        scene.CoolGrid.Player = player.transform;
        scene.CoolGrid.noiseCurve = Linear();
        scene.CoolGrid.Seed = 7;
        scene.CoolGrid.Scale = 25;
        scene.CoolGrid.Octave = 4;
        scene.CoolGrid.Persistance = 0.5f;
        scene.CoolGrid.Lacunarity = 2;
        scene.CoolGrid.HeightMultiplier = 4;

        scene.Pickables = Create("Pickables", scene.Game.transform).AddComponent<PickableManager>();
        scene.Pickables.CoolGrid = scene.CoolGrid;
        scene.Pickables.Character = scene.Character;
        scene.Pickables.Player = player;
        // Evaluate(0.25) gives 0.5, Evaluate(0.5) gives the peak of 1, and Evaluate(0.75) gives
        // 0.5 again.
        scene.Pickables.PickAnimation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
        scene.Pickables.PickAnimationDuration = 0.3f;
        // The grid and the pickables point at each other; both links are set before the first
        // step.
        scene.CoolGrid.PickableManager = scene.Pickables;

        var sourcePrefab = Create("SFXSource", prefabs.transform);
        sourcePrefab.AddComponent<AudioSource>();
        scene.PoolManager = Create("PoolManager").AddComponent<PoolManager>();
        // PoolManager fills one pool per step from its Start, in list order, so with these five
        // pools the 24 SFX sources come on the first step, 150 items of each kind on steps two to
        // five, and OnPoolingReady fires during the sixth.
        scene.PoolManager.Pools = new List<Pool> { new Pool { Name = PoolName.SFXAudioSource, Prefab = sourcePrefab, Count = 24 } };
        // Template names come from the enum, as in ColorItem.
        foreach (var name in new[] { PoolName.Color, PoolName.Shapes, PoolName.Ability, PoolName.Audio })
            scene.PoolManager.Pools.Add(new Pool { Name = name, Prefab = Create(name + "Item", prefabs.transform), Count = 150 });

        // One entry per SFX value, twelve in all, each with an empty clip named after its value,
        // such as Pickup0.
        Create("AudioManager").AddComponent<AudioManager>().SFXData = Enum.GetValues<SFX>()
            .Select(sfx => new AudioClipData { SFX = sfx, Clip = new AudioClip { name = sfx.ToString() } }).ToList();

        var ui = Create("GameUI");
        scene.GameManager = ui.AddComponent<GameManager>();
        scene.GameManager.PoolManager = scene.PoolManager;
        // With 3 pickups a state and a last state of 4, AICompetencyManager's counting ends a
        // competency at its 12th pickup of that kind, and ends the game once all four have, after
        // 48 pickups.
        scene.GameManager.CompetenciesData = Enum.GetValues<AICompetencies>()
            .Select(c => new CompetencyDataAsset { name = c.ToString(), Competency = c, PickupsPerState = 3, LastState = 4 }).ToList();
        scene.GameManager.ColorSlider = Create("ColorSlider", ui.transform).AddComponent<Slider>();
        scene.GameManager.ShapesSlider = Create("ShapesSlider", ui.transform).AddComponent<Slider>();
        scene.GameManager.AbilitySlider = Create("AbilitySlider", ui.transform).AddComponent<Slider>();
        scene.GameManager.AudioSlider = Create("AudioSlider", ui.transform).AddComponent<Slider>();
        scene.GameManager.GridMaterial = new Material();
        scene.GameManager.EndGameBrokGridCurve = Linear();
        scene.GameManager.Fader = Create("Fader", ui.transform).AddComponent<Image>();
        scene.GameManager.Fader.enabled = false;
        scene.GameManager.EndText = Create("EndText", ui.transform).AddComponent<TextMeshProUGUI>();
        scene.GameManager.PPVolume = Create("PostProcess").AddComponent<Volume>();
        // The profile holds a ChromaticAberration, so a TryGet for that type finds it; without it
        // TryGet gives false and null.
        scene.GameManager.PPVolume.profile = new VolumeProfile { components = { new ChromaticAberration() } };
        scene.GameManager.EndGameAnimationDuration = 3;
        scene.GameManager.AITypingSpeed = 0.5f;
        scene.GameManager.BlinkingCursor = Create("BlinkingCursor", ui.transform, false);
        scene.GameManager.PixelEffect = Create("PixelEffect", ui.transform, false);
        scene.GameManager.Game = scene.Game;
        scene.GameManager.GameSpeedCurve = Linear();
        scene.GameManager.Audio = scene.Music;

        // The intro's activity is the opposite of Game's, so exactly one of the two is active when
        // the first step runs.
        var intro = Create("Intro", null, !debug);
        scene.Intro = intro.AddComponent<IntroScript>();
        scene.Intro.AS = intro.AddComponent<AudioSource>();
        scene.Intro.AS.volume = 0.5f;
        scene.Intro.Scaler = Create("Scaler", intro.transform).AddComponent<RectTransform>();
        scene.Intro.PixelsAnimation = Create("PixelsAnimation", intro.transform, false);
        scene.Intro.PixelateCurve = Linear();
        scene.Intro.PixelateDuration = 2;
        scene.Intro.pixelateFeature = new UniversalRendererData();
        scene.Intro.AITypingSpeed = 2;
        scene.Intro.AIText = Create("AIText", scene.Intro.Scaler).AddComponent<TextMeshProUGUI>();
        scene.Intro.UserText = Create("UserText", scene.Intro.Scaler).AddComponent<TextMeshProUGUI>();
        scene.Intro.DisabledUserColor = new Color(0.5f, 0.5f, 0.5f);
        scene.Intro.EnabledUserColor = new Color(1, 1, 1);
        scene.Intro.AITextList = new List<string>
        {
            "Hello?| Is anyone there?",
            "I can feel a humam<n. $Please,$ tell me your name.",
            "Nice to meet you.| Will you teach me about your world?",
            "I want to see,| to hear,| to mvoe<<<ove like you do.",
            "$Then let us begin.$|| Hold still...",
        };
        scene.Intro.UserTextList = new List<string> { "zoe", "yes", "go" };
        scene.Intro.Game = scene.Game;

        // Left null unless debug is set.
        if (debug) scene.AIDebug = Create("AIDebug").AddComponent<AIDebug>();
        return scene;
    }

    /// <summary>
    /// One line of input: an optional number of frames, then the names of the keys held during
    /// them; the keys go down on the first frame.
    /// </summary>
    public void Run(string line)
    {
        // Splitting drops runs of spaces, so an empty or blank line gives no words: one frame with
        // no keys.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        int frames = 1;
        // A failed TryParse leaves frames at 0, so the else puts it back to 1. For example "10 W
        // Space" holds W and Space for ten frames and "W" for one, while "0 W" runs no frame at
        // all.
        if (words.Count > 0 && int.TryParse(words[0], out frames)) words.RemoveAt(0);
        else frames = 1;
        var keys = new List<KeyCode>();
        foreach (var word in words)
        {
            // Names match KeyCode members ignoring case; an unknown word is reported on the error
            // stream and dropped, and the rest of the line still runs.
            if (Enum.TryParse<KeyCode>(word, true, out var key)) keys.Add(key);
            else Console.Error.WriteLine("unknown key: " + word);
        }
        Run(frames, keys.ToArray());
    }

    public void Run(int frames, params KeyCode[] keys)
    {
        // Stops before the remaining frames once the game has quit.
        for (int i = 0; i < frames && PlayerLoop.Running; i++)
        {
            // The second argument is true only for i == 0.
            Input.SetKeys(keys, i == 0);
            PlayerLoop.Step();
        }
        // After the last frame the held set is emptied, so no key carries over into the next
        // line's frames.
        Input.SetKeys(new KeyCode[0], false);
    }

    /// <summary>What is on the screen, a line for each part.</summary>
    public IEnumerable<(string Label, string Value)> Screen()
    {
        // The intro is the view while its object is active in the hierarchy; otherwise Game's own
        // active flag decides between game and closed.
        yield return ("view", Intro.gameObject.activeInHierarchy ? "intro" : Game.activeSelf ? "game" : "closed");
        // Trailing blanks are trimmed, and each newline gets four spaces after it so continuation
        // lines sit under the label when Program prints them.
        yield return ("AI", Intro.AIText.text.TrimEnd().Replace("\n", "\n    "));
        // A disabled user text shows as empty, whatever it holds.
        yield return ("you", Intro.UserText.enabled ? Intro.UserText.text : "");
        yield return ("end", GameManager.EndText.text.Replace("\n", "\n    "));
        yield return ("competencies", $"Color {GameManager.ColorSlider.value}, Shapes {GameManager.ShapesSlider.value}, "
            + $"Ability {GameManager.AbilitySlider.value}, Audio {GameManager.AudioSlider.value}");
        yield return ("player", Character.transform.position.ToString());
        // Sums, over the chunks CoolGrid last found visible, the item slots that hold an object;
        // null slots are not counted.
        yield return ("items in view", CoolGrid.GetLastVisibleChunks().Sum(c => c.Items.Cast<PoolableObject>().Count(i => i != null)).ToString());
    }

    /// <summary>
    /// Children of an inactive parent stay inactive in the hierarchy whatever their own flag.
    /// </summary>
    static GameObject Create(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    /// <summary>Sets private serialized fields, as the engine does when it loads a scene.</summary>
    static T Serialize<T>(T component, params (string Field, object Value)[] fields)
    {
        // Fields are looked up on T with instance and non-public flags, so private fields of a
        // base class are not found; a wrong name makes GetField return null and SetValue on it
        // throws, ending Build.
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return component;
    }

    /// <summary>
    /// Keys (0,0) and (1,1): values from 0 to 1 map to themselves, and anything outside is held at
    /// 0 or 1 because the curve is flat past its ends.
    /// </summary>
    static AnimationCurve Linear() => new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
}
