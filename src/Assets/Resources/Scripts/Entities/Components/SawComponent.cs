using BravoNo;
using UnityEngine;

// ** NOTE: ** this entity's ObstacleComponent has a type of Saw.
//    This should be a normal, usable obstacle entity that does the work of the saw.
//    It is created and coordinated by a base object (RotatingSaw component) that
//    drives updating the position of the saw.
//
//    This should not be placed directly.
public class Saw : EntityComponent, ISyncedUpdatable
{
    /// <summary>
    /// Set by RotatingSaw.CreateSawEntity. It is cleared on pool so a reused saw never drives a
    /// removed base.
    /// </summary>
    public RotatingSaw sawBase;
    public AudioClip idleSound;

    private AudioSource _idleAudioSource;

    public override void OnUnpooled()
    {
        base.OnUnpooled();
        _idleAudioSource = entity.PlayLoopingSoundEffect(idleSound);
    }

    public override void OnPool() {
        base.OnPool();

        if (_idleAudioSource != null)
        {
            entity.RemoveAudioSource(_idleAudioSource);
            _idleAudioSource = null;
        }

        sawBase = null;
    }

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        // The base controls the saw position
        if (sawBase != null)
        {
            sawBase.UpdateSawPosition();
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        // Never stops, so the saw follows its base on every synced tick.
        return false;
    }
}
