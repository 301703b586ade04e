/*
 * Holds the items a player has collected, as private copies instantiated under the player, and
 * plays the pickup feedback: animation, sound, translated message and particles. Only the local
 * player changes the inventory; PickUpItem and UseItem return early for everyone else. The HUD
 * shows additions and removals of items marked displayInHUD. Pickup particles ride on the player's
 * display until they finish or until the player is pooled or destroyed; at that point they are
 * moved under the environment.
 */
using System.Collections.Generic;
using I2.Loc;
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;

public class ItemInventoryComponent : EntityComponent, IEnvironmentRemoveListener, ISortedRendererProvider
{
    private const string ANIMATION_NAME_PICKUP = "pickup";
    
    /// <summary>
    /// Kept in pickup order; ItemWithName and ItemWithType return the first match.
    /// </summary>
    private List<ItemComponent> _items = new List<ItemComponent>();
    private Renderer _pickupParticlesRenderer;
    
    public override void OnUnpooled()
    {
        base.OnUnpooled();
        // Detaches the particles before destruction so they are no longer children of the
        // destroyed entity.
        entity.destroyComponent.onWillDestroy.AddListener((a, b) => DetachPickupParticles());
    }

    public override void OnPool()
    {
        base.OnPool();
        // Runs while the items list is still full; the crown it picks up is then destroyed with
        // the rest.
        RemoveCrown();
        if(IsLocalPlayer)
        {
            entity.environment?.hudCanvas?.RemoveAllItems();
        }

        foreach(ItemComponent item in _items)
        {
            Destroy(item.gameObject);
        }
        _items.Clear();
        DetachPickupParticles();
    }
    
    public void PickUpItem(string itemName)
    {
        // Finds the prefab by entity name and picks up that prefab's item component.
        GameObject prefab = LevelEntityFactory.Instance.EntityPrefab(itemName);
        PickUpItem(prefab.GetComponent<ItemComponent>());
    }
    
    public void PickUpItem(ItemComponent originalItem)
    {
        if(!IsLocalPlayer)
        {
            return;
        }
        
        // The inventory keeps a new instance of the item's prefab under the player, not the
        // picked-up object itself.
        GameObject prefab = LevelEntityFactory.Instance.EntityPrefab(originalItem.entity.entityName);
        LevelEntity item = Instantiate(prefab, transform).GetComponent<LevelEntity>();

        // Picking up a crown while holding one uses up the old crown first, so the inventory keeps
        // one crown.
        if(item.crownComponent != null)
        {
            CrownComponent crownComponent = CurrentCrown();
            if(crownComponent != null)
            {
                UseItem(crownComponent.entity.itemComponent, Vector2.zero);
            }
        }

        PlayPickupAnimation(item);
        // Feedback plays only when the source item's entity is in an environment; the copy is
        // added either way.
        if(originalItem.entity?.environment != null)
        {
            PlayPickupSound(originalItem);
            DisplayPickupMessage(originalItem);    
            DisplayPickupParticles(originalItem);
        }
        AddItem(item.itemComponent);
    }

