using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's part: picks the song by its path in the song list and loads it into the music player.
/// A path not in the list leaves the player unloaded.
/// </summary>
public class SongLoader : MonoBehaviour
{
    public const float SongLength = 180;
    public string path;

    void Awake()
    {
        Item song;
        if (RemoteFilesData.instance.songList.TryGetValue(path, out song))
            SuperpoweredSDK.instance.LoadSong(SongLength);
        else
            song = new Item { path = path };
        CoreData.instance.currentSong = song;
    }
}

/// <summary>
/// Builds in code the scene the engine would load: the managers, the stand-ins, the UI, the ball, the block
/// prefab, the camera rig with the collector and the death trigger, and the boost road. Art is blank.
/// </summary>
public static class Scene
{
    const float Deep = 100000;

    public static void Build(string songPath, bool autoPlay)
    {
        EngineLoop.Reset();

        Add<RemoteFilesData>("RemoteFilesData");
        Configuration config = Add<Configuration>("Configuration");
        config.isAutoPlay = autoPlay;
        config.defaultCurve = Curve(0, 0, 0.6f, 1);
        Add<LocalizationManager>("LocalizationManager");
        CoreData core = Add<CoreData>("CoreData");
        core.ballMaterials = new[] { new Material("ball-0") };
        core.carnivalMaterial = new Material("ball-carnival");
        Add<SuperpoweredSDK>("SuperpoweredSDK");
        Add<SongLoader>("SongLoader").path = songPath;
        Add<AdsManager>("AdsManager");
        Add<AnalyticHelper>("AnalyticHelper");
        SoundManager sound = Add<SoundManager>("SoundManager");
        sound.source = sound.gameObject.AddComponent<AudioSource>();
        sound.impactExtend = new AudioClip("impact-extend");
        sound.checkPoint = new AudioClip("checkpoint");
        sound.die = new AudioClip("die");
        sound.diamond = new AudioClip("diamond");
        SceneFader fader = Add<SceneFader>("SceneFader");
        fader.canvas = Make("Canvas", fader.transform);
        BGManager bg = Add<BGManager>("BGManager");
        bg.crowd = Add<ParticleSystem>("Crowd", bg.transform);
        bg.background = Add<SpriteRenderer>("Background", bg.transform);
        TopBar top = Add<TopBar>("TopBar");
        top.scoreText = Add<Text>("Score", top.transform);
        top.diamondText = Add<Text>("Diamonds", top.transform);
        Add<FirebaseSDK>("FirebaseSDK");
        Add<CoreUser>("CoreUser");

        UIController ui = Add<UIController>("UI");
        ui.gameui = Make("TapToStart", ui.transform);
        ui.continueui = Make("Continue", ui.transform, false);
        ui.gameover = Make("GameOver", ui.transform, false);
        ui.levelUI = Add<LevelUI>("LevelUI", ui.transform);
        ui.levelUI.progressBar = Add<Image>("ProgressBar", ui.levelUI.transform);
        ui.levelUI.levelText = Add<Text>("Level", ui.levelUI.transform);

        GameController game = Add<GameController>("GameController");
        game.overlay = Add<Image>("Overlay", ui.transform);
        game.overlay.gameObject.SetActive(false);

        TextMesh scoreEffect = Add<TextMesh>("ScoreEffect");
        scoreEffect.tag = "ScoreEffect";
        scoreEffect.gameObject.AddComponent<Animation>();
        scoreEffect.gameObject.AddComponent<BoxCollider>();
        scoreEffect.gameObject.SetActive(false);

        Physics2 ph = BuildBall(scoreEffect);
        GameObject rig = BuildCameraRig();
        ph.boostRoad = BuildBoostRoad();

        Spawner spawner = Add<Spawner>("Spawner");
        spawner.block = BuildBlock();
        spawner.boostObj = Make("Booster", null, false);
        spawner.followCamera = rig;
        spawner.bgsIm = new Image[0];
        spawner.colorSet = new[] { Colors(0.9f, 0.3f, 0.4f), Colors(0.3f, 0.6f, 0.9f), Colors(0.4f, 0.8f, 0.4f) };
        spawner.comboColors = new[] { Color.white };

        BoliderEffect bolider = Add<BoliderEffect>("Bolider");
        bolider.ps = bolider.gameObject.AddComponent<ParticleSystem>();
    }

    static Physics2 BuildBall(TextMesh scoreEffect)
    {
        GameObject go = Make("Ball");
        Add<MeshRenderer>("Sphere", go.transform).sharedMaterials = new[] { new Material("ball") };
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>();
        Ball ball = go.AddComponent<Ball>();
        Physics2 ph = go.AddComponent<Physics2>();
        ph.flyCurve = Curve(0, 0, 1, 1);
        ball.ph = ph;
        ball.scoreEffect = scoreEffect;
        ball.playerFlyScore = Add<ParticleSystem>("FlyScore", go.transform);
        ball.listLine = new List<BackgroundLine>();
        ball.listBoostLine = new List<BackgroundBoost>();
        for (int i = 0; i < 2; i++)
        {
            BackgroundLine line = Add<BackgroundLine>("Line" + i);
            line.gameObject.AddComponent<Animation>();
            ball.listLine.Add(line);
            BackgroundBoost boost = Add<BackgroundBoost>("BoostLine" + i);
            boost.ps = boost.gameObject.AddComponent<ParticleSystem>();
            ball.listBoostLine.Add(boost);
        }
        return ph;
    }

