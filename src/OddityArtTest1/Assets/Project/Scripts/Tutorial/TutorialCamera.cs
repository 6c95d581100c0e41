/*
 * Publishes the last-awakened instance and its Camera component, so other scripts such as
 * AdvanceFingerScript can convert points into this camera's space.
 */
using UnityEngine;

public class TutorialCamera : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake; any reader that runs before that sees null.
    /// </summary>
    public static TutorialCamera Instance;

    private Camera cam_;
    public Camera CameraComponent { get { return cam_; } }
    // Use this for initialization
    void Awake()
    {
        Instance = this;
        cam_ = GetComponent<Camera>();
    }
}
