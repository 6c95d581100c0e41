/*
 * Pauses the stop's Animator on every frame while the level calls for evacuation.
 */
using UnityEngine;

public class TrainStop : MonoBehaviour
{
    Animator animator_;

    void Awake()
    {
        animator_ = GetComponent<Animator>();
    }

    private void Update()
    {
        animator_.enabled = !MainLevelScript.Instance.ShouldEvacuate;
    }
}
