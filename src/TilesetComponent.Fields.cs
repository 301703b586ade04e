using UnityEngine;

public partial class TilesetComponent {
    // Offset from the entity's display of the corner sprites
    public Vector2 cornerOffset;
}
