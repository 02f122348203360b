/*
 * Plays a scripted demo of a merge puzzle on a grid of blocks, whose values come in a fixed order
 * from demoBlockVal. Awake measures the board and block sprites to work out every cell position,
 * and ReNew fills the grid and enables clicks. A click collects the connected group starting from
 * the clicked block. Groups of three or more slide into that block and are destroyed, and the
 * block's value rises. TidyBoard then drops blocks into gaps and spawns new ones, and AutoCheck
 * repeats the clearing for any same-value group. The shared numNeedToMove counter gates each
 * phase, since it holds the number of animations still running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HitUpDemo : MonoBehaviour {

    public Transform board;

    public GameObject block;

    public int boardHNum = 5;

    public int boardVNum = 2;

    public List<int> demoBlockVal;

    private List<int> demoBlockValCache;

    private float boardWidth;

    private float boardHeight;

    private float blockWidth;

    private float blockSpace;

    private List<Vector3> blockPoses;

    private List<Vector3> blockSpawners;

    private List<Block> blocks;

    private bool canClick;

    private int numNeedToMove;

    public GameObject soundPlayer;

    public AudioClip hitStart;

    public List<AudioClip> clearSounds;

    private int comboNum;

    private int comboGameOver;

    public float audioVolume = 0.5f;

    public Material hitStartMaterial;

    public Material hitUpValueMaterial;

    [HideInInspector]
    public AudioSource bkMusicPlayer;

    public GameObject finger;

    public Image mask;

    private void Awake() {
        canClick = false;
        blockPoses = new List<Vector3>();
        blockSpawners = new List<Vector3>();
        blocks = new List<Block>();
        numNeedToMove = 0;
        bkMusicPlayer = GetComponent<AudioSource>();
        demoBlockValCache = new List<int>();
        Init();
    }


    void Start() {

    }


    void Update() {
        // Only a left-button release counts, and only while canClick is set. The world point under
        // the cursor is tested against 2D colliders, and only objects tagged Block react;
        // OnBlockHit is handed to the block as its callback.
        if (Input.GetMouseButtonUp(0) && canClick) {
            Vector2 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Collider2D c = Physics2D.OverlapPoint(mpos);
            if (c && c.gameObject.tag == "Block") {
                c.gameObject.GetComponent<Block>().OnHit(OnBlockHit);
            }
        }

    }

    private void Init() {
        blockPoses.Clear();
        blockSpawners.Clear();
        SpriteRenderer bsr = board.GetComponent<SpriteRenderer>();
        SpriteRenderer blsr = block.GetComponent<SpriteRenderer>();
        boardWidth = bsr.bounds.size.x;
        boardHeight = bsr.bounds.size.y;
        blockWidth = blsr.bounds.size.x;
        // The gap is the same before, between and after every block in a row, e.g. board 10 wide,
        // block 1.6, 5 columns: (10 - 8) / 6 ≈ 0.333.
        blockSpace = (boardWidth - blockWidth * boardHNum) / (boardHNum + 1);
        float bPosX = 0f;
        float bPosY = 0f;
        for (int i = 0; i < boardVNum; ++i) {
            for (int j = 0; j < boardHNum; ++j) {
                // X positions are local to the board's centre, e.g. column 0 with the numbers
                // above: 0.333 + 0.8 - 5 ≈ -3.867.
                bPosX = blockSpace + blockWidth / 2f + (blockSpace + blockWidth) * j - boardWidth / 2f;
                // Rows reuse the horizontal gap and block width, so cells are square. Row 0 is the
                // lowest row and index j + i * boardHNum grows upward.
                bPosY = blockSpace + blockWidth / 2f + (blockSpace + blockWidth) * i - boardHeight / 2f;
                blockPoses.Add(new Vector3(bPosX, bPosY, 0f));
            }
        }

        for (int i = 0; i < boardHNum; ++i) {
            bPosX = blockPoses[i].x;
            // Each column's spawn point sits one block width above the top row, so new blocks fall
            // in from there.
            bPosY = blockPoses[(boardVNum - 1) * boardHNum].y + blockWidth;
            blockSpawners.Add(new Vector3(bPosX, bPosY, 0f));
        }
    }

    public void ReNew() {
        mask.enabled = false;
        // The scripted values are copied so that each replay draws the same sequence from the
        // start.
        demoBlockValCache.Clear();
        for (int i = 0; i < demoBlockVal.Count; i++) {
            demoBlockValCache.Add(demoBlockVal[i]);
        }
        if (!bkMusicPlayer.isPlaying) {
            bkMusicPlayer.Play();
            bkMusicPlayer.volume = HitUp.musicVolume;
        }


        foreach (Block blk in blocks) {
            if (blk != null) {
                Destroy(blk.gameObject);
            }
        }
        blocks.Clear();
        GameObject obj;
        int bidx = 0;
        for (int i = 0; i < boardVNum; ++i) {
            for (int j = 0; j < boardHNum; ++j) {
                obj = Instantiate(block, board);
                bidx = j + i * boardHNum;
                obj.transform.localPosition = blockPoses[bidx];
                blocks.Add(obj.GetComponent<Block>());
                blocks[bidx].Init(bidx, GetNewBlockValue());
            }
        }
        // Clicks and the hint finger come on only after a 0.1 second delay, called by method name.
        Invoke("TimerCallCanClick", 0.1f);
    }

    private void TimerCallCanClick() {

        finger.SetActive(true);
        canClick = true;
    }

    private int GetNewBlockValue() {
        int res = 0;
        // Once the scripted values are used up, new blocks get the value 0.
        if (demoBlockValCache.Count > 0) {
            res = demoBlockValCache[0];
            demoBlockValCache.RemoveAt(0);
        }
        return res;
    }

    public void OnBlockHit(int bidx, int bval) {
        // This also blocks new clicks while deletion, tidy or cascade animations are running.
        if (!canClick) {
            return;
        }

        canClick = false;
        finger.SetActive(false);
        comboNum = 0;
        PlaySound(hitStart, HitUp.audioVolume);
        int size = boardHNum * boardVNum;
        bool[] checkResult = new bool[size];
        for (int i = 0; i < size; ++i) {
            checkResult[i] = false;
        }
        List<Block> cleanLst = new List<Block>();
        // The clicked block always joins the group because lastidx equals bidx, while its
        // neighbours must hold bval + 1.
        CleanBlock(bidx, bidx, bval + 1, checkResult, cleanLst);
        // A group needs at least three blocks. The clicked block stays put, so only the others are
        // counted as pending moves.
        if (cleanLst.Count > 2) {
            blocks[bidx].RenderLayerUp();
            blocks[bidx].BlockValUp();
            blocks[bidx].PlayParticle(hitStartMaterial);
            numNeedToMove = cleanLst.Count - 1;
            foreach (Block blk in cleanLst) {
                if (bidx != blk.blockIdx) {
                    blk.DoDel(bidx, OnDoDelBlockEnd);
                }
            }
        } else {
            canClick = true;
            finger.SetActive(true);
        }

    }

    private void CleanBlock(int bidx, int lastidx, int bval, bool[] bs, List<Block> blks) {
        // A cell is skipped if it was already visited or is empty, or, unless it is the start
        // cell, if its value differs from bval.
        if (bs[bidx] || blocks[bidx] == null || (blocks[bidx].blockValue != bval && lastidx != bidx)) {
            return;
        }

        blks.Add(blocks[bidx]);
        blocks[bidx].movePath.Clear();
        if (lastidx != bidx) {
            // A block's movePath is its parent's path plus its own position, so it records the
            // chain of world positions from the start block to this one.
            blocks[bidx].movePath.AddRange(blocks[lastidx].movePath);
        }
        blocks[bidx].movePath.Add(blocks[bidx].transform.position);

        bs[bidx] = true;
        // The index is split into column and row, e.g. with 5 columns index 7 gives column 2, row
        // 1.
        int fx = bidx % boardHNum;
        int fy = bidx / boardHNum;
        int nextIdx = 0;
        if (fx - 1 >= 0) {
            nextIdx = ((fx - 1) + fy * boardHNum);
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        if (fx + 1 < boardHNum) {
            nextIdx = ((fx + 1) + fy * boardHNum);
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        if (fy - 1 >= 0) {
            nextIdx = (fx + (fy - 1) * boardHNum);
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
        if (fy + 1 < boardVNum) {
            nextIdx = (fx + (fy + 1) * boardHNum);
            CleanBlock(nextIdx, bidx, bval, bs, blks);
        }
    }

    /// <summary>
    /// Each finished deletion clears its cell. When the last one ends, the core block gains a value
    /// and plays its effect, a combo sound is played, and the board is tidied.
    /// </summary>
    public void OnDoDelBlockEnd(int coreidx, int bidx) {
        numNeedToMove--;
        Destroy(blocks[bidx].gameObject);
        blocks[bidx] = null;
        if (numNeedToMove < 1) {
            blocks[coreidx].BlockValUp();
            blocks[coreidx].RenderLayerDown();
            blocks[coreidx].PlayParticle(hitUpValueMaterial);
            PlayClearBlkSnd(comboNum);
            comboNum++;
            TidyBoard();
        }
    }

    private void TidyBoard() {
        List<int> voidList = new List<int>();
        int position = 0;
        numNeedToMove = 0;
        // Each column is scanned bottom-up, and voidList keeps its empty cells in order. A block
        // above a gap moves to the lowest gap, and its old cell becomes a gap. For example, with
        // row 0 empty and row 1 full, the row 1 block moves to row 0 and row 1 becomes the gap.
        for (int i = 0; i < boardHNum; ++i) {
            voidList.Clear();
            for (int j = 0; j < boardVNum; ++j) {
                position = i + j * boardHNum;
                if (blocks[position] == null) {
                    voidList.Add(position);
                } else if (voidList.Count > 0) {
                    blocks[position].movePath.Clear();
                    blocks[position].movePath.Add(board.TransformPoint(blockPoses[voidList[0]]));
                    blocks[position].TidyMove(OnTidyEnd);
                    blocks[position].Init(voidList[0]);
                    blocks[voidList[0]] = blocks[position];
                    blocks[position] = null;
                    voidList.RemoveAt(0);
                    voidList.Add(position);
                    numNeedToMove++;
                }

            }
            // Gaps left at the top of the column get new blocks that start at the column's spawner
            // and move to their cells, each counted as a pending move.
            for (int j = 0; j < voidList.Count; ++j) {

                GameObject obj = Instantiate(block, board);
                position = voidList[j];
                obj.transform.localPosition = blockSpawners[i];
                blocks[position] = obj.GetComponent<Block>();
                blocks[position].Init(position, GetNewBlockValue());

                blocks[position].movePath.Clear();
                blocks[position].movePath.Add(board.TransformPoint(blockPoses[voidList[j]]));
                blocks[position].TidyMove(OnTidyEnd);
                numNeedToMove++;

            }
        }
    }

    /// <summary>
    /// The cascade check runs only after every tidy move has finished.
    /// </summary>
    public void OnTidyEnd(int coreidx, int bidx) {
        numNeedToMove--;

        if (numNeedToMove < 1) {
            AutoCheck();
        }

    }

    private void AutoCheck() {

        // Each cell is tested for a same-value group. The first group of three or more is cleared
        // and the method returns; the cascade goes on through OnDoDelBlockEnd, with comboNum still
        // rising.
        for (int i = 0; i < blocks.Count; ++i) {
            int size = boardHNum * boardVNum;
            bool[] checkResult = new bool[size];
            for (int j = 0; j < size; ++j) {
                checkResult[j] = false;
            }
            List<Block> cleanLst = new List<Block>();
            int bidx = blocks[i].blockIdx;
            int bval = blocks[i].blockValue;
            CleanBlock(bidx, bidx, bval, checkResult, cleanLst);
            if (cleanLst.Count > 2) {
                blocks[bidx].RenderLayerUp();
                numNeedToMove = cleanLst.Count - 1;
                foreach (Block blk in cleanLst) {
                    if (bidx != blk.blockIdx) {
                        blk.DoDel(bidx, OnDoDelBlockEnd);
                    }
                }
                return;
            }
        }
        // With no groups left, the demo ends and the mask covers the board once the scripted
        // values are used up; otherwise clicking is enabled again.
        if (demoBlockValCache.Count == 0) {
            canClick = false;
            mask.enabled = true;
        } else {
            canClick = true;
            finger.SetActive(true);
        }
    }

    private void PlayClearBlkSnd(int idx) {
        // The combo index wraps around the clip list, e.g. with 3 clips combo 4 plays clip 1.
        idx = idx % clearSounds.Count;
        PlaySound(clearSounds[idx], HitUp.audioVolume);
    }

    private void PlaySound(AudioClip c, float v) {
        // Each sound gets its own newly spawned soundPlayer object, and nothing plays while
        // GameController.isSoundPlay is false.
        if (!GameController.isSoundPlay) {
            return;
        }
        GameObject go = Instantiate(soundPlayer);
        AudioSource source = go.GetComponent<AudioSource>();
        source.clip = c;
        source.volume = v;
        source.Play();
    }
}
