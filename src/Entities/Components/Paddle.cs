/*
 * Drives the paddle entity spawned by a Piston on each synced tick by asking the piston to
 * reposition it. Once the ground entity the piston centers on reports no positional movement, it
 * stops updating until OnPool resets it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Paddle : EntityComponent, ISyncedUpdatable
{
    public Piston piston;
    /// <summary>
    /// One-way latch: once false it stays false until OnPool.
    /// </summary>
    private bool _shouldUpdatePosition = true;

    public override void OnPool()
    {
        base.OnPool();
        piston = null;
        _shouldUpdatePosition = true;
    }

    #region ISyncedUpdatable
    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        // Returns early when stopped; the system is never asked to stop this update, because
        // ShouldStopUpdates always returns false.
        if (!_shouldUpdatePosition) return;

        if (!piston.entity.GroundEntityToCenterTo(false).HasPositionalMovement())
        {
            _shouldUpdatePosition = false;
        }
        else
        {
            piston.UpdatePaddlePosition();
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        return false;
    }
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
