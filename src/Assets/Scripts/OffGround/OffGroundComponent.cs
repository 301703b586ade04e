/*
 * Marks an entity as off-ground terrain of a given kind and, on request, spawns its splash
 * particles under the environment's transform and plays its splash sound, each only when assigned.
 */
using UnityEngine;

public class OffGroundComponent : EntityComponent {
  public enum Type {
    None,
    Water,
    Lava,
    Empty,
  }

  public Type type;
  public GameObject splashParticlesPrefab;
  public AudioClip splashSound;

  public void SpawnSplashParticles() {
    if (this.splashParticlesPrefab != null) {
      // The particles appear at this component's position but keep the prefab's own rotation.
      GameObject.Instantiate(this.splashParticlesPrefab, this.transform.position, this.splashParticlesPrefab.transform.rotation, this.entity.environment.transform);
    }
    if (this.splashSound != null) {
      this.entity.PlayOneOffSoundEffect(this.splashSound);
    }
  }
}
