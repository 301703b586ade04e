/*
 * Tests the position tracker's choice to stop or keep synced updates, and how it reports movement
 * since the last synced update. Each test waits one frame, then works on the testComponent,
 * levelEntity and environment that the ComponentTests base provides. The stop-update tests add one
 * reason to keep updating to a blank entity: the alwaysUpdate flag, moving ground, easing, or
 * positional movement. The translation tests call SyncedUpdate to record a reference position,
 * move the transform, and then query the tracker.
 */
using NUnit.Framework;
using BravoNo;
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;

namespace KR2.Tests.Components
{
  public class PositionTrackerTests : ComponentTests<PositionTracker>
  {
    /// <summary>
    /// The as cast yields null if the base fixture's testComponent is not a PositionTracker, so
    /// every test below would then fail on a null reference.
    /// </summary>
    private PositionTracker positionTracker => testComponent as PositionTracker;

    [UnityTest]
    public IEnumerator ShouldStopUpdates_BlankEntity()
    {
      yield return null;
      // With no grounding, easing, movement or alwaysUpdate flag, the tracker is expected to ask
      // for updates to stop.
      Assert.IsTrue(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator ShouldStopUpdates_AlwaysUpdate()
    {
      yield return null;
      // alwaysUpdate is expected to keep updates running on an entity that would otherwise stop.
      positionTracker.alwaysUpdate = true;
      Assert.IsFalse(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator ShouldStopUpdates_NonMoveable_Grounded()
    {
      yield return null;
      var groundedComponent = levelEntity.gameObject.AddComponent<GroundedComponent>();
      // The entity's component cache is refreshed after the GroundedComponent is added and before
      // it is grounded.
      levelEntity.CacheComponents();
      var tileObject = new TileObject("ground", "ground");
      var groundEntity = environment.AddLevelEntity(tileObject);
      // The ground has no positional movement, so being grounded alone still lets updates stop.
      groundedComponent.GroundTo(groundEntity);

      Assert.IsTrue(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator ShouldStopUpdates_NonMoveable_Grounded_GroundMoving()
    {
      yield return null;
      var groundedComponent = levelEntity.gameObject.AddComponent<GroundedComponent>();
      levelEntity.CacheComponents();
      // The same setup as the previous test, except the ground gets positional movement (1, 1, 0).
      // Riding moving ground is expected to keep updates running.
      var tileObject = new TileObject("ground", "ground").WithPositionalMovement(1, 1, 0);
      var groundEntity = environment.AddLevelEntity(tileObject);
      groundedComponent.GroundTo(groundEntity);

      Assert.IsFalse(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator ShouldStopUpdates_NonMoveable_Easing()
    {
      yield return null;
      // An easing toward (10, 10) that is still under way keeps the tracker updating.
      levelEntity.EaseIntoPosition(new Vector2(10f, 10f), EaseFunction.Linear);
      Assert.IsFalse(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator ShouldStopUpdates_NonMoveable_HasPositionalMovement()
    {
      yield return null;
      // Positional movement on the entity's own tile object also keeps updates running.
      levelEntity.tileObject.positionalMovement = new PositionalMovement(new Coordinate(1, 1));
      Assert.IsFalse(((ISyncedUpdatable)positionTracker).ShouldStopUpdates());
    }

    [UnityTest]
    public IEnumerator LastFrameTranslation()
    {
      yield return null;
      levelEntity.transform.position = new Vector3(10f, 10f);
      ((ISyncedUpdatable)positionTracker).SyncedUpdate(1, 1f);
      levelEntity.transform.position = new Vector3(10f, 20f);

      Assert.AreEqual(positionTracker.LastFrameTranslation(), new Vector2(0f, 10f));
    }

    [UnityTest]
    public IEnumerator HasTranslation_NoneSet()
    {
      yield return null;
      // No SyncedUpdate has run yet, so no translation is reported.
      Assert.IsFalse(positionTracker.HasTranslation());
    }

    [UnityTest]
    public IEnumerator HasTranslation_ZeroMovement()
    {
      yield return null;
      levelEntity.transform.position = new Vector3(10f, 10f);
      ((ISyncedUpdatable)positionTracker).SyncedUpdate(1, 1f);
      // The entity ends where it was when SyncedUpdate ran, so the difference is zero and no
      // translation is reported.
      levelEntity.transform.position = new Vector3(10f, 10f);
      Assert.IsFalse(positionTracker.HasTranslation());
    }

    [UnityTest]
    public IEnumerator HasTranslation_NonZeroMovement()
    {
      yield return null;
      levelEntity.transform.position = new Vector3(10f, 10f);
      ((ISyncedUpdatable)positionTracker).SyncedUpdate(1, 1f);
      // A shift of only 0.01 on y still counts as a translation.
      levelEntity.transform.position = new Vector3(10f, 10.01f);
      Assert.IsTrue(positionTracker.HasTranslation());
    }

    [UnityTest]
    public IEnumerator TranslationDirection()
    {
      yield return null;
      // Before any synced update, the direction is None.
      Assert.AreEqual(Direction.None, positionTracker.TranslationDirection());
      ((ISyncedUpdatable)positionTracker).SyncedUpdate(1, 1f);
      // Translating by one unit north after the reference update makes North the reported
      // direction.
      levelEntity.transform.Translate(Direction.North.ToVector2());
      Assert.AreEqual(Direction.North, positionTracker.TranslationDirection());
    }

    [UnityTest]
    public IEnumerator IsTranslatingTowardsPosition()
    {
      yield return null;
      ((ISyncedUpdatable)positionTracker).SyncedUpdate(1, 1f);
      levelEntity.transform.Translate(Direction.North.ToVector2());
      // After moving one unit north from the recorded position, the tracker is expected to count
      // the target at (0, 20) as being approached.
      Assert.IsTrue(positionTracker.IsTranslatingTowards(new Vector2(0f, 20f)));
    }
  }
}
