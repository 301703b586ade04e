/*
 * Extends positional movement for ground-borne entities with movement foam, a looping movement
 * sound and propagation to linked entities. Beginning to move starts the foam and the sound and
 * sends each linked entity toward its next waypoint, and reversing reverses each linked entity.
 * Pausing also pauses the linked entities at coordinates kept at their start-layout offset.
 * Pausing or stopping ends the foam and the sound, and pooling also stops the sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public class GroundPositionalMovementComponent : PositionalMovementComponent {
  public AudioClip movementSound;
  /// <summary>
  /// Holds the looping source while it plays; null means no sound is active, which
  /// PlayMovementSound checks to avoid starting a second loop.
  /// </summary>
  private AudioSource _movementAudioSource;

  public override void OnPool() {
    base.OnPool();
    this.StopMovementSound();
  }

  protected override void PositionalMovementComponentDidBeginMoving(Direction direction) {
    base.PositionalMovementComponentDidBeginMoving(direction);
    this.entity.groundComponent.StartMovingFoam(direction, this.distancePerTick);
    this.PlayMovementSound();

    if (this.entity.linkableComponent != null) {
      foreach (var linkedEntity in this.entity.linkableComponent.LinkedEntities) {
        linkedEntity.positionalMovementComponent.StartMovementTowardsNextWaypoint();
      }
    }
  }

  protected override void PositionalMovementComponentDidChangeDirection(Direction direction) {
    base.PositionalMovementComponentDidChangeDirection(direction);
    // A change of direction restarts only the foam; the looping sound carries on.
    this.entity.groundComponent.StartMovingFoam(direction, this.distancePerTick);
  }

  protected override void PositionalMovementComponentDidReverse() {
    base.PositionalMovementComponentDidReverse();

    if (this.entity.linkableComponent != null) {
      foreach (var linkedEntity in this.entity.linkableComponent.LinkedEntities) {
        linkedEntity.positionalMovementComponent.Reverse();
      }
    }
  }

	/// <summary>
	/// Pauses at the nearest coordinate, then shifts each linked entity by the difference in start
	/// coordinates: this entity starting at (2,3), a linked one at (4,3), and a pause at (5,7) put
	/// the linked entity at (7,7).
	/// </summary>
	public override void Pause() {
    Coordinate startCoordinate = this.entity.NearestCoordinate();
    this.Pause(startCoordinate);

    if (this.entity.linkableComponent != null) {
      foreach (var linkedEntity in this.entity.linkableComponent.LinkedEntities) {
        // Linked entities already paused or not set to move are skipped, so they are not
        // repositioned.
        if (linkedEntity.positionalMovementComponent.shouldMove && !linkedEntity.positionalMovementComponent.isPaused) {
          var offset = linkedEntity.tileObject.startCoordinate - this.entity.tileObject.startCoordinate;
          linkedEntity.positionalMovementComponent.Pause(startCoordinate + offset);
        }
      }
    }
	}

	protected override void PositionalMovementComponentDidPause(Coordinate endCoordinate) {
		base.PositionalMovementComponentDidPause(endCoordinate);
    this.entity.groundComponent.StopMovingFoam();
    this.StopMovementSound();
	}

  protected override void PositionalMovementComponentDidStop(Coordinate endCoordinate) {
    base.PositionalMovementComponentDidStop(endCoordinate);
    this.entity.groundComponent.StopMovingFoam();
    this.StopMovementSound();
  }

  public override TileObjectOptionConfig[] TileObjectOptions() {
    var tileObjectOptions = new List<TileObjectOptionConfig>(base.TileObjectOptions());

    if (this.entity.HasPositionalMovement()) {
      // The link option is offered only to entities that have positional movement.
      tileObjectOptions.Add(new TileObjectOptionConfig("LinkOption", 11));
    }
  
    return tileObjectOptions.ToArray();
  }

  private void PlayMovementSound() {
    if (this._movementAudioSource == null) {
      this._movementAudioSource = this.entity.PlayLoopingSoundEffect(this.movementSound);
    }
  }

  /// <summary>
  /// Clears the field after removal so the next movement start can begin a fresh loop.
  /// </summary>
  private void StopMovementSound() {
    if (this._movementAudioSource != null) {
      this.entity.RemoveAudioSource(this._movementAudioSource);
      this._movementAudioSource = null;
    }
  }
}
