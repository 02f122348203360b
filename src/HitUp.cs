/*
 * Runs a square number-merging board game. A click applies BlockValUp to the clicked cell, and if
 * that cell plus the connected cells holding its old value plus one number at least three, the
 * others slide into it. The board then refills from above, and new groups of three equal values
 * merge automatically until it settles. Input enters in Update and goes through OnBlockHit and
 * CleanBlock, then continues only through Block animation callbacks (OnDoDelBlockEnd, TidyBoard,
 * OnTidyEnd, AutoCheck). numNeedToMove counts outstanding animations, and canClick blocks clicks
 * until the chain ends. A click that forms no group costs a life; with none left, DoGameOver
 * scores the remaining blocks one value group per round, and records, lives and cell values are
 * saved to a file and reloaded in Start.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Unity component. The static volumes are shared by every PlaySound call (audioVolume) and by
/// ReNew when it starts the music (musicVolume).
/// </summary>
public class HitUp : MonoBehaviour
{
    //音量
    public static float audioVolume = 0.5f;
    /// <summary>
    /// ReNew copies this to the music source each time it starts playback.
    /// </summary>
    public static float musicVolume = 0.5f;

    //血条
    public Transform hpBar;

    //棋盘边框
    public Transform board;

    //棋盘剩余块
    public GameObject hp;

    //棋盘方块
    public GameObject block;

    //棋盘规格
    public int boardSize = 5;

    //棋盘宽度
    private float boardWidth;

    //棋盘块宽度
    private float blockWidth;

    //棋盘块之间的空间
    private float blockSpace;

    //panel位置信息表
    private List<Vector3> hpPoses;

    //棋方块置信息表
    private List<Vector3> blockPoses;

    //棋方块生成点
    private List<Vector3> blockSpawners;

    //方块对象
    private List<Block> blocks;

    //剩余块对象
    private List<GameObject> hps;

    /// <summary>
    /// Set by the first HitUp whose Awake runs; later instances leave it unchanged.
    /// </summary>
    public static HitUp instance;

    /// <summary>
    /// Gate for board input. It is false during merge, slide and refill animations and during
    /// game-over scoring; switching it to true through SetClickEnable also saves the game.
    /// </summary>
    private bool canClick;

    //块数量
    private int numNeedToMove;

    /// <summary>
    /// When true, SubHp returns true without removing a life, so missed clicks are free. Toggled by
    /// CheckGod and cleared in OnDisable and DoGameOver.
    /// </summary>
    private bool isGod;

    // 从左下角，右下角，左上角，右上角点击五次
    private int[] godClickOrder;
    /// <summary>
    /// Sliding window of the most recently clicked cell indexes, never longer than godClickOrder.
    /// </summary>
    private List<int> inputIdxCache;

    //上帝模式ui
    public GameObject godUI;

    //得分预制
    public GameObject flyScore;

    //得分颜色
    public Color32 flyScoreColor;

    /// <summary>
    /// key->BlockValue, value->blockIdx
    /// </summary>
    private Dictionary<int, List<int>> gameoverIdxCache;

    //游戏结束界面
    public GameOverDlg gameoverUI;

    //音频播放器预制
    public GameObject soundPlayer;

    /// <summary>
    /// Played by ReNew only for a fresh game, not when restoring.
    /// </summary>
    public AudioClip gameStart;

    public AudioClip gameOver;
    /// <summary>
    /// Played on every accepted click, before the group check.
    /// </summary>
    public AudioClip hitStart;
    public AudioClip hitRandom;

    public AudioClip hitTarget;

    //按键声效
    public AudioClip sndBtnDown;

    /// <summary>
    /// Played by ReNew, OnGamePause and OnGameContinue, directly or through PlayBtnUpSnd.
    /// </summary>
    public AudioClip sndBtnUp;

    //声音文件列表
    public List<AudioClip> clearSounds;

    /// <summary>
    /// Indexed by combo tier in PlayClearBlkSnd, with the last entry reused for higher tiers.
    /// comboImgs is read with the same index, so it needs at least as many entries.
    /// </summary>
    public List<AudioClip> comboSounds;
    /// <summary>
    /// Cycled per scored value group at game over using comboGameOver % Count, so the first group
    /// uses entry 0.
    /// </summary>
    public List<AudioClip> goSounds;

    //消除方块次数
    private int comboNum;

    /// <summary>
    /// Counts value groups scored in the current game-over sequence; DoGameOver resets it to 0.
    /// </summary>
    private int comboGameOver;

    //相应消除数量所播放的连消材质
    public List<Material> comboImgs;

    /// <summary>
    /// Material given to comboPS for the single particle emitted when a fresh game starts.
    /// </summary>
    public Material gameGo;

    //连消效果
    public ParticleSystem comboPS;

    //方块落下到位效果
    public Material hitStartMaterial;

    //消除效果
    public Material hitUpValueMaterial;

    /// <summary>
    /// The AudioSource on this same object, fetched in Awake. It is paused and resumed with the
    /// game and stopped at game over.
    /// </summary>
    [HideInInspector]
    public AudioSource bkMusicPlayer;

    /// <summary>
    /// Written through SetScore so scoreText stays in step. LoadGameData reads it straight from the
    /// file and then calls SetScore.
    /// </summary>
    private int score;

    //方块最大值
    private int blkMaxValue;

    //最高分
    private int bestScore;

    //最大块值
    private int bestBlockValue;

    public Color32 scoreGemColor;

    public Text bestScoreText;

    /// <summary>
    /// Tinted with the colour of the best block, while bestScoreBlkVal shows its value as
    /// numSprites[value].
    /// </summary>
    public Image bestScoreBlk;

    public Image bestScoreBlkVal;

    /// <summary>
    /// 是否刷新最高分
    /// </summary>
    private bool isNewBestScore;

    //PlayerPrefs中数据的索引
    public string nameOfSaveData;

    /// <summary>
    /// All sprites under Resources/Numbers, loaded once in Awake and indexed directly by block
    /// value. It needs an entry for each reachable value, including the default bestBlockValue of 5
    /// set in LoadGameData.
    /// </summary>
    private Sprite[] numSprites;

    /// <summary>
    /// Its active state doubles as the not-paused flag. Update ignores the mouse while it is
    /// hidden, and ReNew resumes the game when it finds it hidden.
    /// </summary>
    public GameObject buttonPause;

    public GameObject buttonContinue;

    public GameObject pauseUI;

    //5连消次数，10连消次数，15连消次数，20连消次数
    [HideInInspector]
    public int historyCombo5;

    /// <summary>
    /// Best per-game counts of the 10, 15 and 20 combo tiers. Like historyCombo5, they only grow
    /// and are kept across games through the save file.
    /// </summary>
    public int historyCombo10;
    public int historyCombo15;
    public int historyCombo20;

    /// <summary>
    /// Counts for the current game only, reset by ReNew for a fresh game. PlayClearBlkSnd raises
    /// the matching history value whenever a current count passes it.
    /// </summary>
    public int curCombo5;
    public int curCombo10;
    public int curCombo15;
    public int curCombo20;

    //历史最高分
    public int historyPureScore;

    //历史最高块值
    public int historyPureBlock;

    /// <summary>
    /// Receives the rich-text report built by UpdateRecordList.
    /// </summary>
    public Text recordListPause;

    public Text scoreText;

    //游戏中为真，弹出gameoverUI时为假
    public bool isGameing;

    /// <summary>
    /// Init must run here, before Start calls LoadGameData, because loading places blocks and life
    /// markers at the positions Init computes. Clicks start disabled, and passing false does not
    /// save.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        if (numSprites == null)
        {
            numSprites = Resources.LoadAll<Sprite>("Numbers");
        }
        SetClickEnable(false);
        hpPoses = new List<Vector3>();
        blockPoses = new List<Vector3>();
        blockSpawners = new List<Vector3>();
        blocks = new List<Block>();
        hps = new List<GameObject>();
        numNeedToMove = 0;
        score = 0;
        isGod = false;
        // With boardSize 5 these are the two ends of row 4, the two ends of row 0 and the centre
        // cell 12; another size changes which cells they name.
        godClickOrder = new int[] { 20, 24, 0, 4, 12 };
        inputIdxCache = new List<int>();

        gameoverIdxCache = new Dictionary<int, List<int>>();

        bkMusicPlayer = GetComponent<AudioSource>();
        Init();
    }

    /// <summary>
    /// Loads saved state, then pushes the loaded best score and best block to the UI without
    /// comparing.
    /// </summary>
    void Start()
    {
        LoadGameData();
        RefreshBestScore();
    }

    /// <summary>
    /// Closes the pause controls and leaves god mode. SetGodMode(false) only clears the flag and
    /// hides godUI; the current lives are unchanged.
    /// </summary>
    private void OnDisable()
    {
        if (buttonPause != null && buttonPause.activeSelf)
        {
            buttonPause.SetActive(false);
        }
        if (buttonContinue != null && buttonContinue.activeSelf)
        {
            buttonContinue.SetActive(false);
        }
        if (pauseUI != null && pauseUI.activeSelf)
        {
            pauseUI.SetActive(false);
        }
        SetGodMode(false);
    }

    /// <summary>
    /// Input is read only while the pause button is visible and canClick is set. The collider under
    /// the pointer must be tagged Block, and its OnHit is handed OnBlockHit as the callback.
    /// </summary>
    void Update()
    {
        if (buttonPause.activeSelf)
        {
            //运行只在鼠标弹起扣血
            //运行在动画中也不扣血
            //可能鼠标点在一个方格上，按下和弹起不在一个方格上，这样就会扣血
            if (Input.GetMouseButtonUp(0) && canClick)
            {
                Vector2 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Collider2D hit = Physics2D.OverlapPoint(mouseWorldPos);
                if (hit && hit.gameObject.tag == "Block")
                {
                    hit.gameObject.GetComponent<Block>().OnHit(OnBlockHit);
                }
            }
            else if (Input.GetMouseButtonDown(0) && canClick)
            {
                Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Collider2D hit = Physics2D.OverlapPoint(worldPoint);
                if (hit)
                {
                }
            }
        }
    }

    /// <summary>
    /// Lays out the grid from sprite widths: the bar width left after boardSize cells is split into
    /// boardSize + 1 equal gaps. Example with bar width 6, cell width 1 and size 5: gap (6 - 5) / 6
    /// ≈ 0.167, first centre 0.167 + 0.5 - 3 ≈ -2.33, then steps of 1.167.
    /// </summary>
    void Init()
    {
        hpPoses.Clear();
        blockPoses.Clear();
        blockSpawners.Clear();
        SpriteRenderer hpBarRenderer = hpBar.GetComponent<SpriteRenderer>();
        SpriteRenderer hpRenderer = hp.GetComponent<SpriteRenderer>();
        boardWidth = hpBarRenderer.bounds.size.x;
        blockWidth = hpRenderer.bounds.size.x;
        blockSpace = (boardWidth - blockWidth * boardSize) / (boardSize + 1);
        float x = 0;
        //遍历 init panelPos
        for (int i = 0; i < boardSize; i++)
        {
            x = blockSpace + blockWidth / 2 + (blockSpace + blockWidth) * i - boardWidth / 2;
            hpPoses.Add(new Vector3(x, -0.44f, 0));
        }
        float y = 0;
        //遍历 init blockPos
        for (int i = 0; i < boardSize; i++)
        {
            for (int j = 0; j < boardSize; j++)
            {
                x = hpPoses[j].x;
                // Rows reuse the column offsets on y, so the board is square. Index j + i *
                // boardSize is column j, row i, and local y grows with the row.
                y = hpPoses[i].x;
                blockPoses.Add(new Vector3(x, y, 0));
            }
        }
        //遍历 init blockSpawners
        for (int i = 0; i < boardSize; i++)
        {
            x = hpPoses[i].x;
            // Spawn points sit one cell width beyond the last row; TidyBoard drops new blocks from
            // there.
            y = hpPoses[boardSize - 1].x + blockWidth;
            blockSpawners.Add(new Vector3(x, y, 0));
        }
    }

    /// <summary>
    /// Starts a game. With restore true it keeps the loaded board, score and lives and only resumes
    /// play. Clicks are enabled 0.1 s later through TimerCallCanClick, and that also saves.
    /// </summary>
    public void ReNew(bool restore = false)
    {
        isGameing = true;
        PlayBtnUpSnd();
        // A paused game is resumed first.
        if (!buttonPause.activeSelf)
        {
            OnGameContinue();
        }
        if (!bkMusicPlayer.isPlaying)
        {
            bkMusicPlayer.Play();
            bkMusicPlayer.volume = musicVolume;
        }
        if (!restore)
        {
            curCombo5 = 0;
            curCombo10 = 0;
            curCombo15 = 0;
            curCombo20 = 0;
            SetScore(0);
            PlaySound(gameStart, audioVolume);
            isNewBestScore = false;
            //init hps
            foreach (GameObject hpItem in hps)
            {
                if (hpItem != null)
                {
                    Destroy(hpItem);
                }
            }
            hps.Clear();
            GameObject obj = null;
            for (int i = 0; i < boardSize; i++)
            {
                obj = Instantiate(hp, hpBar);
                obj.transform.localPosition = hpPoses[i];
                hps.Add(obj);
            }

            //init blocks
            foreach (Block blk in blocks)
            {
                if (blk != null)
                {
                    Destroy(blk.gameObject);
                }
            }
            blocks.Clear();
            int idx = 0;
            for (int i = 0; i < boardSize; i++)
            {
                for (int j = 0; j < boardSize; j++)
                {
                    obj = Instantiate(block, board);
                    idx = j + i * boardSize;
                    obj.transform.localPosition = blockPoses[idx];
                    blocks.Add(obj.GetComponent<Block>());
                    // Init runs after the Add, so GetNewBlockValue only reads cells already
                    // created: the one to the left and the one in row i - 1.
                    blocks[idx].Init(idx, GetNewBlockValue(idx));
                }
            }
            SaveGameData();
            comboPS.GetComponent<Renderer>().material = gameGo;
            comboPS.Emit(1);
        }
        UpdateBestScore();
        gameoverUI.gameObject.SetActive(false);
        Invoke("TimerCallCanClick", 0.1f);
    }

    void TimerCallCanClick()
    {
        SetClickEnable(true);
    }

    /// <summary>
    /// Picks a random value from 1 to boardSize that differs from the cells at y - 1, x - 1 and,
    /// once it exists, x + 1. Example: y - 1 holds 2 and x - 1 holds 3, so the pick is from {1, 4,
    /// 5}. Each cell is checked against its earlier neighbours during ReNew, so no two adjacent
    /// starting cells match. At most three values are excluded, so with boardSize of 4 or more a
    /// value is always found; otherwise 0 is returned.
    /// </summary>
    int GetNewBlockValue(int idx)
    {
        int ret = 0;
        int x = idx % boardSize;
        int y = idx / boardSize;

        //check against surrounding 筛除数据
        int topValue = (y - 1 >= 0) ? blocks[x + (boardSize) * (y - 1)].blockValue : 0;
        int leftValue = (x - 1 >= 0) ? blocks[x - 1 + (boardSize) * y].blockValue : 0;
        int rightValue = (x + 1 < boardSize && idx + 1 < blocks.Count) ? blocks[x + 1 + (boardSize) * y].blockValue : 0;

        List<int> validValue = new List<int>();
        int temp = 0;
        for (int i = 0; i < boardSize; i++)
        {
            temp = i + 1;
            if (temp == topValue || temp == leftValue || temp == rightValue)
            {
                continue;
            }
            validValue.Add(temp);
        }

        if (validValue.Count > 0)
        {
            ret = validValue[UnityEngine.Random.Range(0, validValue.Count)];
        }

        return ret;
    }

    //血少 1
    bool SubHp()
    {
        // Removes the last life marker and returns false only when none remain. In god mode
        // nothing is removed and true is returned.
        bool passHp = false;
        if (isGod)
        {
            return true;
        }

        if (hps.Count > 0)
        {
            Destroy(hps[hps.Count - 1]);
            hps.RemoveAt(hps.Count - 1);
            passHp = true;
        }
        return passHp;
    }

    /// <summary>
    /// Gives back one life, up to boardSize, placed at the next free slot position. AutoCheck calls
    /// it once per automatic merge.
    /// </summary>
    void AddHp()
    {
        if (hps.Count < boardSize)
        {
            GameObject obj = Instantiate(hp, hpBar);
            obj.transform.localPosition = hpPoses[hps.Count];
            hps.Add(obj);
        }
    }

    /// <summary>
    /// Handles an accepted click on cell bidx holding bval. The group is bidx plus connected cells
    /// holding bval + 1. With three or more members, the clicked cell gets BlockValUp now and the
    /// others animate into it, each reporting to OnDoDelBlockEnd. Example: clicking a 2 beside a 3
    /// that touches another 3 forms a group of three. With fewer members, a life is spent, the
    /// clicked cell still gets BlockValUp, and losing the last life ends the game.
    /// </summary>
    public void OnBlockHit(int bidx, int bval)
    {
        if (!canClick)
        {
            return;
        }

        if (hps.Count < 1 && !isGod)
        {
            return;
        }
        // Blocks further clicks until the chain finishes. Every path below either re-enables
        // clicks or ends the game.
        SetClickEnable(false);
        CheckGod(bidx);
        // comboNum counts merges within this one click's chain and selects clear sounds and combo
        // tiers.
        comboNum = 0;

        PlaySound(hitStart, audioVolume);
        // create a new array 
        int max = boardSize * boardSize;
        var bs = new bool[max];
        for (int i = 0; i < max; i++)
        {
            bs[i] = false;
        }
        List<Block> blks = new List<Block>();
        CleanBlock(bidx, bidx, bval + 1, bs, blks);

        if (blks.Count > 2)
        {
            blocks[bidx].RenderLayerUp();
            blocks[bidx].BlockValUp();
            blocks[bidx].PlayParticle(hitStartMaterial);
            // Counts members other than the clicked cell; OnDoDelBlockEnd completes the merge when
            // this reaches zero.
            numNeedToMove = blks.Count - 1;
            foreach (Block blk in blks)
            {
                if (bidx == blk.blockIdx) continue;
                blk.DoDel(bidx, OnDoDelBlockEnd);
            }
        }
        else
        {
            if (SubHp())
            {
                blocks[bidx].BlockValUp();
                blocks[bidx].PlayParticle(hitStartMaterial);
                if (hps.Count < 1)
                {
                    DoGameOver();
                }
                else
                {
                    UpdateBestScore();
                    SetClickEnable(true);
                }
            }
            else
            {
                DoGameOver();
            }
        }
    }

    /// <summary>
    /// Depth-first flood fill over the four orthogonal neighbours. The starting cell (lastidx ==
    /// bidx) is accepted whatever its value; any other cell must be non-null, unvisited and hold
    /// bval. Each accepted cell's movePath becomes its predecessor's path plus its own world
    /// position, tracing the search route from the start out to it. The bs flags stop any cell from
    /// being added twice.
    /// </summary>
    void CleanBlock(int bidx,int lastidx, int bval, bool[] bs, List<Block> blks)
    {
        if (bs[bidx] || blocks[bidx] == null || (blocks[bidx].blockValue != bval && lastidx!=bidx)) return;
        blks.Add(blocks[bidx]);

        blocks[bidx].movePath.Clear();
        if (lastidx != bidx)
        {
            blocks[bidx].movePath.AddRange(blocks[lastidx].movePath);
        }
        blocks[bidx].movePath.Add(blocks[bidx].transform.position);

        bs[bidx] = true;
        int x = bidx % boardSize;
        int y = bidx / boardSize;
        int nextIdx;
        //left
        if (x - 1 >= 0)
        {
            nextIdx = x - 1 + y * boardSize;
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        //right
        if (x + 1 < boardSize)
        {
            nextIdx = x + 1 + y * boardSize;
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        //top
        if (y - 1 >= 0)
        {
            nextIdx = x + (y - 1) * boardSize;
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        //bottom
        if (y + 1 < boardSize)
        {
            nextIdx = x + (y + 1) * boardSize;
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
    }

    //开始标记，移动方块
    public void OnDoDelBlockEnd(int coreidx, int bidx)
    {
        // Called once per absorbed block, each adding its value × 10, so absorbing two 3s adds 60.
        // The slot is nulled for TidyBoard to fill.
        numNeedToMove--;
        SetScore(score + blocks[bidx].blockValue * 10);//add score
        Destroy(blocks[bidx].gameObject);
        blocks[bidx] = null;
        //若将消除的值累加
        if (numNeedToMove < 1)
        {
            // The core gets BlockValUp when the last block arrives. A click merge therefore
            // applies it twice to the clicked cell, once in OnBlockHit, while an AutoCheck merge
            // applies it once.
            blocks[coreidx].BlockValUp();
            blocks[coreidx].RenderLayerDown();//消除结束后，由于方向不变位置不变，只改变了数值材质，播放完消除动画后调整渲染的层级次序
            blocks[coreidx].PlayParticle(hitUpValueMaterial);
            PlayClearBlkSnd(comboNum);
            // Incremented after the sound, so the first merge of a chain uses index 0.
            comboNum++;
            TidyBoard();
        }
    }

    /// <summary>
    /// Per column, walks rows from 0 upward and keeps a queue of empty slots. Each block met after
    /// a gap moves to the lowest queued slot, and its old slot joins the queue. Example column [A,
    /// -, B, -, C]: B goes to 1, C to 2, and slots 3 and 4 get new blocks from the spawner.
    /// numNeedToMove counts every move started, and OnTidyEnd runs AutoCheck when the last
    /// finishes.
    /// </summary>
    void TidyBoard()
    {
        List<int> emptyPosition = new List<int>();
        int position;
        numNeedToMove = 0;
        for (int i = 0; i < boardSize; i++)
        {
            emptyPosition.Clear();
            //check column by column
            for (int j = 0; j < boardSize; j++)
            {
                //check block position
                position = i + j * boardSize;
                //for empty block, add to emptyPosition
                if (blocks[position] == null)
                {
                    emptyPosition.Add(position);
                }
                //for block, if has (emptyPosition>0), move to emptyPosition[0]
                else if (emptyPosition.Count > 0)
                {
                    blocks[position].movePath.Clear();
                    blocks[position].movePath.Add(board.transform.TransformPoint(blockPoses[emptyPosition[0]]));
                    blocks[position].TidyMove(OnTidyEnd);
                    // Passing only the new index keeps each block's blockIdx equal to its list
                    // position, which AutoCheck and SaveGameData read.
                    blocks[position].Init(emptyPosition[0]);
                    blocks[emptyPosition[0]] = blocks[position];
                    blocks[position] = null;
                    emptyPosition.RemoveAt(0);//the top one is occupied, remove it
                    emptyPosition.Add(position);//add the blank one to the back
                    numNeedToMove++;
                }
            }
            //for emptyPosition.Count > 0, generate new block
            for (int j = 0; j < emptyPosition.Count; j++)
            {
                GameObject obj = Instantiate(block, board);
                position = emptyPosition[j];
                obj.transform.localPosition = blockSpawners[i];
                blocks[position] = obj.GetComponent<Block>();
                // Unlike GetNewBlockValue, refill values ignore neighbours, so refills can create
                // groups that AutoCheck then merges.
                blocks[position].Init(position, UnityEngine.Random.Range(1, boardSize + 1));
                blocks[position].movePath.Clear();
                blocks[position].movePath.Add(board.transform.TransformPoint(blockPoses[emptyPosition[j]]));
                blocks[position].TidyMove(OnTidyEnd);
                numNeedToMove++;
            }
        }
    }

    /// <summary>
    /// Counts down the moves started by TidyBoard; the last one triggers AutoCheck.
    /// </summary>
    public void OnTidyEnd(int coreidx, int bidx)
    {
        numNeedToMove--;
        if (numNeedToMove < 1)
        {
            AutoCheck();
        }
    }

    //clean again if there will be
    void AutoCheck()
    {
        // Scans cells in index order and merges the first group of three or more connected equal
        // values into its lowest-index member, then returns one life. OnDoDelBlockEnd, TidyBoard
        // and OnTidyEnd then call back here. Clicks are re-enabled only when a full scan finds no
        // group.
        UpdateBestScore();
        for (int i = 0; i < blocks.Count; i++)
        {
            var max = boardSize * boardSize;
            var bs = new bool[max];
            for (int j = 0; j < max; j++)
            {
                bs[j] = false;
            }
            List<Block> blks = new List<Block>();
            int lastBidx = blocks[i].blockIdx;
            int bval = blocks[i].blockValue;
            CleanBlock(lastBidx, lastBidx, bval, bs, blks);
            if (blks.Count > 2)
            {
                blocks[lastBidx].RenderLayerUp();
                numNeedToMove = blks.Count - 1;
                foreach (Block blk in blks)
                {
                    if (lastBidx == blk.blockIdx) continue;
                    blk.DoDel(lastBidx, OnDoDelBlockEnd);
                }
                AddHp();
                return;
            }
        }
        SetClickEnable(true);
    }

    /// <summary>
    /// Rebuilds the life bar with boardSize markers; SetGodMode uses it when god mode switches on.
    /// </summary>
    public void OnFullHp()
    {
        //init hps
        foreach (GameObject hpItem in hps)
        {
            if (hpItem != null)
            {
                Destroy(hpItem);
            }
        }
        hps.Clear();
        GameObject obj = null;
        for (int i = 0; i < boardSize; i++)
        {
            obj = Instantiate(hp, hpBar);
            obj.transform.localPosition = hpPoses[i];
            hps.Add(obj);
        }
    }

    //动态刷新分数
    void SetScore(int s)
    {
        score = s;
        scoreText.text = s.ToString();
    }

    /// <summary>
    /// Keeps the last godClickOrder.Length clicked indexes and toggles god mode when they equal
    /// godClickOrder in order, such as clicks 20, 24, 0, 4, 12 with boardSize 5. It runs before the
    /// group check, so those clicks also play out as normal moves.
    /// </summary>
    void CheckGod(int idx)
    {
        inputIdxCache.Add(idx);
        if (inputIdxCache.Count > godClickOrder.Length)
        {
            inputIdxCache.RemoveAt(0);
        }
        if (inputIdxCache.Count != godClickOrder.Length)
        {
            return;
        }

        for (int i = 0; i < inputIdxCache.Count; i++)
        {
            if (inputIdxCache[i] != godClickOrder[i])
            {
                return;
            }
        }
        SetGodMode(!isGod);
    }

    /// <summary>
    /// Lives are refilled only on a switch from off to on; turning it off keeps the current lives.
    /// </summary>
    void SetGodMode(bool god)
    {
        if (!isGod && god)
        {
            OnFullHp();
        }
        isGod = god;
        if (godUI != null)
        {
            godUI.SetActive(isGod);
        }
    }

    ///到达结束
    void DoGameOver()
    {
        // Records the largest block value for the dialog, saves, stops music and leaves god mode.
        // It then groups cell indexes by value and starts the scoring rounds. The dictionary is
        // rebuilt from entries sorted by ascending value, and DoGameOverAddScores takes its first
        // entry each round.
        isGameing = false;
        int val = 0;
        foreach (Block item in blocks)
        {
            if (item.blockValue > val)
            {
                val = item.blockValue;
            }
        }
        blkMaxValue = val;

        //保存游戏数据
        SaveGameData();
        if (bkMusicPlayer.isPlaying)
        {
            bkMusicPlayer.Stop();
        }
        SetGodMode(false);
        comboGameOver = 0;
        PlaySound(gameOver, audioVolume);
        gameoverIdxCache.Clear();
        blocks.ForEach((block) =>
        {
            if (!gameoverIdxCache.ContainsKey(block.blockValue))
            {
                gameoverIdxCache[block.blockValue] = new List<int>();
            }
            gameoverIdxCache[block.blockValue].Add(block.blockIdx);
        });

        gameoverIdxCache = gameoverIdxCache.OrderBy(p => p.Key).ToDictionary(p => p.Key, o => o.Value);
        DoGameOverAddScores();
    }

    /// <summary>
    /// Scores one value group per round: each block shows a flying value × 10 and rotates. The last
    /// rotation's callback adds value × count × 10, removes the group and recurses; for example,
    /// four 2s add 80. With no groups left, DoGameOverEnd shows the dialog.
    /// </summary>
    void DoGameOverAddScores()
    {
        if (gameoverIdxCache.Count > 0)
        {
            List<int> blks = gameoverIdxCache.ElementAt(0).Value;
            int value = gameoverIdxCache.ElementAt(0).Key;
            int count = blks.Count;
            PlaySound(goSounds[comboGameOver % goSounds.Count], audioVolume);
            comboGameOver++;
            for (int i = 0; i < blks.Count; i++)
            {
                GameObject obj = Instantiate(flyScore, blocks[blks[i]].transform.position, blocks[blks[i]].transform.rotation, board);
                obj.GetComponent<FlyScore>().SetScore(value * 10, flyScoreColor);
                blocks[blks[i]].RotateBlock(-180, (btrans) =>
                {
                    // count is captured per round, so each round's rotations count down only their
                    // own group.
                    count--;
                    if (count < 1)
                    {
                        SetScore(score + value * blks.Count * 10);
                        gameoverIdxCache.Remove(value);
                        DoGameOverAddScores();
                    }
                });
            }
        }
        else
        {
            DoGameOverEnd();
        }
    }

    void DoGameOverEnd()
    {
        UpdateBestScore();
        // The palette index is blkMaxValue % (blockColors.Length - 1), as in RefreshBestScore and
        // LoadGameData. With 12 entries, value 13 maps to 13 % 11 = 2.
        gameoverUI.Init(score, Block.ColorHex2Color32(Block.blockColors[blkMaxValue % (Block.blockColors.Length - 1)]), blkMaxValue, isNewBestScore);

        SaveGameData();
    }

    //消除方块声音
    void PlayClearBlkSnd(int idx)
    {
        // idx is the chain's merge count from 0, so idx 4 is the fifth merge. Tiers fire at idx 4,
        // 9, 14, 19 and so on, with i = (idx - 4) / 5 clamped to the last comboSounds entry. Tier
        // 0 counts as a 5-combo, 1 as 10, 2 as 15, and 3 or more as 20; for example, idx 9 gives i
        // = 1 and raises curCombo10. Every merge also plays clearSounds[idx % Count].
        if (idx >= 4 && comboSounds != null && comboSounds.Count > 0)
        {
            int i = (idx - 4) / 5;
            if ((idx - 4) % 5 == 0)
            {
                if (i > comboSounds.Count - 1)
                {
                    i = comboSounds.Count - 1;
                }
                switch (i)
                {
                    case 0:
                        curCombo5++;
                        if (curCombo5 > historyCombo5)
                        {
                            historyCombo5 = curCombo5;
                        }
                        break;
                    case 1:
                        curCombo10++;
                        if (curCombo10 > historyCombo10)
                        {
                            historyCombo10 = curCombo10;
                        }
                        break;
                    case 2:
                        curCombo15++;
                        if (curCombo15 > historyCombo15)
                        {
                            historyCombo15 = curCombo15;
                        }
                        break;
                    default:
                        curCombo20++;
                        if (curCombo20 > historyCombo20)
                        {
                            historyCombo20 = curCombo20;
                        }
                        break;
                }
                UpdateRecordList();
                PlaySound(comboSounds[i], audioVolume);
                comboPS.GetComponent<Renderer>().material = comboImgs[i];
                comboPS.Emit(1);
            }
        }
        idx = idx % clearSounds.Count;
        PlaySound(clearSounds[idx], audioVolume);
    }

    void PlaySound(AudioClip c, float v)
    {
        // With sound enabled, each call instantiates a new soundPlayer object to play the clip.
        if (!GameController.isSoundPlay)
        {
            return;
        }

        GameObject obj = Instantiate(soundPlayer);
        AudioSource source = obj.GetComponent<AudioSource>();
        source.clip = c;
        source.volume = v;
        source.Play();
    }

    public void PlayBtnUpSnd()
    {
        PlaySound(sndBtnUp, audioVolume);
    }

    //刷新最高分
    void UpdateBestScore()
    {
        // Finds the highest block value and the colour of the first cell holding it, then raises
        // the records. historyPure values only update, while bestScore and bestBlockValue also
        // refresh their UI and set isNewBestScore for the game-over dialog. It reads every cell,
        // and each caller here runs it while no slot is null.
        int val = 0;
        Color32 clr = new Color32(255, 255, 255, 255);
        blocks.ForEach((item) =>
        {
            if (item.blockValue > val)
            {
                val = item.blockValue;
                clr = item.blockColor;
            }
        });

        if (score > historyPureScore)
        {
            historyPureScore = score;
        }
        if (val > historyPureBlock)
        {
            historyPureBlock = val;
        }

        if (score > bestScore)
        {
            bestScore = score;
            bestScoreText.text = bestScore.ToString();
            isNewBestScore = true;
        }

        if (val > bestBlockValue)
        {
            bestBlockValue = val;
            bestScoreBlk.color = clr;
            bestScoreBlkVal.sprite = numSprites[bestBlockValue];
            isNewBestScore = true;
        }
        UpdateRecordList();
    }

    void RefreshBestScore()
    {
        // Shows the loaded best values as they are; bestBlockValue indexes numSprites directly.
        bestScoreText.text = bestScore.ToString();
        bestScoreBlk.color = Block.ColorHex2Color32(Block.blockColors[bestBlockValue % (Block.blockColors.Length - 1)]);
        bestScoreBlkVal.sprite = numSprites[bestBlockValue];
    }

    public void OnGamePause()
    {
        PlaySound(sndBtnUp, audioVolume);
        // Hiding buttonPause also stops Update from reading clicks.
        buttonPause.SetActive(false);
        buttonContinue.SetActive(true);
        godUI.SetActive(false);
        pauseUI.SetActive(true);
        bkMusicPlayer.Pause();
    }

    public void OnGameContinue()
    {
        PlaySound(sndBtnUp, audioVolume);
        // OnDoGameContinue restores the UI after 0.1 s, so clicks are read again only after that
        // delay.
        Invoke("OnDoGameContinue", 0.1f);
    }

    void OnDoGameContinue()
    {
        buttonPause.SetActive(true);
        buttonContinue.SetActive(false);
        pauseUI.SetActive(false);
        if (isGod)
        {
            godUI.SetActive(true);
        }
        bkMusicPlayer.UnPause();
    }

    /// <summary>
    /// Removes one cell outside the click flow: no life is spent and no group is needed. After a
    /// full rotation it shows and adds value × 10, nulls the slot and runs TidyBoard. That chain
    /// ends in AutoCheck, which re-enables clicks. Only indexes below blocks.Count are acted on.
    /// </summary>
    public void DelBlock(int blkidx)
    {
        SetClickEnable(false);
        if (blkidx < blocks.Count)
        {
            blocks[blkidx].RotateBlock(-360, (blk) =>
            {
                GameObject obj = Instantiate(flyScore, blk.position, blk.rotation, board);
                // Unity defers Destroy to the end of the frame, so the value is still readable on
                // the next lines.
                obj.GetComponent<FlyScore>().SetScore(blocks[blkidx].blockValue * 10, flyScoreColor);
                Destroy(blocks[blkidx].gameObject);
                SetScore(score + blocks[blkidx].blockValue * 10);
                blocks[blkidx] = null;
                comboNum = 0;
                TidyBoard();
            });
        }
    }

    public void DelRandomBlock()
    {
        // Random.Range with int arguments excludes the maximum, so any of the boardSize ×
        // boardSize cells can be picked.
        DelBlock(UnityEngine.Random.Range(0, boardSize * boardSize));
    }

    void SetClickEnable(bool can = true)
    {
        // Each call with true in this class comes after animations and cascades finish, so the
        // save sees a board with no null slots.
        canClick = can;

        //可点击时保存游戏数据，以确保卸载游戏后上一次退出可以回档
        if (canClick)
        {
            SaveGameData();
        }
    }

    public bool GetCanClick()
    {
        return canClick;
    }

    void UpdateRecordList()
    {
        // Builds the rich-text report for the pause panel: history combo counts, current-game
        // counts, then best score and block. Each line is omitted while its value is zero, and the
        // current local time closes the report.
        string str = "<color=#FEEECC>成绩单</color>" + "\r\n";
        str += "\r\n";
        if (historyCombo5 > 0)
        {
            str += "<color=#FB9966>历史最高5连消次数:" + historyCombo5.ToString() + "</color>" + "\r\n";
        }
        if (historyCombo10 > 0)
        {
            str += "<color=#2EA9DF>历史最高10连消次数:" + historyCombo10.ToString() + "</color>" + "\r\n";
        }
        if (historyCombo15 > 0)
        {
            str += "<color=#8B81C3>历史最高15连消次数:" + historyCombo15.ToString() + "</color>" + "\r\n";
        }
        if (historyCombo20 > 0)
        {
            str += "<color=#FFB11B>历史最高20连消次数:" + historyCombo20.ToString() + "</color>" + "\r\n";
        }
        str += "\r\n";

        string curAttrStr = string.Empty;
        if (curCombo5 > 0)
        {
            curAttrStr += "<color=#7BA23F>当前5连消次数:" + curCombo5.ToString() + "</color>" + "\r\n";
        }
        if (curCombo10 > 0)
        {
            curAttrStr += "<color=#C1328E>当前10连消次数:" + curCombo10.ToString() + "</color>" + "\r\n";
        }
        if (curCombo15 > 0)
        {
            curAttrStr += "<color=#BDC0BA>当前15连消次数:" + curCombo15.ToString() + "</color>" + "\r\n";
        }
        if (curCombo20 > 0)
        {
            curAttrStr += "<color=#A8D8B9>当前20连消次数:" + curCombo20.ToString() + "</color>" + "\r\n";
        }
        curAttrStr += "\r\n";

        string bestRecordStr = string.Empty;
        if (historyPureScore > 0)
        {
            bestRecordStr += "<color=#E1A679>历史最高分:" + historyPureScore.ToString() + "</color>" + "\r\n";
        }
        if (historyPureBlock > 0)
        {
            bestRecordStr += "<color=#81C7D4>历史最高块值:" + historyPureBlock.ToString() + "</color>" + "\r\n";
        }
        bestRecordStr += "\r\n";

        recordListPause.text = str + curAttrStr + bestRecordStr + "\r\n<size=20><color=#FEEECC>" + System.DateTime.Now.ToString() + "</color></size>" + "\r\n";
    }

    public void SaveGameData()
    {
        // Writes every record plus each cell value, keyed BlksData_ followed by blockIdx, to
        // nameOfSaveData.uml in persistentDataPath. The keys must match those read in
        // LoadGameData, and each list entry is read, so the board must be full.
        SaveData sd = new SaveData();
        sd["bestScore"] = bestScore;
        sd["bestBlockValue"] = bestBlockValue;
        sd["historyCombo5"] = historyCombo5;
        sd["historyCombo10"] = historyCombo10;
        sd["historyCombo15"] = historyCombo15;
        sd["historyCombo20"] = historyCombo20;
        sd["historyPureScore"] = historyPureScore;
        sd["historyPureBlock"] = historyPureBlock;
        sd["curCombo5"] = curCombo5;
        sd["curCombo10"] = curCombo10;
        sd["curCombo15"] = curCombo15;
        sd["curCombo20"] = curCombo20;
        sd["score"] = score;
        sd["blkMaxValue"] = blkMaxValue;
        sd["hpnum"] = hps.Count;
        sd["isNewBestScore"] = isNewBestScore;
        sd["isGameing"] = isGameing;
        sd["sndEnable"] = GameController.isSoundPlay;
        blocks.ForEach((item) =>
        {
            sd["BlksData_" + item.blockIdx.ToString()] = item.blockValue;
        });
        sd.Save(Application.persistentDataPath+"/"+nameOfSaveData+ ".uml");
    }

    public void LoadGameData()
    {
        // Defaults come first. Without a file, ShowGameUI(false) is called and the board stays as
        // Awake left it, with no blocks.
        string savePath = Application.persistentDataPath + "/" + nameOfSaveData + ".uml";
        bestScore = 0;
        bestBlockValue = 5;
        historyCombo5 = 0;
        historyCombo10 = 0;
        historyCombo15 = 0;
        historyCombo20 = 0;
        historyPureScore = 0;
        historyPureBlock = 0;
        curCombo5 = 0;
        curCombo10 = 0;
        curCombo15 = 0;
        curCombo20 = 0;
        score = 0;
        blkMaxValue = 0;
        int hpnum = 1;
        isGameing = false;
        bool sndEnable = true;
        if (File.Exists(savePath))
        {
            SaveData sd = SaveData.Load(savePath);
            if (sd != null)
            {
                sd.TryGetValue("bestScore", out bestScore);
                sd.TryGetValue("bestBlockValue", out bestBlockValue);
                sd.TryGetValue("historyCombo5", out historyCombo5);
                sd.TryGetValue("historyCombo10", out historyCombo10);
                sd.TryGetValue("historyCombo15", out historyCombo15);
                sd.TryGetValue("historyCombo20", out historyCombo20);
                sd.TryGetValue("historyPureScore", out historyPureScore);
                sd.TryGetValue("historyPureBlock", out historyPureBlock);
                sd.TryGetValue("curCombo5", out curCombo5);
                sd.TryGetValue("curCombo10", out curCombo10);
                sd.TryGetValue("curCombo15", out curCombo15);
                sd.TryGetValue("curCombo20", out curCombo20);
                sd.TryGetValue("score", out score);
                sd.TryGetValue("blkMaxValue", out blkMaxValue);
                sd.TryGetValue("hpnum", out hpnum);
                sd.TryGetValue("isNewBestScore", out isNewBestScore);
                sd.TryGetValue("isGameing", out isGameing);
                sd.TryGetValue("sndEnable", out sndEnable);
                // A saved sound setting is handed to GameController before the board is rebuilt.
                GameController.instance.SetSndEnable(sndEnable);

                //init blocks
                foreach (Block blk in blocks)
                {
                    if (blk != null)
                    {
                        Destroy(blk.gameObject);
                    }
                }
                blocks.Clear();
                for (int i = 0; i < boardSize * boardSize; i++)
                {
                    int blkVal = 0;
                    sd.TryGetValue("BlksData_" + i.ToString(), out blkVal);
                    GameObject obj = Instantiate(block, board);
                    obj.transform.localPosition = blockPoses[i];
                    blocks.Add(obj.GetComponent<Block>());
                    blocks[i].Init(i, blkVal);
                }
                SetScore(score);

                //init hps
                foreach (GameObject hpItem in hps)
                {
                    if (hpItem != null)
                    {
                        Destroy(hpItem);
                    }
                }
                hps.Clear();
                GameObject obj1 = null;
                // hpPoses holds boardSize entries, so the saved hpnum must lie between 0 and
                // boardSize.
                for (int i = 0; i < hpnum; i++)
                {
                    obj1 = Instantiate(hp, hpBar);
                    obj1.transform.localPosition = hpPoses[i];
                    hps.Add(obj1);
                }

                // isGameing from the file decides between resuming the game UI and showing the
                // game-over dialog with the saved result.
                if (isGameing)
                {
                    GameController.instance.ShowGameUI(true);
                }
                else
                {
                    gameoverUI.Init(score, Block.ColorHex2Color32(Block.blockColors[blkMaxValue % (Block.blockColors.Length - 1)]), blkMaxValue, isNewBestScore);
                }
            }
        }
        else
        {
            GameController.instance.ShowGameUI(false);
        }
    }
}
