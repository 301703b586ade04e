/*
 * Ice crown. On pickup it clears burning and any freeze, then freezes the owner from the crown
 * without damage, spreading freeze on contact, keeping animation running and not slipping on ice.
 * On removal it clears the freeze and sets those four flags to fixed values.
 */
using UnityEngine;
using UnityEngine.Networking;

public class IceCrownItemComponent : CrownItemComponent {  
    public override void DidAddToInventory(LevelEntity owner) {
        base.DidAddToInventory(owner);
        owner.burnableComponent.Unaffect();
        FreezableComponent freezableComponent = owner.freezableComponent;
        freezableComponent.Unaffect();
        // These four flags are reversed one for one in DidRemoveFromInventory.
        freezableComponent.isHurtByEffect = false;
        freezableComponent.affectOnContact = true;
        freezableComponent.freezesAnimation = false;
        freezableComponent.slipsOnIce = false;

        freezableComponent.AffectByEntity(this.entity);
    }

    public override void DidRemoveFromInventory(LevelEntity owner) {
        base.DidRemoveFromInventory(owner);
        FreezableComponent freezableComponent = owner.freezableComponent;
        // Restores fixed defaults (hurt, no contact spread, frozen animation, slipping), not
        // whatever was set before pickup.
        freezableComponent.Unaffect();
        freezableComponent.isHurtByEffect = true;
        freezableComponent.affectOnContact = false;
        freezableComponent.freezesAnimation = true;
        freezableComponent.slipsOnIce = true;
    }
}
