using UnityEngine;

public class SoundPlayer : MonoBehaviour {
    public float lifeTime = 2f;
    // Start is called before the first frame update
    void Start() {
        // lifeTime must be set before Start runs to change when the object is destroyed.
        Invoke(nameof(OnDelMe), lifeTime);
    }

    // Update is called once per frame
    void Update() {
    }

    void OnDelMe() {
        Destroy(gameObject);
    }
}