    /// <summary>
    /// The camera rig; the collector sits well below it and recycles the blocks left behind; the death
    /// trigger sits between them, so a ball that misses falls into it. The trigger's top, 4.2 below the rig,
    /// lies half-way between two limits found in trial runs. When a boost ends the rig is level with the ball's
    /// peak and the fifth block about three below it; a block a NonStop stage left at half height must meet the
    /// falling ball (up to 1.6 a frame) a frame before the trigger does: the top must lie over 3.6 below the rig.
    /// A ball that misses the second block falls back toward block 0, about 6 below the rig then; it must meet
    /// the trigger no later than block 0's box (in one frame the trigger, made before the blocks, goes first):
    /// the top must lie less than 4.8 below the rig.
    /// </summary>
    static GameObject BuildCameraRig()
    {
        GameObject rig = Make("Follow");
        SpriteRenderer glow = Add<SpriteRenderer>("GlowEffect", rig.transform);
        Add<SpriteRenderer>("Inner", glow.transform);
        glow.gameObject.SetActive(false);
        Add<Camera>("Main Camera", rig.transform).transform.localPosition = new Vector3(0, 6, -10);
        GameObject explosion = Make("BoostExplosion", rig.transform, false);
        Add<SpriteRenderer>("Ring0", explosion.transform);
        Add<SpriteRenderer>("Ring1", explosion.transform);
        Box(Add<Colletor>("Colletor", rig.transform).gameObject, new Vector3(0, -24, 0), new Vector3(400, 10, Deep)).AddComponent<Rigidbody>();
        Box(Add<DeathTrigger>("DeathTrigger", rig.transform).gameObject, new Vector3(0, -5.2f, 0), new Vector3(400, 2, Deep));
        rig.AddComponent<Follow>();
        return rig;
    }

    static GameObject BuildBoostRoad()
    {
        GameObject road = Make("BoostRoad", null, false);
        for (int i = 0; i < 10; i++)
        {
            Diamond d = MakeDiamond("RoadDiamond" + i, road.transform, Vector3.zero);
            d.tag = "BoostRoad";
            d.isBoostDiamond = true;
        }
        return road;
    }

    /// <summary>The block prefab; it waits inactive until the spawner lays it out.</summary>
    static GameObject BuildBlock()
    {
        GameObject block = Make("Block", null, false);
        Block b = block.AddComponent<Block>();
        b.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, -1), new Keyframe(1, 0));
        b.curve_moving = Curve(0, -1, 1, 1);
        Add<SpriteRenderer>("Shadow", block.transform);

        // The box stands a unit above and below the block's top and bottom, so that a ball falling fast
        // can't pass it between two frames, and lands before it reaches the death trigger.
        GameObject square = Box(Make("Square", block.transform), Vector3.zero, new Vector3(1, 3, Deep));
        square.tag = "Block";
        square.transform.localScale = new Vector3(4, 1, 4);
        square.AddComponent<Animation>();
        Make("SpriteMask", square.transform);
        Add<MeshRenderer>("Clylinder", square.transform).sharedMaterials = Materials("bottom", "body", "top");
        GameObject sub = Make("ClylinderSub", square.transform, false);
        Add<MeshRenderer>("Model", sub.transform).sharedMaterials = Materials("bottom", "body", "top");
        Add<MeshRenderer>("Cone", square.transform).sharedMaterials = Materials("cone");

        LineBreak line = Box(Make("LineBreak", block.transform, false), new Vector3(0, 3, 0), new Vector3(400, 4, Deep)).AddComponent<LineBreak>();
        line.textmesh = Add<TextMesh>("Text", line.transform);
        line.textObj = line.textmesh.gameObject;
        line.lineObj = Make("Line", line.transform);

        Make("PS-Hit", block.transform, false).AddComponent<ParticleSystem>();

        GameObject combo = Box(Make("Combo", block.transform, false), Vector3.zero, new Vector3(120, 60, Deep));
        combo.tag = "Combo";
        combo.AddComponent<MeshRenderer>().sharedMaterials = Materials("ring", "tint");
        Add<ParticleSystem>("Particles", combo.transform);

        MakeDiamond("Diamond", block.transform, new Vector3(0, 3, 0)).gameObject.SetActive(false);
        GameObject extra = Make("DiamondExtra", block.transform);
        for (int i = 1; i <= 4; i++)
            MakeDiamond(i.ToString(), extra.transform, new Vector3(-7.5f + 3 * i, 3, 0)).gameObject.SetActive(false);

        GameObject flags = Make("Flags", block.transform);
        foreach (string flag in new[] { "Switching", "HyperJump", "Boost", "Hit" })
            Make(flag, flags.transform, false);
        return block;
    }

    static Diamond MakeDiamond(string name, Transform parent, Vector3 position)
    {
        GameObject go = Box(Make(name, parent), Vector3.zero, new Vector3(2, 2, Deep));
        go.transform.localPosition = position;
        Diamond d = go.AddComponent<Diamond>();
        d.model = Make("Model", go.transform);
        d.effect = Add<ParticleSystem>("Effect", go.transform);
        return d;
    }

    static ColorSet Colors(float r, float g, float b)
    {
        return new ColorSet
        {
            blockBody = new Color(r, g, b),
            blockBottom = new Color(r * 0.5f, g * 0.5f, b * 0.5f),
            combo = new Color(1, 1, 1, 0.2f),
            fog = new Color(r * 0.2f, g * 0.2f, b * 0.2f),
            clone = new Color(r, g, b, 0.5f)
        };
    }

    static Material[] Materials(params string[] names)
    {
        return System.Array.ConvertAll(names, n => new Material(n));
    }

    static AnimationCurve Curve(float t0, float v0, float t1, float v1)
    {
        return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }

    static GameObject Box(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return go;
    }

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }
}
