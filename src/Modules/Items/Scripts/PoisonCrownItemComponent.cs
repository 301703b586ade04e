/*
 * Poison crown. On pickup it clears any poison, then poisons the owner from the crown without
 * damage and spreads poison on contact. On removal it clears the poison and turns both flags back
 * to their fixed defaults. Its particle overrides target the poisonable component.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PoisonCrownItemComponent : CrownItemComponent {  
    public override void DidAddToInventory(LevelEntity owner) {
        base.DidAddToInventory(owner);
        PoisonableComponent poisonableComponent = owner.poisonableComponent;
        // Clears existing poison so the crown becomes the effect source.
        poisonableComponent.Unaffect();
        poisonableComponent.isHurtByEffect = false;
        poisonableComponent.affectOnContact = true;
        poisonableComponent.AffectByEntity(this.entity);
    }

    public override void DidRemoveFromInventory(LevelEntity owner) {
        base.DidRemoveFromInventory(owner);
        PoisonableComponent poisonableComponent = owner.poisonableComponent;
        // Sets fixed values rather than restoring those held before pickup.
        poisonableComponent.Unaffect();
        poisonableComponent.isHurtByEffect = true;
        poisonableComponent.affectOnContact = false;
    }
    
    protected override EffectComponent EffectComponent (LevelEntity owner) {
        return owner.poisonableComponent;
    }
}
