/*
 * Lets a paddle push an entity only while its piston is pushing and the entity lies within the
 * collider radius of the piston's on position. Metal entities pushed by more than one paddle at
 * once are refused. A pushed entity gets a recoil move in the paddle entity's start direction, not
 * the pusher's current direction.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public class PaddlePushComponent : PushComponent
{
    /// <summary>
    /// Looked up lazily on first access and cached, so later reads skip GetComponent.
    /// </summary>
    private Paddle _paddle;

    public Paddle paddle
    {
        get
        {
            if (_paddle == null)
            {
                _paddle = GetComponent<Paddle>();
            }

            return _paddle;
        }
    }

    private float _colliderRadius;
    /// <summary>
    /// The circle collider's radius is used as the push path radius by both path checks.
    /// </summary>
    private void Start()
    {
        _colliderRadius = GetComponent<CircleCollider2D>().radius;
    }

    public override bool ShouldPushEntity(LevelEntity otherEntity)
	{
        // The piston state and path checks come first, so the rest of the rules only apply to
        // entities in range of a pushing paddle.
        if (!this.paddle.piston.IsPushing || !this.EntityIsWithinPushPath(otherEntity))
        {
            return false;
        }

        // Cast without a null check, so the paddle entity's collision component must be a
        // PaddleCollisionComponent.
        var paddleCollisionComponent = entity.collisionComponent as PaddleCollisionComponent;

        if (paddleCollisionComponent.HasMultiplePaddlesPushing(otherEntity) && otherEntity.materialComponent.type == MaterialComponent.Type.Metal)
        {
            return false;
        }

        return base.ShouldPushEntity(otherEntity);
	}

    public bool EntityIsWithinPushPath(LevelEntity otherEntity)
    {
        var paddleOnPos = this.paddle.piston.PaddleOnPosition();
        // Uses the environment's radius query around the on position, while
        // PositionIsWithinPushPath measures the distance directly.
        var entitiesWithinPushPath = entity.environment.EntitiesWithinRadius<MovementComponent>(_colliderRadius, paddleOnPos);
        return entitiesWithinPushPath.Contains(otherEntity);
    }

    public bool PositionIsWithinPushPath(Vector2 position)
    {
        var paddleOnPos = this.paddle.piston.PaddleOnPosition();
        return Vector2.Distance(position, paddleOnPos) <= _colliderRadius;
    }

    public override MoveOperation MoveOperationForPush(LevelEntity otherEntity)
	{
        if (!otherEntity.IsMovementComponentEnabled())
        {
            return null;
        }

        // A fixed placement direction, so the push does not depend on how the paddle is currently
        // moving.
        var direction = this.paddle.entity.StartDirection;

		return otherEntity.movementComponent.moveOperationFactory.MoveOperationForRecoilInDirection(otherEntity, direction, entity);
	}
}
