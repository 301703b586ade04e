using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using UnityEngine;
using I2.Loc;
using BravoNo;

/// <summary>
/// Component for entities that can be affected by effects like burn, freeze, poison, and charm
/// </summary>
[ExecuteInEditMode]
public partial class EffectComponent : EntityComponent, ISyncedUpdatable, ISortedRendererProvider, IEnvironmentSpawnListener, IStartFeatureOption
{
    public enum Type
    {
        Burnable = 1,
        Freezable = 2,
        Poisonable = 3,
        Charmable = 4
    }
    
    private const string ANIMATION_NAME_CLEANSE = "cleanse";
    
    [ReadOnly]
    public bool isAffected;
	public bool isHurtByEffect;
	public bool isImmune;
	public bool affectOnStart;
	public bool affectOnContact; // meaning that this effect component will infect other effect components it comes into contact with
	public int effectDurationInTicks;
	[ReadOnly]
	public int ticksSinceAffected;
	public Constants.AnimationTrack animationTrack;
    public AudioClip affectSound;
    public AudioClip effectLoopSound;
    public AudioClip unaffectSound;

    /* Particles */
    public string particlesPrefabName;
	public bool displaysParticles;
	public float particlesVolumeScale;
	public float particlesRateMultiplier;
    
    protected Renderer _particlesRenderer;
    
    private AudioSource _effectLoopSource;

    /// <summary>
    /// The base value matches no enum member. Subclasses override it, and GetEffectComponent(type)
    /// looks components up by it.
    /// </summary>
    public virtual Type type => 0;
    
    protected virtual string _effectMessageKey => null;
    protected virtual Color _effectMessageColor => Color.white;
    /// <summary>
    /// Subclasses must override this. It is read only after the entity is found to have a skeleton.
    /// </summary>
    protected virtual string _effectAnimationName => throw new Exception($"Missing effect animation name");

    /// <summary>
    /// True from placement until entity spawning completes, so IsEnemy treats the entity as
    /// affected before OnEnvironmentSpawnComplete applies the effect.
    /// </summary>
    public bool WillBeAffected => affectOnStart && !GameplayManager.IsEntitiesSpawnComplete;

    public EffectComponent()
    {
        isHurtByEffect = true;
        affectOnContact = true;
        effectDurationInTicks = 60;
        particlesPrefabName = string.Empty;
        displaysParticles = true;
        particlesVolumeScale = 0.6f;
        particlesRateMultiplier = 1;
        particlesPosition = Vector2.zero;
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        TileObject.StartFeatureAttributes? startFeature = StartFeature();
        if (startFeature.HasValue)
        {
            // The start feature can only switch affectOnStart on. OnPool restores the prefab
            // value.
            affectOnStart |= entity.tileObject.HasStartFeature(startFeature.Value);
        }

        // Before spawning completes, OnEnvironmentSpawnComplete applies the effect instead.
        if (affectOnStart && GameplayManager.IsEntitiesSpawnComplete)
        {
            if (LevelContext.Instance.isBuildMode && entity.environment != null)
            {
                // prefab is being placed into builder, delay affecting until placed
                entity.skeletonAnimationComponent.onSpawnComplete.AddListener(AffectSelf);
            }
            else
            {
                AffectSelf();
            }
        }
    }

    /// <summary>
    /// Resets attributes to default values before returning back to pool
    /// </summary>
    public override void OnPool()
    {
        base.OnPool();
        
        // Undoes the start feature OR'd in by OnUnpooled, so a reused entity starts with the
        // prefab setting.
        var startConfig = LevelEntityFactory.Instance.EntityPrefab(entity.entityName).GetComponent(GetType());
        affectOnStart = ((EffectComponent) startConfig).affectOnStart;
        
        SkeletonAnimationComponent skeletonAnimationComponent = entity.skeletonAnimationComponent;
        // Stops a pooled entity from affecting itself when a later spawn completes.
        skeletonAnimationComponent?.onSpawnComplete?.RemoveListener(AffectSelf);

        Unaffect();
    }

    private void AffectSelf()
    {
        AffectByEntity(entity);
    }

    /// <summary>
    /// Returns effect-specific <see cref="TileObject.StartFeatureAttributes"/> to query when
    /// determining whether this entity is "pre-effected" at placement.
    /// </summary>
    protected virtual TileObject.StartFeatureAttributes? StartFeature()
    {
        return null;
    }

