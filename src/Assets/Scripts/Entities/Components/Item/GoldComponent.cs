/*
 * Records collected gold by tile id in the game state: a pickup by the local player records the
 * id, and a later unpool of the same tile shows the ghost skin.
 */
using UnityEngine.Networking;

public class GoldComponent : ItemComponent
{
    public override void OnUnpooled()
    {
        base.OnUnpooled();
        // Each link is checked because the entity may have no environment or game state.
        if(entity.environment != null && entity.environment.gameState != null && entity.environment.gameState.HasFoundGoldId(entity.tileObject.id))
        {
            entity.skinComponent.SetSkin("ghost");
        }
    }
    
    public override void PickUpByEntity(LevelEntity otherEntity)
    {
        base.PickUpByEntity(otherEntity);

        if(otherEntity == RabbitComponent.localPlayerEntity)
        {
            GameState gameState = otherEntity.environment.gameState;
            gameState.MarkGoldIdFound(entity.tileObject.id);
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
