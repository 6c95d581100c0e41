/*
 * Counts down a per-tile delay and then, once, asks TileFlowController to spread this tile's
 * liquid type to its neighbours.
 */
using UnityEngine;

public class TileFlowScript : MonoBehaviour {

    public int GridIndex;

    public TileFlowController.LiquidType Type;

    public float FlowDelay;

    private void Update()
    {
        FlowDelay -= Time.deltaTime;

        if(FlowDelay <= 0)
        {
            // Disabling first stops Update from running again, so each tile propagates once. A
            // zero or negative starting delay propagates on the first frame.
            enabled = false;
            TileFlowController.Instance.PropagateOnIndex(GridIndex, Type);
        }
    }
}
