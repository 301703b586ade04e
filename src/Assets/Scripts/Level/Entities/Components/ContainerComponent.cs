/*
 * Gives a container entity a particle effect while its tile object holds a contained object, and
 * spawns that object as a new entity at the container. The effect is rebuilt on unpooling. It uses
 * smoke particles when the contained object's prefab has an ExplosionComponent and containment
 * particles otherwise. Spawning unpools the entity, centers it on the container, registers it with
 * the environment and then lets it react to its release.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public partial class ContainerComponent : EntityComponent, ITileObjectOptionConfigProvider, IContainerConfig
{
    private const string CONTAINMENT_PARTICLES_PATH = "Prefabs/Particles/ContainmentParticles";
    private const string SMOKE_PARTICLES_PATH = "Prefabs/Particles/SmokeParticles";

    public bool displaysContainmentParticles;

    /// <summary>
    /// Returned through IContainerConfig as the names to remove from the containable set.
    /// </summary>
    public string[] excludedContainableEntityNames;

    private ParticleSystem containmentParticles;

    /// <summary>
    /// Defaults: particles are on and placed a quarter unit above the entity's center.
    /// </summary>
    public ContainerComponent()
    {
        displaysContainmentParticles = true;
        containmentParticlesOffset = new Vector2(0, 0.25f);
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        UpdateContainmentParticles();
    }

    public void UpdateContainmentParticles()
    {
        if (displaysContainmentParticles && entity.tileObject.HasContainedObject())
            DisplayContainmentParticles();
        else
            RemoveContainmentParticles();
    }

    private void DisplayContainmentParticles()
    {
        // Removing first keeps at most one particle instance when this is called repeatedly.
        RemoveContainmentParticles();

        var containedObjectPrefab = LevelEntityFactory.Instance.EntityPrefab(entity.tileObject.containedObject.name);
        var path = containedObjectPrefab.GetComponent<ExplosionComponent>() != null ? SMOKE_PARTICLES_PATH : CONTAINMENT_PARTICLES_PATH;
        var particlesPrefab = Resources.Load<GameObject>(path);
        // Parented to the entity so the particles move with it.
        var go = Instantiate(particlesPrefab, entity.WorldCenter() + containmentParticlesOffset, Quaternion.identity, entity.transform);
        containmentParticles = go.GetComponent<ParticleSystem>();
    }

    private void RemoveContainmentParticles()
    {
        if (containmentParticles == null)
            return;

        // DestroyImmediate removes the object at once rather than at the end of the frame.
        DestroyImmediate(containmentParticles.gameObject);
        containmentParticles = null;
    }

    public TileObject ContainedObject()
    {
        return entity.tileObject.ContainedObjectAsTileObject();
    }

    public void SpawnContainedEntity()
    {
        var tileObject = ContainedObject();

        // The local entity is the spawned one; this.entity is the container.
        var entity = LevelEntityFactory.Instance.UnpoolEntity(tileObject, this.entity.environment);
        entity.transform.position = entity.AlignedPosition(this.entity.WorldCenter());

        if (entity.HasSkeleton())
            entity.skeletonAnimationComponent.spawnTimeScale *= 2f;

        // Added to the environment before OnReleaseFromContainer, which may ease the new entity to
        // a coordinate or destroy it if it is a bomb.
        this.entity.environment.AddLevelEntity(entity);

        entity.containableComponent.OnReleaseFromContainer(this.entity);
    }

    #region ITileObjectOptionConfigProvider Methods

    TileObjectOptionConfig[] ITileObjectOptionConfigProvider.TileObjectOptions()
    {
        return new[]
        {
            new TileObjectOptionConfig("ContainerOption", 90)
        };
    }

    #endregion

    #region IContainerConfig Methods

    string[] IContainerConfig.ContainableEntityNamesToAdd()
    {
        // No names are added; only excludedContainableEntityNames changes the containable set.
        return null;
    }

    string[] IContainerConfig.ContainableEntityNamesToRemove()
    {
        return excludedContainableEntityNames;
    }

    #endregion
}
