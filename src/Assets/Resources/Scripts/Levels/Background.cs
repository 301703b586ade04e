/*
 * Places the background so its position sits half the abyss renderer's local scale away from the
 * center of the level grid.
 */
using UnityEngine;
using BravoNo;

public class Background : MonoBehaviour
{
    public GameObject fog;
    public SpriteRenderer waterRenderer;
    public SpriteRenderer abyssRenderer;

    public void SetGridSize(Coordinate gridSize) {
        var gridCenterPosition = new Vector3(gridSize.x / 2f, gridSize.y / 2f);
        var halfSize = (Vector2)abyssRenderer.transform.localScale / 2;

        transform.position = gridCenterPosition - (Vector3)halfSize;
    }
}
