/*
 * Extension helpers on LevelEntity for destroy state, sounds and cloud particles. The two checks
 * tolerate a missing destroy component; the other two helpers do not.
 */
using BravoNo;
using UnityEngine;

public static class DestroyComponentExtensions {
    public static bool IsDestroyed(this LevelEntity self) {
        // False when there is no destroy component.
        return self.destroyComponent != null && self.destroyComponent.isDestroyed;
    }

    public static bool IsDestroyComponentEnabled (this LevelEntity self) {
        return self.destroyComponent != null && self.destroyComponent.enabled;
    }

    public static void PlayDestroySoundIfNeeded(this LevelEntity self) {
        // Assumes destroyComponent is present; plays one random sound only when the list is
        // non-empty.
        if (!self.destroyComponent.destroySounds.IsEmpty()) {
            self.PlayRandomOneOffSoundEffect(self.destroyComponent.destroySounds);
        }
    }

    public static void DisplayDestroyCloudsIfNeeded(this LevelEntity self, GameObject destroyCloudParticlesPrefab) {
        if (self.destroyComponent.shouldDisplayDestroyCloudParticles) {
            // Spawns at the world center but keeps the entity's own z, parented to the
            // environment.
            Vector3 position = self.WorldCenter().With(z: self.transform.position.z);
            Object.Instantiate(destroyCloudParticlesPrefab, position: position, rotation: Quaternion.identity, parent: self.environment.transform);
        }
    }
}
