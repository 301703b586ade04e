/*
 * Ties a charm crown to the owner's charmable effect. When added to an inventory, it resets that
 * effect, turns on contact charming and particles, and charms the owner by the crown entity.
 * EffectComponent hands the owner's charmable component to the base class, and RequireComponent
 * makes Unity add a CrownComponent alongside.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(CrownComponent))]
public class CharmCrownItemComponent : CrownItemComponent
{
    #region CrownItemComponent Methods

    public override void DidAddToInventory(LevelEntity owner)
    {
        base.DidAddToInventory(owner);

        owner.charmableComponent.Unaffect();
        owner.charmableComponent.affectOnContact = true;
        owner.charmableComponent.displaysParticles = true;
        owner.charmableComponent.AffectByEntity(entity);
    }

    public override void DidRemoveFromInventory(LevelEntity owner)
    {
        base.DidRemoveFromInventory(owner);

        owner.charmableComponent.Unaffect();
        // Set after Unaffect, so the owner stays marked as affected while contact charming and
        // particles are turned off.
        owner.charmableComponent.isAffected = true;
        owner.charmableComponent.affectOnContact = false;
        owner.charmableComponent.displaysParticles = false;
    }

    protected override EffectComponent EffectComponent(LevelEntity owner)
    {
        return owner.charmableComponent;
    }

    #endregion
}
