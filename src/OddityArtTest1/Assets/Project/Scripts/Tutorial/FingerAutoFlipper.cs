/*
 * Each frame, keeps the object's y scale negative while its z rotation lies strictly between 90
 * and 270 degrees, and positive otherwise.
 */
using UnityEngine;

public class FingerAutoFlipper : MonoBehaviour {
    
    void Update()
    {
        Vector3 newScaling = this.transform.localScale;

        Quaternion currentRotation = this.transform.rotation;
        Vector3 currentRot = currentRotation.eulerAngles;

        // With AdvanceFingerScript's angles, 135, 180 and 225 give a negative y scale, while 0, 45
        // and 315 keep it positive. Abs preserves the magnitude either way.
        newScaling.y = currentRot.z > 90 && this.transform.rotation.eulerAngles.z < 270 ? -Mathf.Abs(newScaling.y) : 
            Mathf.Abs(newScaling.y);

        this.transform.localScale = newScaling;
    }
}
