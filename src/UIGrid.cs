using UnityEngine;

/// <summary>
/// Lays its active children out left to right in rows of col cells, each CellSize apart, from the
/// top left.
/// </summary>
public class UIGrid : MonoBehaviour, ILayoutGroup
{
    public int col = 1;
    [SerializeField]
    private Vector2 cellSize = new Vector2(100f, 100f);

    public Vector2 CellSize => cellSize;

    public void Reposition()
    {
        int index = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            int columns = Mathf.Max(col, 1);
            child.localPosition = new Vector3(index % columns * cellSize.x, -(index / columns) * cellSize.y, 0f);
            index++;
        }
    }
}
