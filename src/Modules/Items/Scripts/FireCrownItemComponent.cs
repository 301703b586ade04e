/*
 * Fire crown. On pickup it clears the owner's freeze and burn, then sets the owner burning from
 * the crown entity without damage. On removal it clears the burn and makes burning harmful again.
 * Its particle overrides target the owner's burnable component.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireCrownItemComponent : CrownItemComponent {
    public override void DidAddToInventory(LevelEntity owner) {
        base.DidAddToInventory(owner);
        owner.freezableComponent.Unaffect();
        BurnableComponent burnableComponent = owner.burnableComponent;
        // Clears any current burn before re-applying it with the crown entity as the source.
        burnableComponent.Unaffect();
        burnableComponent.isHurtByEffect = false;
        burnableComponent.AffectByEntity(this.entity);
    }

    public override void DidRemoveFromInventory(LevelEntity owner) {
        base.DidRemoveFromInventory(owner);
        BurnableComponent burnableComponent = owner.burnableComponent;
        burnableComponent.Unaffect();
        // Sets a fixed true rather than the value held before pickup.
        burnableComponent.isHurtByEffect = true;
    }
    
    protected override EffectComponent EffectComponent (LevelEntity owner) {
        return owner.burnableComponent;
    }
}
