using UnityEngine;

public partial class TileStretcherDragger
{
    // The dragger stays within (0, 0) and this position
    public Vector2 maxPosition;

    private Vector2 _originalPosition;
    private Vector2 _startPosition;
    private Vector2 _beginDragPosition;
}
