/*
 * Uses a land potion as soon as it enters an inventory, at the owner's projected landing position,
 * when the owner's character component allows it; otherwise the potion stays in the inventory.
 */
using UnityEngine.Networking;

public class LandPotionItemComponent : ItemComponent
{
    public override void DidAddToInventory(LevelEntity owner)
    {
        base.DidAddToInventory(owner);

        if(owner.characterComponent != null && owner.characterComponent.CanUseLandPotion()) 
        {
            owner.characterComponent.UseLandPotionAtPosition(owner.ProjectedLandingPosition());
        }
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
