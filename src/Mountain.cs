/*
 * Flies a plane transform along one of two two-point paths, alternating between them, with a
 * random wait of 15 to 30 seconds before each flight. OnEnable snaps the plane to the start of the
 * current path and schedules FlyPath. FlyPath sets the scale and the particle sorting order for
 * that path, flips the path index, and starts a coroutine that interpolates position and rotation.
 * When the move ends, the coroutine's callback schedules the next flight. OnDisable cancels the
 * pending flight and any running move, and clears both particle systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mountain : MonoBehaviour {
    public Transform biplano;
    public List<Transform> path1;
    public List<Transform> path2;
    public ParticleSystem right, left;
    int curPathIdx = 0;
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    void OnEnable() {
        List<Transform> p = curPathIdx == 0 ? path1 : path2;
        biplano.position = p[0].position;
        biplano.rotation = p[0].rotation;
        Invoke(nameof(FlyPath), UnityEngine.Random.Range(15f, 30f));
    }

    void OnDisable() {
        CancelInvoke(nameof(FlyPath));
        StopAllCoroutines();
        left.Clear();
        right.Clear();
    }

    void FlyPath() {
        // p must hold at least two transforms, since the flight runs from p[0] to p[1].
        List<Transform> p = curPathIdx == 0 ? path1 : path2;
        float s = 5f;
        if (curPathIdx == 0) {
            biplano.localScale = new Vector3(.4f, .4f, .4f);
            right.GetComponent<Renderer>().sortingOrder = 1;
            left.GetComponent<Renderer>().sortingOrder = 1;
            s = UnityEngine.Random.Range(15f, 20f);
        } else {
            biplano.localScale = new Vector3(1, 1, 1);
            right.GetComponent<Renderer>().sortingOrder = 2;
            left.GetComponent<Renderer>().sortingOrder = 2;
            s = UnityEngine.Random.Range(6f, 10f);
        }
        // The index flips before the move starts, so disabling mid-flight makes OnEnable snap to
        // the start of the path not yet flown.
        curPathIdx = (curPathIdx + 1) % 2;
        StartCoroutine(TransformMoveRotation(biplano, p[0].position, p[1].position, p[0].rotation, p[1].rotation, s, OnFlyEnd, curPathIdx));
    }

    IEnumerator TransformMoveRotation(Transform target, Vector3 startPos, Vector3 endPos, Quaternion startRot, Quaternion endRot, float time, Action<int> callback, int idx) {
        float dur = 0;
        // dur ends past time, so the last step has a t above 1. Lerp clamps t, so the plane ends
        // exactly on the end point.
        while (dur <= time) {
            dur += Time.deltaTime;
            target.rotation = Quaternion.Lerp(startRot, endRot, dur / time);
            target.position = Vector3.Lerp(startPos, endPos, dur / time);
            yield return null;
        }
        callback?.Invoke(idx);
    }

    void OnFlyEnd(int idx) {
        Invoke(nameof(FlyPath), UnityEngine.Random.Range(15f, 30f));
    }
}
