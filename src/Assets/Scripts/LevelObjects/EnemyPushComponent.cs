/*
 * Refuses to push the local player's entity and otherwise falls back to the base push checks.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EnemyPushComponent : PushComponent
{
	public override bool ShouldPushEntity(LevelEntity otherEntity)
	{
        if (otherEntity == RabbitComponent.localPlayerEntity)
        {
            return false;
        }

        return base.ShouldPushEntity(otherEntity);
	}
}
