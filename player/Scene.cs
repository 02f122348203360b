// The host's scene: builds what the Unity scene file and its prefabs would hold, sets every
// field that the scripts use, and runs the frames. Sprites, sounds and materials are named blank
// placeholders.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one built scene and drives it for the host. The constructor makes every object and wires
/// the scripts' fields; Run and Settle step the engine in fixed frames; Tap and Click turn a board
/// cell into a screen click through the camera. OnHelp, read from whether the demo table is active,
/// decides for Settle and Click whether the demo board or the game board is in use, so the same
/// commands work on both. Blocks, Values and Number read state back for the printed screen.
/// </summary>
public class Scene
{
    /// <summary>
    /// Seconds per engine step: a second of game time is about 50 steps, and the float sum can add
    /// or drop one.
    /// </summary>
    public const float Frame = 0.02f;

    /// <summary>
    /// digit is the digit template that FlyScore is given as its score number.
    /// </summary>
    public GameObject root, digit;
    public Camera camera;
    public GameController controller;
    public HitUp game;
    public HitUpDemo demo;
    public BalloonSpawner spawner;
    public Mountain mountain;

    /// <summary>
    /// Builds everything under an inactive root, then activates it: every Awake runs before any
    /// Start. Prefabs stay under an inactive holder.
    /// </summary>
    public Scene()
    {
        root = new GameObject("Scene");
        root.SetActive(false);
        // Its scripts never get Start or Update, since Engine.Step only runs behaviours that are
        // active and enabled.
        GameObject prefabs = Make("Prefabs", root, false);
        camera = Make("Main Camera", root).AddComponent<Camera>();
        // With the stub camera's orthographic size 5 on a 720 by 1280 screen, world (0, 0) maps to
        // screen (360, 640) and the view spans y from -5 to 5.
        camera.transform.localPosition = new Vector3(0, 0, -10);

        digit = Make("Digit", prefabs);
        digit.AddComponent<SpriteRenderer>();

        GameObject block = Make("Block", prefabs);
        block.tag = "Block";
        Draw(block, "block", 0.9f, 0.9f);
        // The collider matches the 0.9 sprite, so Physics2D.OverlapPoint finds a block when a
        // click lands within 0.45 of its centre at scale 1.
        block.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
        Block blockScript = block.AddComponent<Block>();
        blockScript.srNumber = Make("Number", block).AddComponent<SpriteRenderer>();
        blockScript.particle = Particles("Particle", block);

        GameObject hp = Make("Hp", prefabs);
        Draw(hp, "hp", 0.9f, 0.9f);

        GameObject flyScore = Make("FlyScore", prefabs);
        FlyScore fly = flyScore.AddComponent<FlyScore>();
        fly.fontSpace = 0.02f;
        fly.scoreNumber = digit;
        fly.plusIcon = new Sprite("plus", 0.5f, 0.5f);

        GameObject soundPlayer = Make("SoundPlayer", prefabs);
        soundPlayer.AddComponent<AudioSource>();
        soundPlayer.AddComponent<SoundPlayer>();

        GameObject balloon = Make("Balloon", prefabs);
        // Set as the shared material, so a copy that reads material gets its own copy and doesn't
        // recolour the others.
        Draw(balloon, "balloon", 1f, 1.5f).sharedMaterial = new Material("balloon");
        balloon.AddComponent<Animator>();
        Balloon balloonScript = balloon.AddComponent<Balloon>();
        balloonScript.Speed = 2f;
        balloonScript.Cloth1Colors = new List<Color> { new Color(0.98f, 0.6f, 0.4f, 1), new Color(0.18f, 0.66f, 0.87f, 1) };
        balloonScript.Cloth2Colors = new List<Color> { new Color(1, 1, 1, 1), new Color(0.97f, 0.85f, 0.3f, 1) };
        balloonScript.BasketColors = new List<Color> { new Color(0.55f, 0.35f, 0.2f, 1) };
        balloonScript.PackageColors = new List<Color> { new Color(0.5f, 0.45f, 0.75f, 1), new Color(0.48f, 0.64f, 0.25f, 1) };

        GameObject canvas = Make("Canvas", root);
        GameObject panel = Make("PanelBtnGroup", canvas);
        GameObject buttonPause = Make("ButtonPause", panel);
        // Of the two buttons only ButtonPause starts shown; the pause, god, game-over and demo
        // panels below start hidden too.
        GameObject buttonContinue = Make("ButtonContinue", panel, false);
        GameObject pauseUI = Make("PauseUI", canvas, false);
        Text recordList = Make("RecordList", pauseUI).AddComponent<Text>();
        Image soundButton = Make("SoundButton", pauseUI).AddComponent<Image>();
        GameObject godUI = Make("GodUI", canvas, false);
        Text scoreText = Make("ScoreText", canvas).AddComponent<Text>();
        Text bestScoreText = Make("BestScoreText", canvas).AddComponent<Text>();
        Image bestScoreBlk = Make("BestScoreBlk", canvas).AddComponent<Image>();
        Image bestScoreBlkVal = Make("BestScoreBlkVal", canvas).AddComponent<Image>();
        Text versionText = Make("VersionText", canvas).AddComponent<Text>();
        GameObject gameOverUI = Make("GameOverUI", canvas, false);
        GameOverDlg dialog = gameOverUI.AddComponent<GameOverDlg>();
        dialog.score = Make("Score", gameOverUI).AddComponent<Text>();
        dialog.blk = Make("Blk", gameOverUI).AddComponent<Image>();
        dialog.blkval = Make("BlkVal", gameOverUI).AddComponent<Image>();
        GameObject gameDemoUI = Make("GameDemoUI", canvas, false);
        Image mask = Make("Mask", gameDemoUI).AddComponent<Image>();

        GameObject table = Make("GameTable", root);
        // The same source becomes controller.audioTable, whose playing and mute state the screen
        // reports.
        AudioSource music = table.AddComponent<AudioSource>();
        game = table.AddComponent<HitUp>();
        game.board = Make("Board", table).transform;
        game.board.localPosition = new Vector3(0, 0.5f, 0);
        GameObject hpBar = Make("HpBar", table);
        hpBar.transform.localPosition = new Vector3(0, -3f, 0);
        Draw(hpBar, "hpBar", 5f, 0.6f);
        game.hpBar = hpBar.transform;
        game.comboPS = Particles("ComboPS", table);
        game.hp = hp;
        game.block = block;
        game.godUI = godUI;
        game.flyScore = flyScore;
        game.flyScoreColor = new Color32(255, 255, 255, 255);
        game.gameoverUI = dialog;
        game.soundPlayer = soundPlayer;
        game.gameStart = new AudioClip("gameStart");
        game.gameOver = new AudioClip("gameOver");
        game.hitStart = new AudioClip("hitStart");
        game.hitRandom = new AudioClip("hitRandom");
        game.hitTarget = new AudioClip("hitTarget");
        game.sndBtnDown = new AudioClip("sndBtnDown");
        game.sndBtnUp = new AudioClip("sndBtnUp");
        // Five clear, four combo and three go clips, named with their index, as in clear0 to
        // clear4.
        game.clearSounds = Clips("clear", 5);
        game.comboSounds = Clips("combo", 4);
        game.goSounds = Clips("go", 3);
        game.comboImgs = Enumerable.Range(0, 4).Select(i => new Material("combo" + i)).ToList();
        game.gameGo = new Material("gameGo");
        game.hitStartMaterial = new Material("hitStart");
        game.hitUpValueMaterial = new Material("hitUpValue");
        game.scoreGemColor = new Color32(255, 215, 0, 255);
        game.bestScoreText = bestScoreText;
        game.bestScoreBlk = bestScoreBlk;
        game.bestScoreBlkVal = bestScoreBlkVal;
        game.nameOfSaveData = "GameData";
        game.buttonPause = buttonPause;
        game.buttonContinue = buttonContinue;
        game.pauseUI = pauseUI;
        game.recordListPause = recordList;
        game.scoreText = scoreText;

        // The help demo: the first tap on column 1 of the bottom row merges, the three refills use
        // the list up and no group is left, so the demo ends with the mask.
        GameObject tableDemo = Make("GameTableDemo", root, false);
        AudioSource demoMusic = tableDemo.AddComponent<AudioSource>();
        demo = tableDemo.AddComponent<HitUpDemo>();
        GameObject demoBoard = Make("DemoBoard", tableDemo);
        Draw(demoBoard, "demoBoard", 5f, 2f);
        demo.board = demoBoard.transform;
        demo.block = block;
        demo.demoBlockVal = new List<int> { 2, 1, 2, 4, 5, 3, 2, 4, 5, 1, 1, 2, 3 };
        demo.soundPlayer = soundPlayer;
        // The demo shares these clips and materials with the game: they are the same objects, not
        // copies.
        demo.hitStart = game.hitStart;
        demo.clearSounds = game.clearSounds;
        demo.hitStartMaterial = game.hitStartMaterial;
        demo.hitUpValueMaterial = game.hitUpValueMaterial;
        // Starts hidden; on help, Settle waits until the demo shows it.
        demo.finger = Make("Finger", demoBoard, false);
        demo.finger.transform.localPosition = new Vector3(-1f, -0.5f, 0);
        demo.mask = mask;

        GameObject background = Make("Background", root);
        spawner = Make("BalloonSpawner", background).AddComponent<BalloonSpawner>();
        // Six units down puts the spawner below the camera's view, whose bottom edge is at y -5.
        spawner.transform.localPosition = new Vector3(0, -6f, 0);
        spawner.BalloonMaxNum = 3;
        spawner.BalloonFly = balloon;
        spawner.MaxY = 13f;
        mountain = Make("Mountain", background).AddComponent<Mountain>();
        GameObject plane = Make("Plane", mountain.gameObject);
        Draw(plane, "plane", 1f, 0.5f);
        mountain.biplano = plane.transform;
        mountain.right = Particles("TrailRight", plane);
        mountain.left = Particles("TrailLeft", plane);
        // Point parents each marker under mountain, so these lines must come after mountain is
        // assigned.
        mountain.path1 = new List<Transform> { Point("Far1", -4f, 3f, 0), Point("Far2", 4f, 3.5f, 10f) };
        mountain.path2 = new List<Transform> { Point("Near1", 5f, 1f, 180f), Point("Near2", -5f, 2f, 170f) };

        // Added last, once every object it points at exists, and all fields are set before the
        // root is activated.
        controller = Make("GameController", root).AddComponent<GameController>();
        controller.PanelBtnGroup = panel;
        controller.GameTable = table;
        controller.gameTableDemo = tableDemo;
        controller.GameOverUI = gameOverUI;
        controller.GameDemoUI = gameDemoUI;
        controller.buttonPause = buttonPause;
        controller.buttonContinue = buttonContinue;
        controller.sndOn = new Sprite("sndOn", 1f, 1f);
        controller.sndOff = new Sprite("sndOff", 1f, 1f);
        controller.sndBtnPauseImg = soundButton;
        controller.audioTable = music;
        controller.audioTableDemo = demoMusic;
        controller.versionText = versionText;

        // Start for each script waits for the first Engine.Step, which Settle or Run gives.
        root.SetActive(true);
    }

