/*
 * On enable, starts this clip at the jukebox's current playback time, wrapped to this clip's
 * length.
 */
using UnityEngine;

public class MusicSync : MonoBehaviour {
    private AudioSource audio_;

    void OnEnable() {
        audio_ = GetComponent<AudioSource>();
        int totalSamples = audio_.clip.samples;
        int jukeboxSamples = OddityJukebox.Instance.MusicSource.timeSamples;
        // Going through seconds handles different sample rates: 88200 samples at 44100 Hz is 2 s,
        // which is 96000 samples at 48000 Hz.
        float seconds = (float)jukeboxSamples / (float)OddityJukebox.Instance.MusicSource.clip.frequency;
        int samples = (int)(seconds * (float)audio_.clip.frequency);
        audio_.timeSamples = samples % totalSamples;
    }
}
