/*
 * Drives one decorative balloon. Init places and scales it, gives its shader four random colours,
 * starts a self-repeating swing animation and sends it upward with iTween. When the move finishes,
 * iTween calls OnBalloonFlyEnd on the balloon's parent and passes the balloon, so the balloon
 * needs a parent and the parent must handle that message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Balloon : MonoBehaviour
{
    /// <summary>
    /// Base upward speed handed to iTween; each flight adds a random amount from -0.5 to 0.1.
    /// </summary>
    public float Speed;
    public List<Color> Cloth1Colors,Cloth2Colors,BasketColors,PackageColors;

    private SpriteRenderer sprite;
    private Animator ani;

    private void Awake ()
    {
        sprite = GetComponent<SpriteRenderer> ();
        ani = GetComponent<Animator> ();
    }

    private void Start ()
    {
    }

    private void Update ()
    {
    }

    //pos,target pos y,sortingorder,scale
    public void Init(Vector3 pos , float maxy , int order , float scale)
    {
        transform.position = pos;
        transform.localScale = new Vector3 (scale, scale,1f);
        sprite.sortingOrder = order;

        // Random.Range(0, 2) on ints yields 0 or 1, so about half the balloons swap which pool
        // feeds the first two shader colours.
        if (Random.Range (0, 2) == 0) {
            chgColor (
                Cloth1Colors [Random.Range (0, Cloth1Colors.Count)],
                Cloth2Colors [Random.Range (0, Cloth2Colors.Count)],
                PackageColors [Random.Range (0, PackageColors.Count)],
                BasketColors [Random.Range (0, BasketColors.Count)]
            );
        } else {
            chgColor (
                Cloth2Colors [Random.Range (0, Cloth2Colors.Count)],
                Cloth1Colors [Random.Range (0, Cloth1Colors.Count)],
                PackageColors [Random.Range (0, PackageColors.Count)],
                BasketColors [Random.Range (0, BasketColors.Count)]
            );
        }

        // Cancels any pending swing before scheduling a new one, so a reused balloon never runs
        // two PlayAni chains at once.
        CancelInvoke ("PlayAni");
        Invoke ("PlayAni", Random.Range (0.5f, 8f));

        Hashtable ht = new Hashtable ();
        ht.Add ("position", new Vector3 (transform.position.x + Random.Range (-5f, 5f), maxy, transform.position.z));
        ht.Add ("speed", Speed + Random.Range (-0.5f, 0.1f));
        ht.Add ("easetype", iTween.EaseType.linear);
        ht.Add ("oncomplete", "OnBalloonFlyEnd");
        // transform.parent is dereferenced here, so Init must be called on a balloon that already
        // has a parent.
        ht.Add ("oncompletetarget", transform.parent.gameObject);
        ht.Add ("oncompleteparams", gameObject);

        iTween.MoveTo (this.gameObject, ht);
    }

    private void chgColor(Color c1,Color c2,Color c3,Color c4)
    {
        sprite.material.SetColor ("_Color1", c1);
        sprite.material.SetColor ("_Color2", c2);
        sprite.material.SetColor ("_Color3", c3);
        sprite.material.SetColor ("_Color4", c4);        
    }

    private void PlayAni()
    {
        if (ani.isActiveAndEnabled) {
            ani.SetTrigger ("OnSwing");
        }

        // Reschedules itself every 5 to 8 seconds whether or not the trigger fired, so the loop
        // keeps going while the Animator is disabled.
        Invoke ("PlayAni", Random.Range (5f, 8f));
    }
}
