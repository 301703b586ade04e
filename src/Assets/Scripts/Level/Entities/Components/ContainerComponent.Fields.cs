using UnityEngine;

public partial class ContainerComponent
{
    // Offset from the entity's center of the containment particles
    public Vector2 containmentParticlesOffset;
}
