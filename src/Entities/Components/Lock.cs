/*
 * Handles an entity entering the lock's trigger by queueing the collision in the environment's
 * collision system and resolving it later in QueuedAttemptUnlock. If the trigger component accepts
 * the other entity and that entity carries an item named like the key prefab's entity, the lock
 * fires its trigger, uses up the key and plays the unlock sound and animation. Otherwise it plays
 * the locked sound and a no-key animation that can't restart while it is still running. It also
 * adds "reaper" to the container's containable names.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Lock : EntityComponent, IContainerConfig
{
    private const string ANIMATION_NAME_UNLOCK = "unlock";
    private const string ANIMATION_NAME_NO_KEY = "no_key";
    public GameObject key;
    public AudioClip unlockSound;
    public AudioClip lockedSound;

    /// <summary>
    /// True while the no-key animation plays; cleared by the animation's Complete event or by
    /// OnPool.
    /// </summary>
    private bool _isPlayingNoKeyAnimation;
    private string _keyName;
    private void Awake()
    {
        // The key's name is read once from the key prefab and matched against inventory item
        // names.
        _keyName = key.GetComponent<LevelEntity>().entityName;
    }

    public override void OnPool()
    {
        base.OnPool();
        _isPlayingNoKeyAnimation = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var otherEntity = other.GetComponent<LevelEntity>();
        // The check is deferred to the collision system; a collider without a LevelEntity gives a
        // null otherEntity, handled in the callback.
        entity.environment.collisionSystem.QueueCollisionEnter(entity, otherEntity, this, QueuedAttemptUnlock);
    }

    private void QueuedAttemptUnlock(QueuedCollisionCallback queuedCollisionCallback)
    {
        var otherEntity = queuedCollisionCallback.otherEntity;
        if (otherEntity == null) return;
        if (!entity.triggerComponent.ShouldTriggerByEntity(otherEntity)) return;
            var keyItem = otherEntity.itemInventoryComponent.ItemWithName(_keyName);
            if (keyItem != null)
            {
                entity.triggerComponent.TriggerByEntity(otherEntity);
                // The key is used at the lock's world center.
                otherEntity.itemInventoryComponent.UseItem(keyItem, entity.WorldCenter());
                entity.PlayOneOffSoundEffect(unlockSound);

                PlayUnlockAnimation();
            }
            else
            {
                // Play error sound
                entity.PlayOneOffSoundEffect(lockedSound);

                // Show blocked animation
                PlayNoKeyAnimation();
            }
    }

    private void PlayUnlockAnimation()
    {
        entity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_UNLOCK);
    }

    private void PlayNoKeyAnimation()
    {
        // Repeated contacts while the animation runs play the locked sound again but don't restart
        // the animation.
        if (_isPlayingNoKeyAnimation) return;
        _isPlayingNoKeyAnimation = true;

        var trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_NO_KEY);
        // Spine raises Complete when the track entry's animation finishes, which allows the next
        // no-key animation.
        trackEntry.Complete += (completedEntry) =>
        {
            _isPlayingNoKeyAnimation = false;
        };
    }

    #region IContainerConfig
    string[] IContainerConfig.ContainableEntityNamesToAdd() => new string[] { "reaper" };
    string[] IContainerConfig.ContainableEntityNamesToRemove() => null;
    #endregion

    // NETWORKING

    private void UNetVersion() { }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        bool wroteBaseClass = base.OnSerialize(writer, forceAll);
        // wroteSyncVar is always false, so this returns the base class result.
        return wroteSyncVar || wroteBaseClass;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
