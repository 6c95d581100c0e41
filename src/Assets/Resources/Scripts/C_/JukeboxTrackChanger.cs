/*
 * On start, switches the jukebox to the chosen track, unless that track is already current or
 * there is no jukebox.
 */
using UnityEngine;

public class JukeboxTrackChanger : MonoBehaviour {

    public int TrackToPlayOnStart;

	// Use this for initialization
	void Start () {
        if (OddityJukebox.Instance != null)
        {
            if (OddityJukebox.Instance.CurrentTrackIndex != TrackToPlayOnStart)
            {
                OddityJukebox.Instance.PlayTrack(TrackToPlayOnStart);
            }
        }
	}
}
