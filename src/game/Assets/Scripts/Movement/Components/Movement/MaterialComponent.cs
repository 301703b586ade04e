/*
 * Tags an entity with a material type. As a container config it adds nothing, and for the Enemy
 * material it tells containers to remove the "bomb" and "crate_tnt" names. The extension methods
 * read the material from a LevelEntity even when that entity has no MaterialComponent.
 */
using System;
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class MaterialComponent : EntityComponent, IContainerConfig {

    public enum Type {
        /// <summary>
        /// None is what MaterialType returns for an entity with no MaterialComponent.
        /// </summary>
        None = -1,
        Player = 0,
        Enemy = 1,
        Bomb = 2,
        Ground = 3,
        Wood = 4,
        Stone = 5,
        Metal = 6,
        Projectile = 7,
    }

    public Type type;

    string[] IContainerConfig.ContainableEntityNamesToAdd() {
        return null;
    }

    string[] IContainerConfig.ContainableEntityNamesToRemove() {
        if (type == Type.Enemy) {
            return new string[] { "bomb",  "crate_tnt" };
        } else {
            return null;
        }
    }

#region Networking

    private void UNetVersion() {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSyncVar = false;

        bool baseResult = base.OnSerialize(writer, forceAll);
        wroteSyncVar |= baseResult;

        return wroteSyncVar;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

#endregion

}

public static class MaterialComponentExtensions {

    public static bool HasBloodyMaterial(this LevelEntity self) {
        // Only the Player material counts as bloody, and an entity with no material component does
        // not.
        return self.materialComponent != null && self.materialComponent.type == MaterialComponent.Type.Player;
    }

    public static MaterialComponent.Type MaterialType(this LevelEntity self) {
        return self.materialComponent == null ? MaterialComponent.Type.None : self.materialComponent.type;
    }
    
}
