/*
 * Shows an integer as a row of digit sprites and reuses the child objects between calls. SetScore
 * takes the digits least significant first, sets each digit's sprite, and creates a child from
 * scoreNumber only when the list is too short. It then hides unused children, lays the rest out
 * leftward and centers the parent. The sprites are loaded once into a static array indexed by
 * digit value.
 */
using System.Collections.Generic;
using UnityEngine;

public class Score : MonoBehaviour {
    public static Score instance = null;
    public static Sprite[] scoreSprites;
    private float fontSpace;
    public GameObject scoreNumber;
    List<Transform> scores;

    void Awake() {
        // Only the first Score to wake becomes the static instance.
        if (instance == null) {
            instance = this;
        }
        if (scoreSprites == null) {
            scoreSprites = Resources.LoadAll<Sprite>("Numbers");
        }
        scores = new List<Transform>();
    }

    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    public void SetScore(int score) {
        int sc = score;
        int n = 0, idx = 0;
        // The break sits after the first digit, so a score of 0 still shows one "0". For 305 the
        // digits come out as 5, 0, 3 in slots 0 to 2. A negative score skips the loop, so idx
        // stays 0 and every digit is hidden.
        while (sc >= 0) {
            n = sc % 10;
            if (idx < scores.Count) {
                scores[idx].gameObject.SetActive(true);
                scores[idx].GetComponent<SpriteRenderer>().sprite = scoreSprites[n];
            } else {
                GameObject g = Instantiate(scoreNumber, transform);
                g.GetComponent<SpriteRenderer>().sprite = scoreSprites[n];
                scores.Add(g.transform);
            }
            idx++;
            sc /= 10;
            if (sc == 0) {
                break;
            }
        }
        float offX = 0;
        float m = 0, first = 0;
        // Slot 0 (the ones digit) sits at the right. Each later slot moves further left by
        // fontSpace plus a share of the sprite width.
        for (int i = 0; i < scores.Count; i++) {
            if (i >= idx) {
                scores[i].gameObject.SetActive(false);
                continue;
            }
            if (i > 0) {
                offX += -fontSpace;
            }
            m = scores[i].GetComponent<SpriteRenderer>().sprite.bounds.size.x / 2.5f;
            if (i == 0) {
                first = -m / 2f;
            }
            scores[i].localPosition = new Vector3(first + offX, 0, 0);
            offX += -m;
        }
        // offX is negative at this point, so shifting the parent by half of it centres the row.
        transform.localPosition = new Vector3(-offX / 2f, transform.localPosition.y, 0);
    }

    public void SetColor(Color32 c) {
        scores.ForEach(item => {
            item.GetComponent<SpriteRenderer>().color = c;
        });
    }
}
