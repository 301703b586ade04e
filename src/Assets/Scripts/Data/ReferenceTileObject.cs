/*
 * Serializable reference entry describing one kind of tile object. ToTileObject builds a new
 * TileObject from these fields and turns the start direction into a rotation in degrees.
 */
using BravoNo;
using System;

[Serializable]
public class ReferenceTileObject
{
    public string name;
    public TileObject.Type type;
    public Tile.Layer layer;
    public TileObject.Weight weight;
    public int skinType;
    public int subType;

    /// <summary>
    /// Defaults to North when the data gives no direction.
    /// </summary>
    public Direction startDirection = Direction.North;

    public TileObject ToTileObject()
    {
        return new TileObject(name)
        {
            type = this.type,
            layer = this.layer,
            weight = this.weight,
            skinType = this.skinType,
            subType = this.subType,
            startRotation = this.startDirection.ToDegrees()
        };
    }
}
