/*
 * Moves a game object from a start to an end position over a set number of synced ticks with a
 * VectorEaser, one tick per SyncedUpdate, then calls an optional completion callback. Ease starts
 * a new run and replaces any earlier one. StopEasing halts a run without calling the callback.
 * Movement goes through PositionTracker when present, otherwise through the transform. The state
 * hash includes position and easing progress.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

public class EasingComponentEvent : UnityEvent<EasingComponent> { }

public class EasingComponent : MonoBehaviour, ISyncedUpdatable, IStateHashable, IEntityComponent, IPoolable {
    /// <summary>
    /// Bounds used by EaseDurationInTicks in the extensions.
    /// </summary>
    public const int MIN_DURATION_IN_TICKS = 15;
    public const int MAX_DURATION_IN_TICKS = 25;
    LevelEntity _entity;
    PositionTracker _positionTracker;

    public bool isEasing;
    public VectorEaser positioner;
    /// <summary>
    /// Called once when a run completes; cleared by OnPool.
    /// </summary>
    UnityAction _Completion;

    public LevelEntity entity {
        get {
            if (this._entity == null) {
                this._entity = this.GetComponent<LevelEntity>();
            }
            return this._entity;
        }
        set {
            this._entity = value;
        }
    }

    public PositionTracker positionTracker {
        get {
            if (this._positionTracker == null) {
                this._positionTracker = this.GetComponent<PositionTracker>();
            }
            return this._positionTracker;
        }
    }

    // <IPoolable>
    public int PoolPriority => 0;

    public void OnUnpooled () {}
    
    /// <summary>
    /// Clears run state so a pooled object does not resume an old ease or callback.
    /// </summary>
    public void OnPool () {
        this.isEasing = false;
        this.positioner = null;
        this._Completion = null;
    }
    // </IPoolable>

    public void Ease (float tickDuration, Vector2 startPosition, Vector2 endPosition, EaseFunction easeFunction, UnityAction Completion = null) {
        // Replaces any previous run and callback; startPosition need not equal the current
        // position.
        this.isEasing = true;
        this._Completion = Completion;
        this.positioner = new VectorEaser(startPosition, endPosition, tickDuration, easeFunction);
    }

    public void StopEasing () {
        // Leaves the positioner in place but skips the callback; later updates do nothing until
        // Ease is called again.
        this.isEasing = false;
    }

    // <ISyncedUpdatable>
    public void SyncedUpdate (int gameplayTick, float delta) {
        if (this.isEasing && this.positioner != null && !this.positioner.IsComplete()) {
            // Advances exactly 1 tick regardless of delta, keeping easing in step with gameplay
            // ticks.
            Vector3 position = this.positioner.Update(1);
            // We need to use position tracker here to correctly handle push logic.
            if (this.positionTracker != null) {
                this.positionTracker.UpdatePosition(position);
            }
            else {
                this.transform.position = position;
            }

            if (this.positioner.IsComplete()) {
                // Stopping before the callback lets a callback that calls Ease start a fresh run
                // that is not stopped afterward.
                this.StopEasing();

                this._Completion?.Invoke();
            }
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates() {
        return false;
    }
    // </ISyncedUpdatable>

    // <IStateHashable>
    int IStateHashable.StateHash() {
        // XORs the rounded position with the elapsed and total ticks when a run exists.
        int hash = this.transform.RoundedPositionHash();
        if (this.positioner != null) {
            hash ^= this.positioner.elapsed.GetHashCode() ^ this.positioner.tickDuration.GetHashCode();
        }
        return hash;
    }

    string IStateHashable.StateDescription() {
        string description = this.gameObject.RoundedPositionString();
        if (this.positioner != null) {
            // Appends progress as elapsed/total, for example "12/30".
            description += " " + this.positioner.elapsed + "/" + this.positioner.tickDuration;
        }
        return description;
    }
    // </IStateHashable>
}