    private void PlayPickupAnimation(LevelEntity itemEntity)
    {
        if(itemEntity.HasAnimationName(ANIMATION_NAME_PICKUP))
        {
            // The copy plays its pickup animation on the Top layer and hides itself when the
            // animation ends; copies without that animation are hidden at once.
            itemEntity.sorter.UpdateSortingLayer("Top", false);
            itemEntity.SetAnimation(Constants.AnimationTrack.Primary, ANIMATION_NAME_PICKUP, () =>
            {
                // UseItem may destroy the copy before the animation ends, and Unity's overloaded
                // null check covers that case.
                if(itemEntity != null)
                {
                    itemEntity.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            itemEntity.gameObject.SetActive(false);
        }
    }

    private void PlayPickupSound(ItemComponent item)
    {
        if(item.pickupSound != null)
        {
            entity.PlayOneOffSoundEffect(item.pickupSound);
        }
    }

    private void DisplayPickupParticles(ItemComponent item)
    {
        if(item.pickupParticlesPrefab == null) { return; }
        
        // Only one particle system is tracked, so any earlier one is detached first.
        DetachPickupParticles();
        
        _pickupParticlesRenderer = Instantiate(item.pickupParticlesPrefab, Vector3.zero, Quaternion.identity, entity.display.transform).GetComponent<Renderer>();
        // Parented to the display so the particles follow the player, 0.4 units above it.
        _pickupParticlesRenderer.transform.localPosition = new Vector2(0f, 0.4f);
        
        ParticleSystem particleSystem = _pickupParticlesRenderer.GetComponent<ParticleSystem>();
        ParticleSystem.VelocityOverLifetimeModule velocity = particleSystem.velocityOverLifetime;
        // The particles take on the player's motion: velocity is five times the last frame's
        // translation, so a 0.2 step in x gives 1.0.
        Vector2 lastFrameTranslation = entity.positionTracker.LastFrameTranslation() * 0.5f;
        velocity.x = lastFrameTranslation.x * 10;
        velocity.y = lastFrameTranslation.y * 10;
        
        ParticleSystem.MainModule main = particleSystem.main;
        main.startColor = item.pickupMessageColor;
        
        particleSystem.GetComponent<ParticleSystemAutoDestroy>().onDestroy.AddListener(ps =>
        {
            entity.sorter.RemoveRenderer(ps.GetComponent<Renderer>());
            // A detached older system can finish after a newer one has started, so the field is
            // cleared only when the current system finishes.
            if(ps == particleSystem)
            {
                _pickupParticlesRenderer = null;
            }
        });
        
        entity.sorter.ResortRenderers();
    }

    private void DetachPickupParticles()
    {
        if(_pickupParticlesRenderer != null)
        {
            // Moves the particles under the environment so they are not pooled or destroyed with
            // the player; with no environment, the parent becomes null, which is the scene root.
            _pickupParticlesRenderer.transform.parent = entity?.environment?.transform;
            entity.sorter.RemoveRenderer(_pickupParticlesRenderer);
            _pickupParticlesRenderer = null;
        }
    }
    
    private void DisplayPickupMessage(ItemComponent item)
    {
        if(!item.pickupMessageKey.IsEmpty())
        {
            // Shows the translated text in upper case for 1.5, in the item's pickup color.
            entity.DisplayMessage(LocalizationManager.GetTranslation(item.pickupMessageKey, true, 0, true, false, null, null).ToUpper(), 1.5f, item.pickupMessageColor);
        }
    }

    private void AddItem(ItemComponent item)
    {
        _items.Add(item);
        
        // Moves the copy to the player's display position.
        item.transform.position = entity.display.transform.position;
        
        if(item.displayInHUD)
        {
            entity.environment?.hudCanvas?.AddItem(item);
        }
        
        // The hook runs last, after the item is in the list and in the HUD.
        item.DidAddToInventory(entity);
    }

    public ItemComponent ItemWithName(string itemName)
    {
        foreach(ItemComponent item in _items)
        {
            if(item.entity.entityName == itemName)
            {
                return item;
            }
        }
        return null;
    }
    
    private ItemComponent ItemWithType(ItemComponent.Type type)
    {
        foreach(ItemComponent item in _items)
        {
            if(item.type == type)
            {
                return item;
            }
        }
        return null;
    }

    public CrownComponent CurrentCrown()
    {
        return ItemWithType(ItemComponent.Type.Crown)?.entity.crownComponent;
    }
    
    /// <summary>
    /// For the local player only, removes the item from the list, tells the HUD where it was used,
    /// plays the usage sound, calls the hook and destroys the item. An item that is not in the list
    /// is still destroyed.
    /// </summary>
    public void UseItem(ItemComponent item, Vector2 worldPosition)
    {
        if(!IsLocalPlayer) { return; }
        _items.Remove(item);
        if(item.displayInHUD)
        {
            entity.environment?.hudCanvas?.RemoveItem(item, worldPosition);
        }

        if(item.usageSound != null)
        {
            entity.PlayOneOffSoundEffect(item.usageSound);
        }
        item.DidRemoveFromInventory(entity);
        Destroy(item.gameObject);
    }

    /// <summary>
    /// Picks up the entity named crown_normal; if that item has a crown component, PickUpItem uses
    /// up the current crown first.
    /// </summary>
    public void RemoveCrown()
    {
        if(CurrentCrown() == null) { return; }
        PickUpItem("crown_normal");
    }
    
    void IEnvironmentRemoveListener.OnEnvironmentWillRemove()
    {
        if(IsLocalPlayer)
        {
            entity.environment.hudCanvas.RemoveAllItems();
        }
    }
    
    List<SortedRenderer> ISortedRendererProvider.SortedRenderers()
    {
        // Returns null when no pickup particles are tracked.
        return _pickupParticlesRenderer == null ? null : new List<SortedRenderer> {new SortedRenderer(_pickupParticlesRenderer, SortedRenderer.Priority.Default, true)};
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
}
