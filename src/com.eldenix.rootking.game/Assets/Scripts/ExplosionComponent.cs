using UnityEngine;
using System.Collections.Generic;
using BravoNo;

public class ExplosionComponent : EntityComponent, IContainerConfig
{
    public bool displaysSmoke;
    public bool explodesOnDestroy = true;
    public bool isHurtByExplosions = true;

	public static Rect ExplosionRectWithCenterPoint(Vector2 center) 
	{
		// Shrinks the rect so it doesn't touch neighbours exactly. With a tile size of 1 the rect
		// is 0.99 wide, ending 0.005 short of each edge.
		float explosionPadding = 0.01f; // small amount to avoid float collisions with perfect edges
		float explosionSize = LevelEnvironment.TileSize - explosionPadding;
		
		Vector2 explosionRectSize = new Vector2(explosionSize, explosionSize);
		
		return new Rect(center - (explosionRectSize / 2), explosionRectSize);
	}
	
    /// <summary>
    /// Explodes entity over the rects in <see cref="RectsForDestruction"/>
    /// </summary>
    public virtual void Explode()
    {
	    List<Rect> rects = RectsForDestruction(entity.WorldCenter());
	    foreach (Rect rect in rects)
	    {
		    entity.environment.explosionSystem.ExplodeRect(rect, entity);
	    }
    }

	/// <summary>
	/// Returns a list of rects for destruction
	/// </summary>
	/// <param name="center">Center to base direction rects around</param>
    private List<Rect> RectsForDestruction(Vector2 center)
    {
	    float tileSize = LevelEnvironment.TileSize;
	    Rect centerRect = ExplosionRectWithCenterPoint(center);

	    // The center tile plus one tile-sized rect per direction from DirectionHelper.
	    List<Rect> rects = new List<Rect> { centerRect };
	    
	    foreach (Direction direction in DirectionHelper.Enumerator())
	    {
		    // Offset by one whole tile in that direction.
		    Vector2 directionalCenter = direction.ToVector2() * tileSize + center;
		    rects.Add(ExplosionRectWithCenterPoint(directionalCenter));
	    }

	    return rects;
    }

    string[] IContainerConfig.ContainableEntityNamesToAdd()
    {
	    return null;
    }

    string[] IContainerConfig.ContainableEntityNamesToRemove() => new[] {"bomb", "crate_wood", "crate_tnt"};
}
