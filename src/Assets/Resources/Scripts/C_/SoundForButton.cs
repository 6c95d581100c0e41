/*
 * Passes a named sound request to the shared SoundEmitter.
 */
using UnityEngine;

public class SoundForButton : MonoBehaviour {
    public void PlaySound(string soundName) {
        SoundEmitter.Instance.PlaySound(soundName);
    }
}
