/*
 * PlayTrack records the index and plays the track at that index on MusicSource, replacing any clip
 * already playing. The index reads -1 until the first call.
 */
using UnityEngine;
using System.Collections.Generic;

//Music singleton: plays one track at a time
public class OddityJukebox : MonoBehaviour
{
    public static OddityJukebox Instance;

    public List<AudioClip> Tracks = new List<AudioClip>();
    public AudioSource MusicSource;

    private int currentTrackIndex_ = -1;

    public int CurrentTrackIndex
    {
        get { return currentTrackIndex_; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void PlayTrack(int index)
    {
        currentTrackIndex_ = index;
        MusicSource.clip = Tracks[index];
        MusicSource.Play();
    }
}
