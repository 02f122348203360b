/*
 * Switches the screen between the game table, the help demo table and their UI panels, and owns
 * the sound toggle. The first instance to wake becomes GameController.instance. The sound state
 * lives in the static isSoundPlay, so it outlasts any single controller, and Start reapplies it to
 * the button and both audio sources.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    [HideInInspector]
    static public bool isSoundPlay = true;

    public GameObject PanelBtnGroup;
    public GameObject GameTable;
    public GameObject gameTableDemo;
    public GameObject GameOverUI;
    public GameObject GameDemoUI;
    public GameObject buttonPause;
    public GameObject buttonContinue;

    public Sprite sndOn;
    public Sprite sndOff;
    public Image sndBtnPauseImg;

    public AudioSource audioTable;
    public AudioSource audioTableDemo;

    public static GameController instance;
    public Text versionText;

    private void Awake ()
    {
        // Later instances leave the existing reference in place.
        if (instance == null) {            
            instance = this;
        }
    }

    private void Start ()
    {
        versionText.text = Application.version;
        SetSndEnable (isSoundPlay);
    }

    public void ShowGameUI(bool restore = false)
    {
        HitUp.instance.PlayBtnUpSnd ();
        buttonPause.SetActive (true);
        buttonContinue.SetActive (false);

        GameTable.SetActive (true);
        // The table is activated before ReNew is called on it, and restore is passed through
        // unchanged.
        GameTable.GetComponent<HitUp> ().ReNew(restore);
        GameOverUI.SetActive (false);
        GameDemoUI.SetActive (false);
        PanelBtnGroup.SetActive (true);
        gameTableDemo.SetActive (false);
    }

    public void ShowHelpUI()
    {        
        // The switch to help happens only when HitUp.instance.GetCanClick() is true, and game data
        // is saved before the table is hidden.
        if (HitUp.instance.GetCanClick ()) {
            HitUp.instance.SaveGameData ();
            HitUp.instance.PlayBtnUpSnd ();

            GameTable.SetActive (false);
            GameOverUI.SetActive (false);
            GameDemoUI.SetActive (true);
            PanelBtnGroup.SetActive (false);
            gameTableDemo.SetActive (true);
            gameTableDemo.GetComponent<HitUpDemo> ().ReNew ();
        }
    }

    public void OnSndBtnClick()
    {
        SetSndEnable (!isSoundPlay);        
    }

    public void SetSndEnable(bool b)
    {        
        isSoundPlay = b;
        // The button shows the opposite state: sndOff while sound plays and sndOn while muted.
        if (isSoundPlay) {
            sndBtnPauseImg.sprite = sndOff;
            audioTable.mute = false;           
            audioTableDemo.mute = false;
        } else {
            sndBtnPauseImg.sprite = sndOn;
            audioTable.mute = true;
            audioTableDemo.mute = true;
        }
    }

    private void Update ()
    {
        
    }
}
