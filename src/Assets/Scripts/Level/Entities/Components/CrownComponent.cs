/*
 * Marks an entity as a crown, whose type field picks one of five numbered kinds.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CrownComponent : EntityComponent
{
    public enum Type
    {
        Fire = 1,
        Normal = 2,
        Ice = 3,
        Poison = 4,
        Charm = 5,
    }

    public Type type;
}
