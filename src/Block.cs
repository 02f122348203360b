/*
 * Represents one numbered, coloured tile whose value picks both its colour from blockColors and
 * its digit sprite from the shared Numbers sprites. Moves follow movePath, which callers fill; it
 * is consumed from its last element backwards, one leg per coroutine, with a callback chained at
 * the end of each leg. DoDel and TidyMove both run this chain and finish by calling their callback
 * with the passed index and blockIdx. BlockValUp raises the value on a merge, and RotateBlock and
 * PlayParticle add visual effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Block : MonoBehaviour
{
    /// <summary>
    /// Loaded once and shared by every Block and by GetNumSprite; the sprite at index n is the one
    /// used for value n.
    /// </summary>
    static public Sprite[] numSprites=null;    
    /// <summary>
    /// Each entry packs RGBA as 0xRRGGBBAA. Init and BlockValUp index it modulo Length-1, so the
    /// last entry is never picked by a value.
    /// </summary>
    static public uint[] blockColors = new uint[] { 0x00AA90FF , 0xFB9966FF , 0x2EA9DFFF , 0x8B81C3FF , 0xFFB11BFF 
        , 0x7BA23FFF , 0xC1328EFF , 0xBDC0BAFF , 0xA8D8B9FF , 0xE1A679FF , 0x81C7D4FF , 0x986DB2FF , 0x405B55FF 
        , 0xF7D94CFF , 0xF596AAFF , 0x89916BFF , 0x5DAC81FF , 0xEB7A77FF , 0x64363CFF , 0x7B90D2FF , 0xFAD689FF , 
        0xE03C8AFF , 0x86C166FF , 0x8F77B5FF , 0x66BAB7FF , 0xFFFFFFFF };

    public SpriteRenderer srNumber;
    public HitUp hitUp;

    public int blockValue;
    public int blockIdx;
    public Color32 blockColor;

    private SpriteRenderer sprite;

    [HideInInspector]
    public List<Vector3> movePath;

    public ParticleSystem particle;
    public float moveTime = 0.2f;

    private void Awake ()
    {
        if (numSprites == null) {
            numSprites = Resources.LoadAll<Sprite> ("Numbers");
        }

        sprite = GetComponent<SpriteRenderer> ();
        movePath = new List<Vector3> ();
    }

    private void Start ()
    {
    }

    private void Update ()
    {
    }

    static public Sprite GetNumSprite(int val)
    {
        if (numSprites == null) {
            numSprites = Resources.LoadAll<Sprite> ("Numbers");
        }

        return numSprites [val];
    }

    /// <summary>
    /// Shifts out one byte per channel: 0x11223344 gives r 0x11, g 0x22, b 0x33, a 0x44.
    /// </summary>
    static public Color32 ColorHex2Color32(uint c)
    {
        return new Color32 (
            (byte)(c >> 24)  ,
            (byte)((c & 0xFFFFFF) >> 16),
            (byte)((c & 0xFFFF) >> 8) ,
            (byte)(c & 0xFF) 
        );
    }

    public void Init(int idx,int? v = null)
    {
        blockIdx = idx;
        // With no value only the index is set, and colour, sprite and blockValue keep whatever
        // they held before.
        if (v != null) {
            // Colours repeat every Length-1 (25) values: value 27 uses entry 27 % 25 = 2.
            blockColor = ColorHex2Color32(blockColors[(int)v%(blockColors.Length-1)]);
            sprite.color = blockColor;

            srNumber.sprite = numSprites[(int)v];
            blockValue = (int)v;
        }
    }

    public void OnHit(System.Action<int,int> callback)
    {
        callback (blockIdx, blockValue);
    }

    // Del Move
    public void DoDel(int coreidx,System.Action<int,int> endcall)
    {   
        // An empty path does nothing, so endcall is never invoked for a block with no moves.
        if(movePath.Count>0)    //magic number 0
            StartCoroutine (MoveToPos (movePath[movePath.Count-1], moveTime, OnMoveEnd, coreidx, endcall));
    }   

    //Gen Move 
    private IEnumerator MoveToPos(Vector3 pos , float time ,System.Action<int , System.Action<int,int> > callback=null,int coreidx=-1, System.Action<int,int> endcall =null)
    {
        float dur = 0f;
        while (dur < time) {
            dur += Time.deltaTime;
            // Lerps from the current position each frame rather than from a fixed start, so the
            // block eases out and nears pos early. The assignment after the loop makes the end
            // point exact.
            transform.position = Vector3.Lerp (transform.position, pos, dur/time );
            yield return null;
        }
        transform.position = pos;

        if (callback != null) {
            callback (coreidx , endcall);
        }
    }

    // Del Move Callback
    private void OnMoveEnd(int coreidx , System.Action<int,int> endcall = null)
    {
        // Pops the point just reached and targets the new last point next, so the path's first
        // element is the final destination.
        movePath.RemoveAt (movePath.Count - 1);
        if (movePath.Count > 0) {
            StartCoroutine (MoveToPos (movePath [movePath.Count - 1], moveTime , OnMoveEnd,coreidx,endcall));
        } else {
            if (endcall != null) {
                endcall (coreidx, blockIdx);
            }
        }
    }

    public void RenderLayerUp()
    {
        sprite.sortingOrder = 3; //magic number 3
        srNumber.sortingOrder = 4;   //magic number 4
    }

    public void RenderLayerDown()
    {
        sprite.sortingOrder = 1;    //magic number 1
        srNumber.sortingOrder = 2;  //magic number 2
    }

    //Block Merge
    public void BlockValUp()
    {        
        blockValue += 1;
        // Values stop at 99, the highest numSprites index this method asks for.
        if (blockValue > 99) //magic number 99
            blockValue = 99;

        blockColor = ColorHex2Color32(blockColors[blockValue % (blockColors.Length - 1)]);
        sprite.color = blockColor;

        srNumber.sprite = numSprites[blockValue];
        // A merged block keeps no pending moves.
        movePath.Clear ();
    }

    //Gen Move 
    public void TidyMove(System.Action<int,int> callback)
    {
        // Unlike DoDel, this does not check movePath, so callers must fill it first; callback
        // receives -1 as its first argument.
        StartCoroutine (MoveToPos (movePath [movePath.Count - 1], moveTime, OnTidyMoveEnd,-1 ,callback));
    }

    private void OnTidyMoveEnd(int idx ,System.Action<int, int> endcall)
    {
        movePath.RemoveAt (movePath.Count - 1);
        if (movePath.Count > 0) {
            StartCoroutine (MoveToPos (movePath [movePath.Count - 1], moveTime, OnTidyMoveEnd , idx , endcall ));
        }
        else
        {
            if (endcall != null) {
                endcall (idx,blockIdx);
            }               
        }
    }

    //Rotate Move 90
    public void RotateBlock(float rotdeg ,System.Action<Transform> callback=null)
    {
        StartCoroutine (RotateToAngle (0.5f/*magic number 0.5*/, rotdeg, callback));
    }

    //Rotate Move 90
    private IEnumerator RotateToAngle(float time , float rotdeg , System.Action<Transform> callback=null )
    {
        float dur = 0f;
        //magic number Vector3(0,0,0)
        Vector3 tar = new Vector3 (0, 0, 0);
        Vector3 src = new Vector3 (tar.x , rotdeg ,tar.z);
        //magic number 0
        transform.eulerAngles = new Vector3 (0, rotdeg , 0);

        while (dur < time) {
            dur += Time.deltaTime;
            transform.eulerAngles = Vector3.Lerp (src, tar, dur / time);
            yield return null;
        }

        transform.eulerAngles = tar;

        if (callback != null) {
            callback (this.transform);
        }
    }

    public void PlayParticle(Material m)
    {        
        particle.GetComponent<ParticleSystemRenderer> ().material = m;
        // Integer Random.Range excludes 8, so 5 to 7 particles are emitted.
        particle.Emit (Random.Range (5, 8));
    }


}