    /// <summary>
    /// Returns if this effect component should be affected by the provided entity when in contact
    /// </summary>
    /// <param name="otherEntity">Entity to check for</param>
    /// <returns>Other entity effect component's <see cref="EffectComponent.affectOnContact"/> bool if this one isn't immune, isn't affected, and the bool of the other one is true</returns>
    public virtual bool ShouldAffectByEntity(LevelEntity otherEntity)
    {
        // projectiles should not affect their own shooter
        var projectile = otherEntity.GetComponent<Projectile>();
        if (projectile != null && projectile.shooter == entity)
        {
            return false;
        }
        
        var effectComponent = otherEntity.GetEffectComponent(type);
        // The source must itself be affected and spread on contact. The target must be enabled,
        // not immune and not yet affected. Neither may be destroyed. They must share a plane, or
        // one must be centered on the other.
        return enabled && effectComponent != null && effectComponent.affectOnContact && effectComponent.isAffected && !isImmune && !isAffected &&
               !entity.IsDestroyed() && !otherEntity.IsDestroyed() && 
               (entity.IsOnSamePlane(otherEntity) || otherEntity.GroundEntityToCenterTo() == entity || entity.GroundEntityToCenterTo() == otherEntity); // only affect if on same plane or if ground entity to center to is affected entity
    }

    /// <summary>
    /// Affects self with effect component and changes animations if it is an animated object
    /// </summary>
    public virtual void AffectByEntity(LevelEntity otherEntity)
    {
        // Re-applying does nothing and does not restart the timer.
        if (isAffected)
        {
            return;
        }
        
        isAffected = true;
        ticksSinceAffected = 0;
        
        DisplayEffectParticles();
        PlayEffectAnimation();
        
        if (isHurtByEffect)
        {
            // With effectDurationInTicks 0 the effect ends at once: 0 ticks elapsed equals 0.
            UpdateEffect(0); // calling UpdateEffect() with 0 ticks just to check whether the affective effect should immediately finish
            DisplayAffectedMessage();
        }

        if (affectSound != null)
        {
            PlayAffectSound();
        }
    }

    protected virtual void PlayAffectSound()
    {
        entity.PlayOneOffSoundEffect(affectSound);
    }

    /// <summary>
    /// Creates particle gameobject, instantiates it and becomes child of this entity
    /// </summary>
    protected virtual void DisplayEffectParticles()
    {
        if (particlesPrefabName.IsEmpty() || !displaysParticles)
        {
            return;
        }
        
        GameObject particlesPrefab = Resources.Load("Prefabs/Particles/" + particlesPrefabName) as GameObject;
        
        ParticleSystem particles = Instantiate(particlesPrefab, entity.WorldCenter(), particlesPrefab.transform.rotation, entity.display.transform).GetComponent<ParticleSystem>();
        particles.transform.localPosition = particlesPosition;
        
        var shape = particles.shape;
        shape.scale = new Vector3(particlesVolumeScale, particlesVolumeScale, particlesVolumeScale);
        
        var emission = particles.emission;
        // Rate is relative to the default volume of 0.6. A prefab rate of 10 with scale 0.3 and
        // multiplier 1 gives 10 / 0.6 * 0.3 = 5.
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(emission.rateOverTime.constant / 0.6f * particlesVolumeScale * particlesRateMultiplier);
        _particlesRenderer = particles.GetComponent<Renderer>();
        // Resorting picks up the new renderer through SortedRenderers.
        entity.sorter.ResortRenderers();

        if (effectLoopSound != null)
        {
            _effectLoopSource = entity.PlayLoopingSoundEffect(effectLoopSound);
        }
    }

    void ISyncedUpdatable.SyncedUpdate(int gameplayTick, float delta)
    {
        if (isAffected && isHurtByEffect)
        {
            // One tick per synced update. Effects that don't hurt never count down.
            UpdateEffect(1);
        }
    }

    bool ISyncedUpdatable.ShouldStopUpdates()
    {
        return false;
    }

    /// <summary>
    /// Increments ticks by the number provided and calls <see cref="OnEffectFullyElapsed"/> when the effect duration is reached
    /// </summary>
    protected virtual void UpdateEffect(int ticks)
    {
        ticksSinceAffected += ticks;
        // Equality fires once, on the exact tick. The count keeps rising afterwards without firing
        // again.
        if (ticksSinceAffected == effectDurationInTicks)
        {
            OnEffectFullyElapsed();
        }
    }

