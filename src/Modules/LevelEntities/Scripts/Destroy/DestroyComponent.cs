/*
 * Tracks whether a level entity has been destroyed and by whom, filters which entities may destroy
 * it, and runs the destruction sequence. Will-destroy listeners fire at once. Did-destroy
 * listeners fire immediately, after sinking into water, or after a death animation timed in synced
 * ticks. SyncedUpdate advances the tick counter for the death-animation path, and OnPool resets
 * all state and listeners for reuse. SpawnDestroyParticles separately builds debris and a particle
 * burst that drifts with the entity's last-frame movement.
 */
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DestroyComponent : EntityComponent, ISyncedUpdatable {
    const string ANIMATION_NAME_DEATH = "death";
    
    public static Vector2 minDestroyVelo = new Vector2(-0.4f, -0.4f);
    /// <summary>
    /// Mirror of minDestroyVelo, (0.4, 0.4); together they clamp the particle drift to ±0.4 on each
    /// axis.
    /// </summary>
    public static Vector2 maxDestroyVelo = minDestroyVelo * -1;

    public bool logDestroy = false;
    public bool isDestroyable = true;
    public string destroyParticlesPrefabPath = "Prefabs/Particles/DestroyParticles";
    public Color destroyParticlesColor = Color.black;
    public float destroyParticlesMinStartSize = 0.15f;
    public float destroyParticlesMaxStartSize = 0.2f;
    public List<Sprite> destroyDecalSprites;
    public GameObject debrisPrefab;
    public Color debrisTint = Color.white;
    public bool shouldDisplayDestroyCloudParticles = false;
    public List<GameObject> allowedDestroyers;
    public List<GameObject> excludedDestroyers;
    public AudioClip[] destroySounds;
    public bool playDeathAnimation = false;
    /// <summary>
    /// Number of SyncedUpdate ticks after destruction at which onDidDestroy fires when
    /// playDeathAnimation is set.
    /// </summary>
    public int deathAnimationDurationInTicks;
    public LevelEntityEvent2 onWillDestroy = new LevelEntityEvent2();
    public LevelEntityEvent2 onDidDestroy = new LevelEntityEvent2();
    /// <summary>
    /// Vector2.zero means unset; SpawnDestroyParticles then falls back to the entity's world
    /// center.
    /// </summary>
    public Vector2 destroyContactPoint = Vector2.zero;

    [ReadOnly]
    public bool isDestroyed = false;
    [ReadOnly]
    public LevelEntity destroyer;
    /// <summary>
    /// Counts SyncedUpdate ticks since DestroyByEntity and is compared against
    /// deathAnimationDurationInTicks.
    /// </summary>
    [ReadOnly, SerializeField]
    int _ticksSinceDestroy = 0;

    // Used to store the allowed/excluded destroyer names.
    private List<string> _allowedDestroyerNames = null;
    private List<string> _excludedDestroyerNames = null;

    /// <summary>
    /// Resolves the destroyer prefabs to entity names once. A null list stays null, which
    /// ShouldDestroyByEntity treats as no restriction. Each listed object needs a LevelEntity
    /// component.
    /// </summary>
    void Awake () {
        this._allowedDestroyerNames = this.allowedDestroyers?.Select(delegate(GameObject destroyer) {
            return destroyer.GetComponent<LevelEntity>().entityName;
        }).ToList();
        this._excludedDestroyerNames = this.excludedDestroyers?.Select(delegate(GameObject destroyer) {
            return destroyer.GetComponent<LevelEntity>().entityName;
        }).ToList();
    }

    /// <summary>
    /// Clears destroy state and every listener, including callbacks added by DestroyByEntity, so a
    /// reused entity starts undestroyed without callbacks from its previous life.
    /// </summary>
    public override void OnPool() {
        base.OnPool();
        this._ticksSinceDestroy = 0;
        this.isDestroyed = false;
        this.destroyer = null;
        this.destroyContactPoint = Vector2.zero;
        this.onWillDestroy.RemoveAllListeners();
        this.onDidDestroy.RemoveAllListeners();
    }

    /// <summary>
    /// True only while enabled, destroyable and not yet destroyed. The entity destroying itself
    /// skips the name lists. Otherwise the destroyer's name must be in a non-empty allowed list and
    /// absent from a non-empty excluded list. Example: allowed [a], excluded [] lets only a;
    /// allowed [], excluded [b] lets anything but b.
    /// </summary>
    public virtual bool ShouldDestroyByEntity(LevelEntity destroyer) {
        return this.enabled && this.isDestroyable && !this.isDestroyed &&
            (destroyer == entity || // Avoid any restrictions to destroyer when the destroyer is the entity itself.
            ((this._allowedDestroyerNames == null || !this._allowedDestroyerNames.Any() || this._allowedDestroyerNames.Contains(destroyer.entityName)) &&
            (this._excludedDestroyerNames == null || !this._excludedDestroyerNames.Any() || !this._excludedDestroyerNames.Contains(destroyer.entityName))));
    }

    public virtual void DestroyByEntity(LevelEntity destroyer) {
        DestroySystem destroySystem = this.entity.environment.destroySystem;
        // Routes the two phases to the environment's DestroySystem.
        this.DestroyByEntity(destroyer, destroySystem.EntityWillDestroy, destroySystem.EntityDidDestroy);
    }

    // This overload is used to let specific components control when to trigger the two public behaviors.
    public virtual void DestroyByEntity(LevelEntity destroyer, UnityAction<LevelEntity, LevelEntity> WillDestroyCallback, UnityAction<LevelEntity, LevelEntity> DidDestroyCallback) {
        // Callbacks are added as listeners and stay registered until OnPool removes them.
        if (WillDestroyCallback != null) {
            this.onWillDestroy.AddListener(WillDestroyCallback);
        }
        if (DidDestroyCallback != null) {
            this.onDidDestroy.AddListener(DidDestroyCallback);
        }

        // The attacker's hit sound plays only when a destroyer with an attack component and a
        // sound is given.
        if (destroyer != null && destroyer.attackComponent != null && destroyer.attackComponent.attackHitSound != null) {
            destroyer.PlayOneOffSoundEffect(destroyer.attackComponent.attackHitSound);
        }

        // State is set before onWillDestroy fires, so listeners already see isDestroyed and
        // destroyer, and the tick counter restarts for the death-animation timer.
        this.isDestroyed = true;
        this.destroyer = destroyer;
        this._ticksSinceDestroy = 0;
        this.onWillDestroy.Invoke(destroyer, this.entity);

        // Three endings. A destroyer in water with a sinkable entity defers onDidDestroy until
        // sinking finishes. A death animation defers it to SyncedUpdate. Otherwise it fires now.
        if (destroyer != null && destroyer.OffGroundType() == OffGroundComponent.Type.Water && this.entity.IsSinkable()) {
            this.entity.sinkableComponent.SinkAndVanish(() => this.onDidDestroy.Invoke(destroyer, this.entity));
        }
        else if (this.playDeathAnimation) {
            Constants.AnimationTrack track = Constants.AnimationTrack.Primary;
            this.entity.ClearAnimation(track);
            // The animation name is "death_" followed by the movement direction as a lowercase
            // string.
            string spineAnimationName = ANIMATION_NAME_DEATH + '_' + this.entity.movementComponent.direction.ToStringLower();
            this.entity.SetAnimation(track, spineAnimationName, false);
        }
        else {
            this.onDidDestroy.Invoke(destroyer, this.entity);
        }

        if (this.logDestroy) {
            // The destroyer may be null here, so its description is read with the null-conditional
            // operator.
            GameplayManager.TickLog(this, "Destroyed by " + destroyer?.Description);
        }
    }

    /// <summary>
    /// Spawns optional debris and a particle burst at the contact point, or at the center when no
    /// contact point is set, and returns the particle object.
    /// </summary>
    public GameObject SpawnDestroyParticles (Vector2 destroyerVelocity) {
        Vector2 particlePosition = this.destroyContactPoint == Vector2.zero ? this.entity.WorldCenter() : this.destroyContactPoint;
        // Drift is 80% of last-frame translation, clamped per axis: a translation of (1, 0.2)
        // gives (0.8, 0.16), then (0.4, 0.16).
        Vector2 veloWithMov = (Vector2)this.entity.positionTracker.LastFrameTranslation() * 0.8f;
        Vector2 velo = veloWithMov.Clamp(minDestroyVelo, maxDestroyVelo);

        if (this.debrisPrefab != null) {
            // Uses the contact point's x but the entity center's y, parented to the environment.
            Debris debris = Object.Instantiate(this.debrisPrefab, position: particlePosition.With(y: this.entity.WorldCenter().y), rotation: this.debrisPrefab.transform.rotation, parent: this.entity.environment.transform).GetComponent<Debris>();

            debris.SpawnFromEntity(this.entity, destroyerVelocity);

            // The debris glides by the clamped drift over 30 ticks.
            EasingComponent easer = debris.gameObject.AddComponent<EasingComponent>();
            Vector3 end = debris.transform.position + (Vector3)velo;
            easer.Ease(tickDuration: 30, startPosition: debris.transform.position, endPosition: end, easeFunction: EaseFunction.QuadraticOut);
        }

        GameObject destroyParticlesObject = Resources.Load<GameObject>(this.destroyParticlesPrefabPath);
        GameObject destroyParticles = Object.Instantiate(destroyParticlesObject, position: particlePosition.With(y: this.entity.WorldCenter().y), rotation: destroyParticlesObject.transform.rotation, parent: this.entity.environment.transform);
        if (Application.isEditor) {
            // Editor-only naming to identify the particles in the hierarchy.
            destroyParticles.gameObject.name = entity.tileObject.ShortId.Bracketed() + entity.entityName.Bracketed() + " DestroyParticles";
        }

        var particleSystem = destroyParticles.GetComponent<ParticleSystem>();

        var velocityModule = particleSystem.velocityOverLifetime;
        // Scales the drift by 10, with y negated: a drift of (0.4, 0.16) becomes a velocity of (4,
        // -1.6).
        velocityModule.x = new ParticleSystem.MinMaxCurve(velo.x*10);
        velocityModule.y = new ParticleSystem.MinMaxCurve(-velo.y*10);

        var mainModule = particleSystem.main;
        mainModule.startColor = this.destroyParticlesColor;
        mainModule.startSize = new ParticleSystem.MinMaxCurve(this.destroyParticlesMinStartSize, this.destroyParticlesMaxStartSize);
        if (this.entity.IsExploded()) {
            // Exploded entities get the prefab's constant start speed plus 2.
            mainModule.startSpeed = new ParticleSystem.MinMaxCurve(mainModule.startSpeed.constant+2);
        }

        Renderer particleRenderer = destroyParticles.GetComponent<Renderer>();
        // Copies the entity's sorting so the particles layer with it.
        particleRenderer.sortingLayerName = this.entity.sorter.sortingLayerName;
        particleRenderer.sortingOrder = this.entity.sorter.sortingOrder;

        return destroyParticles;
    }

    public virtual void SyncedUpdate(int gameplayTick, float delta) {
        if (this.isDestroyed) {
            // The counter advances only after destruction.
            this._ticksSinceDestroy++;
        }

        // Fires on the exact tick the counter reaches the duration, for example the 20th update
        // after destruction when the duration is 20. It is skipped while sinking, because the sink
        // callback fires onDidDestroy instead.
        if (this.playDeathAnimation && (this.entity.sinkableComponent == null || !this.entity.sinkableComponent.isSinking) && this._ticksSinceDestroy == this.deathAnimationDurationInTicks) {
            this.onDidDestroy?.Invoke(this.destroyer, this.entity);
        }
    }

    public virtual bool ShouldStopUpdates() {
        // Never asks to stop synced updates.
        return false;
    }
}
