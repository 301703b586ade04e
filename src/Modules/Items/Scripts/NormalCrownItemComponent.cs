/*
 * Normal crown: after the base setup it clears all owner effects and marks a charmable owner as
 * affected.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NormalCrownItemComponent : CrownItemComponent {  
    public override void DidAddToInventory(LevelEntity owner) {
        base.DidAddToInventory(owner);
        owner.ClearEffects();
        if (owner.charmableComponent != null)
            owner.charmableComponent.isAffected = true;
    }
}
