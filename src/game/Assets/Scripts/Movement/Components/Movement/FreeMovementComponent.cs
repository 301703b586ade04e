/*
 * Moves an entity to an arbitrary position with an eased tween rather than a tile move. It also
 * plays a directional run animation that switches to idle when it completes, and a random move
 * sound. Only one tween is kept: a new MoveTo call or pooling stops the previous coroutine.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;
using Spine;

public class FreeMovementComponent : EntityComponent {

    public EaseFunction easeFunction = EaseFunction.QuadraticOut;
    public string moveAnimationBaseName = "run";
    public AudioClip[] moveSounds;
    public string idleAnimationName = "idle_north";

    private Coroutine _movementCoroutine;

    public override void OnPool() {
        base.OnPool();
        // Stopping the tween here keeps an old coroutine from moving the recycled object.
        if (_movementCoroutine != null) {
            StopCoroutine(_movementCoroutine);
            _movementCoroutine = null;
        }
    }

    public void MoveTo(Vector2 position) {
        if (_movementCoroutine != null) {
            StopCoroutine(_movementCoroutine);
        }
        var direction = entity.DirectionTowards(position);
        // The previous tween was already stopped above, so a target with no direction leaves the
        // entity where it is, with no animation or sound.
        if (direction == Direction.None) {
            return;
        }
        _movementCoroutine = this.AnimatePosition(12, transform.position, position, easeFunction);
        if (!moveAnimationBaseName.IsEmpty()) {
            var animationName = moveAnimationBaseName + "_" + direction.ToStringLower();
            var trackEntry = entity.SetAnimation(Constants.AnimationTrack.Primary, animationName);
            // The entity is checked here because the clip can complete after it is gone.
            trackEntry.Complete += (TrackEntry entry) => {
                if (entity != null) {
                    entity.SetAnimation(Constants.AnimationTrack.Primary, idleAnimationName, true);
                }
            };
        }
        entity.PlayRandomOneOffSoundEffect(moveSounds);
    }

#region Networking

    private void UNetVersion() {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSyncVar = false;

        bool baseResult = base.OnSerialize(writer, forceAll);
        wroteSyncVar |= baseResult;

        return wroteSyncVar;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

#endregion

}