    GameObject Make(string name, GameObject parent, bool active = true)
    {
        GameObject g = new GameObject(name);
        // Parenting first makes the localPosition set later relative to the parent.
        g.transform.parent = parent.transform;
        g.SetActive(active);
        return g;
    }

    static SpriteRenderer Draw(GameObject g, string sprite, float width, float height)
    {
        SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
        sr.sprite = new Sprite(sprite, width, height);
        return sr;
    }

    ParticleSystem Particles(string name, GameObject parent)
    {
        GameObject g = Make(name, parent);
        g.AddComponent<ParticleSystemRenderer>();
        return g.AddComponent<ParticleSystem>();
    }

    Transform Point(string name, float x, float y, float angle)
    {
        Transform t = Make(name, mountain.gameObject).transform;
        t.localPosition = new Vector3(x, y, 0);
        t.rotation = Quaternion.Euler(0, 0, angle);
        return t;
    }

    static List<AudioClip> Clips(string name, int count)
    {
        // Each clip is named by its prefix plus its index, starting at 0.
        return Enumerable.Range(0, count).Select(i => new AudioClip(name + i)).ToList();
    }

    public void Run(float seconds)
    {
        // A zero or negative length runs no frame.
        for (float t = 0; t < seconds; t += Frame) {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// The demo table starts inactive, so this is false until the help screen shows it.
    /// </summary>
    bool OnHelp { get { return demo.gameObject.activeSelf; } }

    /// <summary>
    /// Runs game time until the game takes taps again or its game-over dialog is up, at most 60
    /// seconds; on help, until the finger or the mask shows, at most 5.
    /// </summary>
    public void Settle()
    {
        // Engine.Click only presses the mouse on the next frame, so without these frames the game
        // could still report taps open from before the click, and Settle would return before the
        // tap had landed.
        Run(0.3f);
        // The limit is checked again on each pass, so it switches between 5 and 60 seconds if the
        // help table shows or hides mid-loop.
        for (float t = 0; t < (OnHelp ? 5 : 60); t += Frame) {
            if (OnHelp ? demo.finger.activeSelf || demo.mask.enabled : game.GetCanClick() || game.gameoverUI.gameObject.activeSelf) {
                return;
            }
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Clicks the block at that column and row of the board on screen (row 0 at the bottom), then
    /// settles. False when there is no such block.
    /// </summary>
    public bool Tap(int column, int row)
    {
        if (!Click(column, row)) {
            return false;
        }
        Settle();
        return true;
    }

    public bool Click(int column, int row)
    {
        // The help demo's width is boardHNum; the game's board is square, boardSize on a side.
        int width = OnHelp ? demo.boardHNum : game.boardSize;
        // Cell index is column + row * width: with width 5, column 2 of row 3 is 17. A row outside
        // the board finds no block.
        Block target = Blocks(OnHelp ? demo.board : game.board).FirstOrDefault(b => b.blockIdx == column + row * width);
        // The column check matters because a wide column wraps: with width 5, column 6 of row 0
        // would give index 6, the cell at column 1 of row 1.
        if (column < 0 || column >= width || target == null) {
            return false;
        }
        // Clicks the block's centre, turned into screen coordinates by the scene camera.
        Engine.Click(camera.WorldToScreenPoint(target.transform.position));
        return true;
    }

    public static IEnumerable<Block> Blocks(Transform board)
    {
        // Children without a Block, such as the demo's finger, are skipped.
        return Enumerable.Range(0, board.childCount).Select(i => board.GetChild(i).GetComponent<Block>()).Where(b => b != null);
    }

    /// <summary>
    /// The values on a board by cell, -1 where there is no block.
    /// </summary>
    public static int[] Values(Transform board, int cells)
    {
        int[] values = Enumerable.Repeat(-1, cells).ToArray();
        foreach (Block b in Blocks(board)) {
            // If two blocks share an index, the later child's value wins.
            values[b.blockIdx] = b.blockValue;
        }
        return values;
    }

    /// <summary>
    /// The value that a digit sprite stands for, -1 for any other sprite.
    /// </summary>
    public static int Number(Sprite digit)
    {
        return System.Array.IndexOf(Block.numSprites, digit);
    }
}
