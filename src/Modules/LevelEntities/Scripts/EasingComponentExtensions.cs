/*
 * Helpers that ease a level entity to a grid coordinate or world position through its
 * EasingComponent, choosing a duration from distance when none is given. They also answer whether
 * and where the entity is easing. Each EaseInto call first stops the current ease. It returns null
 * when the entity is already within tolerance of the target, and otherwise returns the component.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

public static class EasingComponentExtensions {
    public static EasingComponent EaseIntoNearestCoordinate(this LevelEntity self, int? tickDuration = null, UnityAction Callback = null) {
        Coordinate coordinate = self.NearestCoordinate();
        return self.EaseIntoCoordinate(coordinate, tickDuration, Callback);
    }

    public static EasingComponent EaseIntoCoordinate(this LevelEntity self, Coordinate coordinate, int? tickDuration = null, UnityAction Callback = null) {
        Vector2 position = self.environment.CenterForCoordinate(coordinate);
        return self.EaseIntoPosition(position, EaseFunction.QuadraticOut, tickDuration, Callback);
    }

    public static EasingComponent EaseIntoPosition(this LevelEntity self, Vector2 position, EaseFunction easeFunction = EaseFunction.QuadraticOut, int? tickDuration = null, UnityAction Callback = null) {
        var component = self.easingComponent;
        component.StopEasing();

        // Within tolerance 2 of the target nothing starts and null is returned, though any earlier
        // ease is already stopped.
        if (self.WorldCenter().EqualsWithTolerance(position, 2)) {
            return null;
        }

        int easeDuration;
        if (tickDuration != null) {
            easeDuration = (int)tickDuration;
        }
        else {
            // No explicit duration, so it is derived from distance.
            easeDuration = EaseDurationInTicks(self, position);
        }

        // Starts from the transform position but aims at the aligned target, so the check above
        // compares centers while the ease moves the transform.
        component.Ease(easeDuration, self.transform.position, self.AlignedPosition(position), easeFunction, Callback);
        return component;
    }

    /// <summary>
    /// Returns the int duration widened to float.
    /// </summary>
    public static float EaseDurationInTicks(this LevelEntity self, Coordinate coordinate) {
        Vector2 position = self.environment.CenterForCoordinate(coordinate);
        return EaseDurationInTicks(self, position);
    }

    public static int EaseDurationInTicks(this LevelEntity self, Vector2 position) {
        float dist = Vector2.Distance(position, self.WorldCenter());
        float distInTiles = dist / LevelEnvironment.TileSize;
        // 25 ticks per tile, clamped to 15..25 and rounded. Half a tile gives 12.5, clamped to 15;
        // 0.8 tiles gives 20; 2 tiles gives 50, clamped to 25.
        int ticks = Mathf.RoundToInt(Mathf.Clamp(distInTiles * EasingComponent.MAX_DURATION_IN_TICKS, EasingComponent.MIN_DURATION_IN_TICKS, EasingComponent.MAX_DURATION_IN_TICKS));
        return ticks;
    }

    public static bool IsEasingIntoPosition(this LevelEntity self) {
        return self.easingComponent.isEasing && self.easingComponent.positioner != null && !self.easingComponent.positioner.IsComplete();
    }

    public static bool IsEasingIntoPosition(this LevelEntity self, Vector2 position) {
        // Matches the run's end point to the position within tolerance 2.
        return self.IsEasingIntoPosition() && ((Vector2)self.easingComponent.positioner.end).EqualsWithTolerance(position, 2);
    }

    public static Direction EaseDirection(this LevelEntity self) {
        // Assumes a positioner exists, so it is meaningful only after Ease.
        return self.easingComponent.positioner.Direction();
    }

    public static void CancelEase(this LevelEntity self) {
        self.easingComponent.StopEasing();
    }
}
