/*
 * Plays the SoundClick event on every left mouse button press.
 */
using UnityEngine;

public class MouseSoundClick : MonoBehaviour {
    void Update () {
        if (Input.GetMouseButtonDown(0)) {
            SoundEmitter.Instance.PlaySoundEvent("SoundClick");
        }
    }
}
