/*
 * Moves ground entities that stay in contact with a river tile one step in the river's start
 * direction with a linear ease, and starts liquid foam moving along with them. On unpooling it
 * applies the stored rotation, sets up the intake particles and starts a looping idle sound, which
 * pooling removes. Rotation edits made through the rotate option turn the transform and refresh
 * the tileset.
 */
using System;
using System.Collections;
using BravoNo;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class RiverCollisionComponent : CollisionComponent, ITileObjectOptionConfigProvider, IRotateOption
{
    public enum Type { Flow, Intake }

    /// <summary>
    /// Ticks that one step of river movement takes. It also divides the eased distance to give the
    /// foam speed, so it must be above zero.
    /// </summary>
    public int moveDurationInTicks;

    public AudioClip idleSound;

    public ParticleSystem southIntakeParticleSystem;
    public ParticleSystem westIntakeParticleSystem;
    public ParticleSystem eastIntakeParticleSystem;

    /// <summary>
    /// Handle returned by PlayLoopingSoundEffect, kept so OnPool can remove that exact source.
    /// </summary>
    private AudioSource _idleAudioSource;

    /// <summary>
    /// Yields the three intake systems in a fixed south, west, east order for ResetParticles.
    /// </summary>
    public IEnumerable<ParticleSystem> ParticleSystems
    {
        get
        {
            yield return southIntakeParticleSystem;
            yield return westIntakeParticleSystem;
            yield return eastIntakeParticleSystem;
        }
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        SetRotation(entity.tileObject.StartRotation);

        // main returns a struct that forwards its writes to the particle system, so setting
        // simulationSpace on this copy takes effect.
        var mainModule = southIntakeParticleSystem.main;
        // Without an environment only the south intake shows, and it simulates in local space so
        // its particles follow the transform. Inside an environment all three keep their active
        // states and the south one simulates in world space.
        if (entity.environment == null)
        {
            southIntakeParticleSystem.gameObject.SetActive(true);
            westIntakeParticleSystem.gameObject.SetActive(false);
            eastIntakeParticleSystem.gameObject.SetActive(false);
            mainModule.simulationSpace = ParticleSystemSimulationSpace.Local;
        }
        else
        {
            mainModule.simulationSpace = ParticleSystemSimulationSpace.World;
        }

        ResetParticles();

        _idleAudioSource = entity.PlayLoopingSoundEffect(idleSound);
    }

    public override void OnPool()
    {
        base.OnPool();

        // Nulling after removal makes a second OnPool call do nothing.
        if (_idleAudioSource != null)
        {
            entity.RemoveAudioSource(_idleAudioSource);
            _idleAudioSource = null;
        }
    }

    public void ResetParticles()
    {
        foreach (var particleSystem in ParticleSystems)
        {
            // Stop and Clear drop old particles, Simulate(3f) fast-forwards three seconds so the
            // flow looks as if it is already running, and Play resumes it. The inactive west and
            // east systems are reset too.
            particleSystem.Stop();
            particleSystem.Clear();
            particleSystem.Simulate(3f);
            particleSystem.Play();
        }
    }

    private void SetRotation(float rotation)
    {
        // Negating the angle makes positive rotations clockwise, since Unity's positive z turns
        // counterclockwise: 90 becomes a z of -90, a quarter turn clockwise.
        entity.transform.rotation = Quaternion.Euler(0f, 0f, -rotation);
    }

    protected override void CollisionStay(LevelEntity otherEntity)
    {
        // Don't apply river to any entity that is already moving, isn't on the ground, or is a ground object other than a potion
        if ((otherEntity.movementComponent != null && otherEntity.movementComponent.IsMoving()) ||
            otherEntity.HasPositionalMovement() ||
            (otherEntity.IsGroundObject() && otherEntity.GroundType() != GroundComponent.Type.Potion) ||
            !otherEntity.IsGround())
            return;

        // River center plus the start direction as a vector, for example center (3, 5) plus a
        // direction vector of (1, 0) gives (4, 5).
        var targetPosition = entity.WorldCenter() + entity.StartDirection.ToVector2();
        // CollisionStay fires again on every frame while contact lasts. These two checks keep an
        // entity from being re-targeted mid-ease or pushed into an occupied cell.
        if (otherEntity.IsEasingIntoPosition())
            // Entity is already moving towards a destination
            return;
        if (IsBlockingEntityAtPosition(targetPosition))
            // Entity is already blocked by a blocking entity in front
            return;


        Log($"Easing entity {otherEntity.DescriptionShort} to {targetPosition.x}, {targetPosition.y}");

        // Start moving the entity in the direction the river is pointing
        var easingComponent = otherEntity.EaseIntoPosition(targetPosition, EaseFunction.Linear, moveDurationInTicks,
            () =>
            {
                // The entity arrived at the center of this river node
                if (ShouldStopMovingFoam(otherEntity))
                    otherEntity.groundComponent.StopMovingFoam();
            });

        if (otherEntity.groundComponent != null)
        {
            // The entity moving on the ground is made of a liquid and thus it should "fall" down the river
            var easeSpeed = (easingComponent.positioner.Distance() / moveDurationInTicks).Round(2);
            // Speed is the eased distance per tick, for example 1 unit over 30 ticks is about
            // 0.033 before Round(2) is applied.
            otherEntity.groundComponent.StartMovingFoam(easingComponent.positioner.Direction(), easeSpeed);
        }
    }

    private bool IsBlockingEntityAtPosition(Vector2 position)
    {
        // Looks within 0.49 of the target and skips non-ground entities and those on active
        // positional movement. A ground entity blocks if it is not easing at all or is easing to
        // this same position, so one easing away to another spot does not block.
        var entitiesInPosition = entity.environment.EntitiesWithinRadius(0.49f, position);
        foreach (var entityInPosition in entitiesInPosition)
        {
            if (!entityInPosition.IsGround() || entityInPosition.HasActivePositionalMovement())
                continue;

            if (!entityInPosition.IsEasingIntoPosition() || entityInPosition.IsEasingIntoPosition(position))
                return true;
        }

        return false;
    }

    private bool ShouldStopMovingFoam(LevelEntity otherEntity)
    {
        // Runs when an ease ends. Foam keeps moving while the entity still touches any river, so
        // it carries on across adjoining river tiles.
        return otherEntity.groundComponent != null &&
               otherEntity.collisionComponent.EntitiesInContact(ObstacleComponent.Type.River).IsEmpty();
    }

    #region ITileObjectOptionConfigProvider Methods

    TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
    {
        return new[]
        {
            new TileObjectOptionConfig("RotateOption", 20)
        };
    }

    #endregion

    #region IRotateOption Methods

    void IRotateOption.OnStartRotationUpdated(float rotation)
    {
        SetRotation(rotation);
        // After the transform is rotated, the tileset is refreshed for the environment using the
        // level's theme.
        entity.tilesetComponent.UpdateTileset(entity.environment, entity.environment.gameState.level.Theme_);
    }

    Direction? IRotateOption.NextPossibleRotationDirection(BuilderManager builderManager)
    {
        // Always offers the direction after StartDirection and never returns null.
        return entity.StartDirection.Rotate();
    }

    #endregion
}
