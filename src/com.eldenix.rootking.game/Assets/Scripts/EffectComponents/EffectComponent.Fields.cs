using UnityEngine;

public partial class EffectComponent
{
	// Local position of the effect's particles
	public Vector2 particlesPosition;
}
