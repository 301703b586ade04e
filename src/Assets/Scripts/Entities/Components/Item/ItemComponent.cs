/*
 * Base class for collectible items. It holds inspector data for pickup feedback, shows idle
 * particles while the entity is in use and removes them when it is pooled. PickUpByEntity passes
 * the item to the collector's ItemInventoryComponent, which keeps its own copy. Subclasses react
 * through the DidAddToInventory and DidRemoveFromInventory hooks.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Networking;

public class ItemComponent : EntityComponent, ISortedRendererProvider
{
    public Type type;
    public AudioClip pickupSound;
    public AudioClip usageSound;
    [TermsPopup("")] public string pickupMessageKey;
    public Color pickupMessageColor;
    public GameObject pickupParticlesPrefab;
    public bool displayInHUD = true;
    /// <summary>
    /// Resources path that is loaded when the item is unpooled.
    /// </summary>
    public string idleParticlesPrefabPath = "Prefabs/Particles/IdleItemParticles";

    private Renderer _particlesRenderer;

    public override void OnUnpooled()
    {
        base.OnUnpooled();
        DisplayIdleParticles();
    }
    
    public override void OnPool()
    {
        base.OnPool();
        RemoveIdleParticles();
    }

    private void DisplayIdleParticles()
    {
        // Created once per instance; the resort lets the sorter fetch the renderer through
        // SortedRenderers.
        if(_particlesRenderer == null)
        {
            GameObject particlePrefab = Resources.Load<GameObject>(idleParticlesPrefabPath);
            _particlesRenderer = Instantiate(particlePrefab, entity.WorldCenter(), Quaternion.identity, entity.transform).GetComponent<ParticleSystem>().GetComponent<Renderer>();
            entity.sorter.ResortRenderers();
        }
    }

    private void RemoveIdleParticles()
    {
        if(_particlesRenderer != null)
        {
            // Removed from the sorter before it is destroyed; clearing the field lets the next
            // unpool create new particles.
            entity.sorter.RemoveRenderer(_particlesRenderer);
            Destroy(_particlesRenderer.gameObject);
            _particlesRenderer = null;
        }
    }
    
    public virtual void PickUpByEntity(LevelEntity otherEntity)
    {
        otherEntity.itemInventoryComponent.PickUpItem(this);
    }

    public virtual void DidAddToInventory(LevelEntity owner)
    {
    }

    public virtual void DidRemoveFromInventory(LevelEntity owner)
    {
    }

    public virtual List<SortedRenderer> SortedRenderers()
    {
        // Returns null, not an empty list, when there are no particles.
        return _particlesRenderer == null ? null : new List<SortedRenderer> {new SortedRenderer(_particlesRenderer, SortedRenderer.Priority.High)};
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    /// <summary>
    /// The values are explicit and not in declaration order; IsItemObject compares them numerically
    /// with None.
    /// </summary>
    public enum Type
    {
        None, // Do not use.
        KeyMetal,
        KeyWood = 6,
        KeyCageLockMetal = 9,
        PotionLand = 3,
        PotionCharm = 8,
        Crown = 2,
        Gold = 5
    }
}
