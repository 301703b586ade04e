/*
 * Trigger area that feeds the follow system. Each trigger entry is queued on the collision system;
 * when it is processed, the owning entity is queued for a follow update if its follow component
 * accepts the other entity.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class FollowSensor : MonoBehaviour {
    Collider2D _colliderBox;
    public LevelEntity entity;

    public Collider2D colliderBox {
        get {
            // The collider is looked up once and then cached.
            if (_colliderBox == null) {
                _colliderBox = GetComponent<Collider2D>();
            }
            return _colliderBox;
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        LevelEntity otherEntity = other.GetComponent<LevelEntity>();
        entity.environment.collisionSystem.QueueCollisionEnter(entity, otherEntity, this, QueuedFollowerUpdate);
    }

    void QueuedFollowerUpdate(QueuedCollisionCallback queuedCollisionCallback) {
        if (entity.followComponent.ShouldFollow(queuedCollisionCallback.otherEntity)) {
            entity.environment.followSystem.QueueFollowerForUpdate(entity);
        }
    }
}
