/*
 * Turns a trigger into a bomb fuse. A trigger by the entity moving the bomb starts the countdown
 * animation along with a looping fuse sound and particles. The bomb destroys itself once
 * ticksSinceTrigger equals countdownAnimationDurationInTicks, and freezing blocks both the trigger
 * and that destruction check. The fuse particles are created once, parented to the entity, moved
 * to a bone every frame and handed to the sorter. They are removed when the entity is about to be
 * destroyed or is pooled.
 */
using System.Collections.Generic;
using Spine;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimationComponent))]
public class BombTriggerComponent : TriggerComponent,
    ISyncedUpdatable, ISortedRendererProvider
{
    private const string ANIMATION_NAME_COUNTDOWN = "countdown";

    private const string BONE_NAME_FUSE_PARTICLES = "fuse_particles";

    public int countdownAnimationDurationInTicks;

    public AudioClip fuseSound;

    public GameObject fuseParticlePrefab;

    private AudioSource _fuseAudioSource;
    private ParticleSystem _fuseParticles;
    private TrackEntry _countdownTrackEntry;

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        // Fuse cleanup is hooked to the will-destroy event, so the sound and particles are removed
        // as destruction begins.
        entity.destroyComponent.onWillDestroy.AddListener(
            delegate
            {
                RemoveFuse();
            });
    }

    public override void OnPool()
    {
        base.OnPool();

        RemoveFuse();
        _countdownTrackEntry = null;
    }

    //------------
    // TRIGGERS
    //------------

    public override bool ShouldTriggerByEntity(LevelEntity otherEntity)
    {
        var currentOperation = entity.CurrentOperation();

        // A trigger also needs a current operation whose mover is the triggering entity, so only
        // the entity moving the bomb can light it.
        return base.ShouldTriggerByEntity(otherEntity)
            && !entity.IsDestroyed()
            && currentOperation != null
            && currentOperation.mover == otherEntity
            && !entity.freezableComponent.isAffected;
    }

    public override void TriggerByEntity(LevelEntity otherEntity)
    {
        base.TriggerByEntity(otherEntity);

        PlayCountdown();
    }

    public override void SyncedUpdate(int gameplayTick, float delta)
    {
        base.SyncedUpdate(gameplayTick, delta);

        // Destruction is tested only on the tick where the count equals the countdown duration,
        // not on every later tick.
        if (isTriggered
            && !entity.freezableComponent.isAffected
            && ticksSinceTrigger == countdownAnimationDurationInTicks
            && entity.destroyComponent.ShouldDestroyByEntity(entity))
        {
            entity.destroyComponent.DestroyByEntity(entity);
        }
    }

    //------------
    // ANIMATION
    //------------

    public void PlayCountdown()
    {
        entity.skeletonAnimationComponent.SetPaused(Constants.AnimationTrack.Primary, false);

        var animationTime = 0f;

        // The previous countdown's animation time is carried over, so a paused countdown resumes
        // instead of restarting.
        if (_countdownTrackEntry != null)
        {
            animationTime = _countdownTrackEntry.AnimationTime;
        }

        _countdownTrackEntry = entity.SetAnimation(
            Constants.AnimationTrack.Primary,
            ANIMATION_NAME_COUNTDOWN,
            false,
            false);

        _countdownTrackEntry.TrackTime = animationTime;
        PlayFuse();
    }

    public void PauseCountdown()
    {
        entity.skeletonAnimationComponent.SetPaused(Constants.AnimationTrack.Primary, true);
        PauseFuse();
    }

    private void PlayFuse()
    {
        if (_fuseAudioSource == null)
        {
            // The audio source and particles are created only when absent, so repeated
            // PlayCountdown calls reuse them.
            _fuseAudioSource = entity.PlayLoopingSoundEffect(fuseSound);
        }

        if (_fuseParticles == null)
        {
            _fuseParticles = Instantiate(
                fuseParticlePrefab,
                FusePosition(),
                fuseParticlePrefab.transform.rotation,
                entity.transform)
                .GetComponent<ParticleSystem>();

            // The sorter is resorted so it picks up the new particle renderer, which
            // SortedRenderers now returns.
            entity.sorter.ResortRenderers();
        }

        _fuseParticles.Play();
    }

    private void PauseFuse()
    {
        // Pausing removes the audio source but only stops the particles, which stay in place for a
        // later PlayFuse.
        RemoveFuseAudioSource();

        _fuseParticles?.Stop();
    }

    private void RemoveFuse()
    {
        RemoveFuseAudioSource();

        if (_fuseParticles != null)
        {
            // The renderer is taken out of the sorter before its particle object is destroyed.
            entity.sorter.RemoveRenderer(_fuseParticles.GetComponent<Renderer>());
            Destroy(_fuseParticles.gameObject);
            _fuseParticles = null;
        }
    }

    private void RemoveFuseAudioSource()
    {
        if (_fuseAudioSource != null)
        {
            entity.RemoveAudioSource(_fuseAudioSource);
            _fuseAudioSource = null;
        }
    }

    List<SortedRenderer> ISortedRendererProvider.SortedRenderers()
    {
        if (_fuseParticles == null)
        {
            return null;
        }

        return new List<SortedRenderer>
        {
            new SortedRenderer(
                _fuseParticles.GetComponent<Renderer>(),
                SortedRenderer.Priority.High)
        };
    }

    void Update()
    {
        if (_fuseParticles != null)
        {
            _fuseParticles.transform.position = FusePosition();
        }
    }

    Vector2 FusePosition()
    {
        var skeleton = entity.skeletonAnimationComponent.skeleton.Skeleton;
        var fuseParticlesBone = skeleton.FindBone(BONE_NAME_FUSE_PARTICLES);
        var fusePositionInBombSpace = new Vector2(fuseParticlesBone.WorldX, fuseParticlesBone.WorldY);

        // The bone's world coordinates are treated as an offset in bomb space and added to the
        // entity's world center.
        return entity.WorldCenter() + fusePositionInBombSpace;
    }
}
