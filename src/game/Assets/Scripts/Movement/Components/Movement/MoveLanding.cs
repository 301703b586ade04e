/*
 * Pairs a target position with the entity there, if any. ToStruct carries that entity's tile
 * object id, or null when there is no entity.
 */
using BravoNo;
using UnityEngine;

public partial class MoveLanding {
    public LevelEntity entity;

    public MoveLanding(Vector2 position, LevelEntity entity) {
        this.position = position;
        this.entity = entity;
    }

    public string Description => position + (entity == null ? "no entity" : " - " + entity.Description + " }");

    public MoveLandingStruct ToStruct() {
        return new MoveLandingStruct {
            position = position,
            tileObjectId = entity == null ? null : entity.tileObject.id
        };
    }
}