    /// <summary>
    /// Called when the effect has played out its full duration
    /// </summary>
    protected virtual void OnEffectFullyElapsed()
    {
    }

    protected virtual void PlayEffectAnimation()
    {
        if (!entity.HasSkeleton())
        {
            return;
        }
        
        if (!entity.HasAnimationName(_effectAnimationName))
        {
            this.LogWarning("Cannot play animation " + _effectAnimationName + " for " + entity.Description);
            return;
        }
        
        entity.SetAnimation(animationTrack, _effectAnimationName);
    }

    /// <summary>
    /// Displays fading text above entity indicating the effect type they were affected by
    /// </summary>
    private void DisplayAffectedMessage()
    {
        EntityMessageDisplayExtensions.DisplayMessage(entity, LocalizationManager.GetTranslation(_effectMessageKey).ToUpper(), 1f, _effectMessageColor);
    }

    /// <summary>
    /// Unaffect entity, stops any particles playing and plays animations for being cleansed
    /// </summary>
    public virtual void Unaffect()
    {
        // Captured before clearing so the unaffect sound plays only if the effect was on. OnPool
        // calls this on unaffected components too.
        bool wasAffected = isAffected;
        
        ticksSinceAffected = 0;
        isAffected = false;

        StopEffectParticles();
        
        PlayCleanseAnimation();

        if (unaffectSound != null && wasAffected && !entity.IsDestroyed())
        {
            entity.PlayOneOffSoundEffect(unaffectSound);
        }

        if (_effectLoopSource != null)
        {
            entity.RemoveAudioSource(_effectLoopSource);
            _effectLoopSource = null;
        }
    }

    protected virtual void StopEffectParticles()
    {
        if (_particlesRenderer != null)
        {
            entity.sorter.RemoveRenderer(_particlesRenderer);
            // Without an environment the particles are destroyed at once. Otherwise they stop
            // emitting and are moved to the environment so live particles finish after the entity
            // goes.
            if (entity.environment == null)
            {
                Destroy(_particlesRenderer.gameObject);
            }
            else
            {
                _particlesRenderer.gameObject.AddComponent<ParticleSystemAutoDestroy>(); // will play particles and then remove itself from the environment entity manager
                _particlesRenderer.GetComponent<ParticleSystem>().Stop();
                _particlesRenderer.transform.parent = entity.environment.transform;
            }
            _particlesRenderer = null;
        }
    }

    private void PlayCleanseAnimation()
    {
        if (!entity.HasSkeleton() || !entity.HasAnimationName(ANIMATION_NAME_CLEANSE))
        {
            return;
        }
        
        entity.SetAnimation(animationTrack, ANIMATION_NAME_CLEANSE);
        entity.ApplyAnimation();

        // immediately update skeleton pose so when Unaffect() is called we can instantly call UpdateSpritesByColor()
        entity.skeletonAnimationComponent.skeleton.Update(0);
    }

    List<SortedRenderer> ISortedRendererProvider.SortedRenderers()
    {
        if (_particlesRenderer == null) // we have entities affected by immunity that might not have particles, even though entity "is affected"
        {
            return null;
        }
        return new List<SortedRenderer> {new SortedRenderer(_particlesRenderer, SortedRenderer.Priority.High)};
    }

    void IEnvironmentSpawnListener.OnEnvironmentSpawnComplete()
    {
        if (affectOnStart)
        {
            AffectByEntity(entity);
        }
    }

    bool IStartFeatureOption.ShouldEnable(BuilderManager builderManager, TileObject.StartFeatureAttributes feature)
    {
        return true;
    }
 
    void IStartFeatureOption.OnStartFeatureUpdated()
    {
        // Components without a start feature query the enum's default value.
        if (entity.tileObject.HasStartFeature(StartFeature().GetValueOrDefault()))
        {
            AffectByEntity(entity);
        }
        else
        {
            Unaffect();
        }
    }
}

public static class EffectComponentExtensions
{
    public static void ClearEffects(this LevelEntity self)
    {
        foreach (var effectComponent in self.EffectComponentsEnumerator())
        {
            // Filtering skips the cleanse animation for components that were never affected.
            if (effectComponent.isAffected)
            {
                effectComponent.Unaffect();
            }
        }
    }
}
