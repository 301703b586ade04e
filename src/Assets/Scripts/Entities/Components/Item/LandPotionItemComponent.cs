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
        bool result = default(bool);
        bool flag = base.OnSerialize(writer, forceAll);
        return result || flag;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
