/*
 * Spawns balloons on a random timer at a random x offset from the spawner and sends each up by
 * MaxY. Finished balloons come back through OnBalloonFlyEnd, which detaches, deactivates and pools
 * them. CreateNewBalloon draws from that pool first, and only fresh instantiation is capped by
 * BalloonMaxNum.
 */
using System.Collections.Generic;
using UnityEngine;

public class BalloonSpawner : MonoBehaviour
{
    public int BalloonMaxNum = 20;
    public GameObject BalloonFly;

    public int MinPosX = -6,MaxPosX=6;
    public float MaxY;
    public int MinOrder=11 , MaxOrder=20;

    private List<GameObject> balloonLib;

    private void Awake ()
    {
        balloonLib = new List<GameObject> ();
    }

    private void Start ()
    {
        Invoke ("CreateNewBalloon", 0.1f);
    }

    private void CreateNewBalloon()
    {
        GameObject obj = null;
        if (balloonLib.Count > 0) {
            obj = balloonLib [0];
            balloonLib.RemoveAt (0);
            obj.transform.parent = this.transform;
            obj.SetActive (true);
        } else {
            // Only balloons in flight are children, since finished ones are detached; at the cap
            // the method retries in 1 to 3 seconds.
            if (this.transform.childCount >= BalloonMaxNum) {                
                Invoke ("CreateNewBalloon", Random.Range (1f, 3f));
                return;
            }
            obj = Instantiate (BalloonFly, this.transform);
        }

        // Integer Random.Range excludes MaxOrder. With 11 and 20, ord runs 11..19, so scale goes
        // from 0.5 to 0.5+0.5*8/9 ≈ 0.94, and balloons drawn in front are larger.
        int ord = Random.Range (MinOrder, MaxOrder);
        float scale = 0.5f + 0.5f * ((float)(ord - MinOrder) / (float)(MaxOrder - MinOrder));

        obj.GetComponent<Balloon> ().Init (
            new Vector3 (transform.position.x + Random.Range (MinPosX, MaxPosX), transform.position.y, transform.position.z),
            transform.position.y + MaxY,
            ord ,scale
        );

        Invoke ("CreateNewBalloon", Random.Range (2f, 6f));
    }

    private void Update ()
    {
        
    }

    // Callback func when balloon fly end 
    public void OnBalloonFlyEnd(GameObject obj)
    {
        // Detaching keeps pooled balloons out of the childCount used for the cap.
        obj.transform.parent = null;
        obj.SetActive (false);
        balloonLib.Add (obj);
    }
}
