/*
 * Finds which neighboring water-surface tiles are intakes pointing at this river tile and turns on
 * the matching intake particle systems. The directions string is the only state passed from
 * DirectionsString into UpdateRiverParticles.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using BravoNo;

#pragma warning disable 0109
public class RiverTilesetComponent : TilesetComponent {
    private RiverCollisionComponent _riverCollisionComponent;
    
    public RiverTilesetComponent() {}
    public RiverCollisionComponent riverCollisionComponent {
        get {
            if (_riverCollisionComponent == null) {
                _riverCollisionComponent = GetComponent<RiverCollisionComponent>();
            }
            return _riverCollisionComponent;
        }
    }
    public override void UpdateTileset(IEntityTracker tracker, Level.Theme theme) {
        this.directionsString = DirectionsString(tracker);
        UpdateRiverParticles();
    }
    private void UpdateRiverParticles() {
        // Each local side is rotated by the tile's StartRotation before its character is looked
        // up, so a turned tile checks the world directions its sides now face.
        Direction westDirection = DirectionHelper.DirectionFromRotation(Direction.West.ToDegrees() + entity.tileObject.StartRotation);
        Direction eastDirection = DirectionHelper.DirectionFromRotation(Direction.East.ToDegrees() + entity.tileObject.StartRotation);
        Direction southDirection = DirectionHelper.DirectionFromRotation(Direction.South.ToDegrees() + entity.tileObject.StartRotation);

        // west is intake
        bool westIntake = directionsString.Contains(westDirection.ToChar());
        riverCollisionComponent.westIntakeParticleSystem.gameObject.SetActive(westIntake);
        
        // east is intake
        bool eastIntake = directionsString.Contains(eastDirection.ToChar());
        riverCollisionComponent.eastIntakeParticleSystem.gameObject.SetActive(eastIntake);

        // south is intake
        bool southIntake = (!westIntake && !eastIntake) || directionsString.Contains(southDirection.ToChar());
        // South is shown when it is itself an intake, or as a fallback when neither side is, so at
        // least one intake effect is always active.
        riverCollisionComponent.southIntakeParticleSystem.gameObject.SetActive(southIntake);
        
        // south particle height
        float southParticleHeight = (southIntake && !westIntake && !eastIntake) ? -0.5f : -0.3f;
        // A lone south intake sits lower, at -0.5, than one shown alongside a side intake, at
        // -0.3.
        riverCollisionComponent.southIntakeParticleSystem.transform.localPosition = new Vector3(0f, southParticleHeight, 0f);
        riverCollisionComponent.ResetParticles();
    }
    #region Helpers
    protected override string DirectionsString(IEntityTracker tracker) {
        if (tracker == null) {
            // Without a tracker no intakes can be found, and "c" stands for none.
            return "c";
        }
        return IntakeDirectionsString(entity.tileObject.startCoordinate, tracker);
    }
    private string IntakeDirectionsString(Coordinate coordinate, IEntityTracker tracker) {
        string String = string.Empty;
        foreach (Direction direction in DirectionHelper.Enumerator()) {
            Coordinate neighborCoordinate = coordinate.CoordinateInDirection(direction);
            // Only the WaterSurface layer of the neighbor tile is checked; a missing tile gives
            // null and no intake.
            TileObject neighbor = tracker.TileAtCoordinate(neighborCoordinate)?.ObjectInLayer(Tile.Layer.WaterSurface);

            // intake exists, and is oriented towards this tileObject
            bool isIntake = neighbor != null && neighbor.SubType == (int)RiverCollisionComponent.Type.Intake && neighbor.StartDirection == direction.Opposite();
            // An intake counts only if its start direction is the opposite of the direction looked
            // in, so it faces back at this tile; e.g. the neighbor to the north must face south.
            if (isIntake) {
                String += direction.ToChar();
            }
        }
        return String.IsEmpty() ? "c" : String;
    }
    #endregion
    #region UNetVersion
private void UNetVersion() {}
public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll) {
return base.OnSerialize(writer, forceAll);
}
public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState) {
base.OnDeserialize(reader, initialState);
}
    #endregion
}
