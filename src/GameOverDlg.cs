/*
 * Shows the game-over dialog with the score as text, the block image tinted with c and the number
 * sprite for val from Block.GetNumSprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverDlg : MonoBehaviour
{
    public Text score;
    public Image blk;
    public Image blkval;
    
    private void Start ()
    {
    }

    public void Init(int score , Color32 c , int val , bool isbestscore)
    {
        gameObject.SetActive (true);

        this.score.text = score.ToString ();
        blk.color = c;
        blkval.sprite = Block.GetNumSprite (val);
    }

    private void Update ()
    {
        
    }
}
