// Replacement for the iTween tweening library: MoveTo with the keys that Balloon.Init passes
// (position, speed in units a second, easetype linear, oncomplete, oncompletetarget,
// oncompleteparams). The object moves over the frames and, on arrival, the oncomplete message
// goes to the target with its parameter.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    private Hashtable args;
    private Vector3 from, to;
    private float time, elapsed;

    /// <summary>
    /// A new MoveTo on the same object replaces the running one.
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tween = target.GetComponent<iTween> ();
        if (tween == null) {
            tween = target.AddComponent<iTween> ();
        }
        tween.args = args;
        tween.from = target.transform.position;
        tween.to = (Vector3)args ["position"];
        tween.time = Vector3.Distance (tween.from, tween.to) / (float)args ["speed"];
        tween.elapsed = 0f;
        tween.enabled = true;
    }

    private void Update ()
    {
        elapsed += Time.deltaTime;
        transform.position = Vector3.Lerp (from, to, elapsed / time);
        if (elapsed >= time) {
            enabled = false;
            ((GameObject)args ["oncompletetarget"]).SendMessage ((string)args ["oncomplete"], args ["oncompleteparams"]);
        }
    }
}
