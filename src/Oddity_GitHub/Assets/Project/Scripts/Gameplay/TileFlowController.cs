/*
 * Spreads a liquid across a rectangular grid of tiles, with one spawned object per cell. Cells are
 * numbered row by row (id = y * NumberOfX + x). StartFlow spawns the liquid's prefab at a cell and
 * marks that cell taken. Each spawned TileFlowScript later calls PropagateOnIndex, which starts
 * flow in every untaken neighbour to the left, right, above and below. The result is a flood fill
 * paced by each tile's delay, seeded by Awake, and indexTakenTable_ keeps any cell from being
 * spawned twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileFlowController : MonoBehaviour {

    public static TileFlowController Instance = null;
    public List<GameObject> PrefabList = new List<GameObject>();
    public GridSizeParam GridSize;
    public float GridGap = 1;
    /// <summary>
    /// Ids that already hold a tile; checked before every spawn in PropagateOnIndex.
    /// </summary>
    private HashSet<int> indexTakenTable_ = new HashSet<int>();

    int startIndex_;
    /// <summary>
    /// Centre of cell 0, the corner with the lowest x and y. It is set in Awake, so
    /// GetIndexPosition is valid only after Awake.
    /// </summary>
    Vector3 startPos_;
    #region Enums

    public enum LiquidType
    {
        Mud = 0,
        Lava
    }

    #endregion

    #region Param

    [System.Serializable]
    public class GridSizeParam
    {
        public int NumberOfX;
        public int NumberOfY;
    }

    [System.Serializable]
    public class TileCollisionParam
    {
        public enum TileType
        {
            None = 0,
            Sabodam,
            Building
        }

        public TileType Type;
    }

    #endregion

    private void Awake()
    {
        Instance = this;

        // Half the grid span back from the origin plus half a cell. With NumberOfX = 4 and GridGap
        // = 1, x = -2 + 0.5 = -1.5, which puts columns 0 to 3 at -1.5, -0.5, 0.5 and 1.5, centred
        // on the origin.
        startPos_ = new Vector3(GridSize.NumberOfX * GridGap * -0.5f + (GridGap * 0.5f), GridSize.NumberOfY * GridGap * -0.5f + (GridGap * 0.5f), 0);
        // Seed id NumberOfX * 4 is column 0 of row 4, so the grid needs at least five rows.
        StartFlow(GridSize.NumberOfX * 4, LiquidType.Mud);
    }

    private void OnDrawGizmos()
    {
        // Draws only during the main camera's pass.
        if (Camera.current != Camera.main)
            return;

        // Corner at negative x and y. Each line runs to the mirrored coordinate, so the drawing is
        // centred on the origin like the cell positions. Counting the closing line after each
        // loop, NumberOfY + 1 red horizontal lines and NumberOfX + 1 green vertical lines are
        // drawn.
        Vector3 topleft = new Vector3(GridSize.NumberOfX * GridGap * -0.5f, GridSize.NumberOfY * GridGap * -0.5f, 0);
        Gizmos.color = Color.red;
        for (int i = 0; i < GridSize.NumberOfY; i++)
        {
            float x = topleft.x;
            float y = topleft.y + (GridGap * i);
            Gizmos.DrawLine(new Vector3(x, y, 0), new Vector3(-x, y, 0));
        }

        float _y = topleft.y + (GridGap * GridSize.NumberOfY);
        Gizmos.DrawLine(new Vector3(topleft.x, _y, 0), new Vector3(-topleft.x, _y, 0));

        Gizmos.color = Color.green;
        for (int i = 0; i < GridSize.NumberOfX; i++)
        {
            float x = topleft.x + (GridGap * i);
            float y = topleft.y;
            Gizmos.DrawLine(new Vector3(x, y, 0), new Vector3(x, -y, 0));
        }

        float _x = topleft.x + (GridGap * GridSize.NumberOfX);
        Gizmos.DrawLine(new Vector3(_x, topleft.y, 0), new Vector3(_x, -topleft.y, 0));

        Gizmos.color = new Color(1, 0, 0, 0.5f);
    }

    private Vector3 GetIndexPosition(int id)
    {
        // Row-major split: with NumberOfX = 5, id 12 gives column 2, row 2.
        int sidId = id % GridSize.NumberOfX;
        int vertId = id / GridSize.NumberOfX;
        return new Vector3(startPos_.x + (sidId * GridGap), startPos_.y + (vertId * GridGap), 0f);
    }

    public void StartFlow(int id, LiquidType type)
    {
        // The liquid type's enum value indexes PrefabList, so Mud uses element 0 and Lava element
        // 1.
        GameObject obj = GameObject.Instantiate(PrefabList[(int)type]);
        obj.transform.position = GetIndexPosition(id);

        TileFlowScript script = obj.GetComponent<TileFlowScript>();
        script.GridIndex = id;

        // The cell is marked here, at spawn time rather than when it propagates, which stops two
        // neighbours from both spawning into it.
        indexTakenTable_.Add(id);
    }

    public void PropagateOnIndex(int id, LiquidType type)
    {
        int x = id % GridSize.NumberOfX; ;
        int y = id / GridSize.NumberOfX;

        // Column and row bounds stop wrap-around. With NumberOfX = 5, id 9 has x = 4, so id 10,
        // which begins the next row, is not treated as its right neighbour.
        if (x > 0)
        {
            int nextIndex = id - 1;
            if (false == indexTakenTable_.Contains(nextIndex))
                StartFlow(nextIndex, type);
        }
        if (x < GridSize.NumberOfX - 1)
        {
            int nextIndex = id + 1;
            if (false == indexTakenTable_.Contains(nextIndex))
                StartFlow(nextIndex, type);
        }
        if (y > 0)
        {
            int nextIndex = id - GridSize.NumberOfX;
            if (false == indexTakenTable_.Contains(nextIndex))
                StartFlow(nextIndex, type);
        }
        if (y < GridSize.NumberOfY - 1)
        {
            int nextIndex = id + GridSize.NumberOfX;
            if (false == indexTakenTable_.Contains(nextIndex))
                StartFlow(nextIndex, type);
        }
    }
}
