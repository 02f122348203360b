/*
 * Builds a floating score label from digit sprites and a plus icon and centres it on the object's
 * origin. It then raises and fades the label over one second and destroys the object. SetScore
 * creates the glyphs as children and lays them out, and FlyAway animates them, so each FlyScore is
 * meant for one SetScore call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyScore : MonoBehaviour
{
    public float fontSpace;
    public GameObject scoreNumber;
    public Sprite plusIcon;

    private List<Transform> scores;
    private Sprite[] scoreSprites;
    
    private void Awake ()
    {   
        scores = new List<Transform> ();
    }

    private void Start ()
    {
    }

    public void SetScore(int score , Color32 c)
    {
        int number = score;
        int idx = 0;

        if (scoreSprites == null) {
            scoreSprites = Resources.LoadAll<Sprite> ("Numbers");
        }

        // Digits are added least significant first. The break after the last digit makes a score
        // of 0 produce one '0' glyph, while a negative score adds no digits at all.
        while(number>=0)
        {
            idx = number % 10;

            GameObject newscore = Instantiate (scoreNumber, this.transform);
            newscore.GetComponent<SpriteRenderer> ().sprite = scoreSprites [idx];
            newscore.GetComponent<SpriteRenderer> ().color = c;
            newscore.transform.localScale = new Vector3 (0.7f, 0.7f, 1f);
            scores.Add (newscore.transform);

            number = number / 10;

            if (number == 0)
                break;
        } 

        // The plus icon comes last in the list; because layout runs toward negative x it ends up
        // leftmost, so the label reads +digits.
        GameObject plus = Instantiate (scoreNumber, this.transform);
        plus.GetComponent<SpriteRenderer> ().sprite = plusIcon;
        plus.GetComponent<SpriteRenderer> ().color = c;
        scores.Add (plus.transform);

        float pos = 0f;
        float thespace = 0f;
        float offset = 0f;
        for (int i = 0; i < scores.Count; i++) {   
            if (i > 0)
                pos += -fontSpace;
            //magic number 3.5f
            thespace = scores [i].GetComponent<SpriteRenderer> ().sprite.bounds.size.x / 3.5f;
            // Offset centres the first glyph in its slot, and pos then accumulates widths and
            // fontSpace gaps leftward. For score 12 with glyph width w and gap s, the 2 sits at
            // -w/2, the 1 at -1.5w-s and the plus at -2.5w-2s, and pos ends at -3w-2s.
            if (i == 0)
                offset = -thespace / 2f;
            scores [i].localPosition = new Vector3 (offset + pos, 0f, 0f);
            pos += -thespace;
        } //for

        //make font at center of x = 0
        for (int i = 0; i < scores.Count; i++) {
            // Shifting by -pos/2 (1.5w+s in that example) centres the row's full span on x = 0.
            scores [i].localPosition = new Vector3 (scores [i].localPosition.x - pos / 2f, 0f, 0f);
        }

        StartCoroutine (FlyAway (1f)); //magic number 1f
    }

    private IEnumerator FlyAway(float time)
    {
        float dur = 0f;
        List<Vector3> tars = new List<Vector3> ();
        List<Vector3> srcs = new List<Vector3> ();
        float a = 1f;
        SpriteRenderer sr;

        for (int i = 0; i < scores.Count; i++) {
            sr = scores [i].GetComponent<SpriteRenderer> ();
            srcs.Add (scores[i].position);
            // Each glyph rises by its own sprite height.
            tars.Add (new Vector3 (scores[i].position.x , scores[i].position.y + sr.sprite.bounds.size.y , scores[i].position.z ));
        }

        while (dur < time) {
            dur += Time.deltaTime;
            for (int i = 0; i < scores.Count; i++) {
                sr = scores [i].GetComponent<SpriteRenderer> ();
                scores[i].position = Vector3.Lerp (srcs [i], tars [i], dur / time);
                // Alpha falls linearly from 1 to 0 over the same time as the rise.
                a = Mathf.Lerp (1, 0, dur/time) ;
                sr.color = new Color (sr.color.r , sr.color.g , sr.color.b ,a);
            }
            yield return null;
        }
        for (int i = 0; i < scores.Count; i++) {
            sr = scores [i].GetComponent<SpriteRenderer> ();
            scores[i].position = tars [i];
            sr.color = new Color (sr.color.r , sr.color.g , sr.color.b ,0);
        }
        // Waits one frame at full transparency before destroying the whole label.
        yield return null;

        Destroy (gameObject);
    }


    private void Update ()
    {
        
    }
}
