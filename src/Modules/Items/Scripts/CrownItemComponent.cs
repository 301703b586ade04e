/*
 * Base crown item that, on entering an owner's inventory, can override the particle position,
 * volume scale and rate multiplier on one of the owner's effect components, and can apply a skin.
 * On removal it restores those three particle values. Subclasses choose the effect component by
 * overriding EffectComponent. The saved originals live on the crown instance, so removal restores
 * whatever the latest DidAddToInventory captured.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.Networking;

public class CrownItemComponent : ItemComponent {
    const string CROWN_PICKUP_PARTICLES_PREFAB_PATH = "Prefabs/Particles/CrownPickup";
    
    public string appliedSkinName;
    
    public bool displayCrownParticles = false;
    public float particlesVolumeScale;
    public float particlesRateMultiplier;
    public Vector2 particlesPosition;
    
    private Vector2 _originalParticlesPosition;
    private float _originalVolumeScale;
    private float _originalRateMultiplier;

    /// <summary>
    /// Default particle overrides, used by DidAddToInventory only when displayCrownParticles is
    /// set.
    /// </summary>
    public CrownItemComponent() {
        this.particlesPosition = new Vector2(0, 0.4f);
        this.particlesVolumeScale = 0.3f;
        this.particlesRateMultiplier = 0.5f;
    }

    void Awake () {
        // Fills the inherited pickupParticlesPrefab from Resources once, when the object wakes.
        this.pickupParticlesPrefab = Resources.Load<GameObject>(CROWN_PICKUP_PARTICLES_PREFAB_PATH);
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so new crowns default
    /// to the Crown type and stay out of the HUD.
    /// </summary>
    public void Reset () {
        this.type = Type.Crown;
        this.displayInHUD = false;
    }

    public override void DidAddToInventory(LevelEntity owner) {
        if (this.displayCrownParticles) {
            EffectComponent particlesReceiver = this.EffectComponent(owner);
            // Captures the receiver's current values before overwriting them, so
            // DidRemoveFromInventory can put them back.
            this._originalParticlesPosition = particlesReceiver.particlesPosition;
            this._originalVolumeScale = particlesReceiver.particlesVolumeScale;
            this._originalRateMultiplier = particlesReceiver.particlesRateMultiplier;

            particlesReceiver.particlesPosition = this.particlesPosition;
            particlesReceiver.particlesVolumeScale = this.particlesVolumeScale;
            particlesReceiver.particlesRateMultiplier = this.particlesRateMultiplier;
        }

        // The skin is applied only when the owner has a skin component and a non-empty name is
        // set; DidRemoveFromInventory does not change the skin back.
        if (owner.skinComponent != null && !this.appliedSkinName.IsEmpty()) {
            owner.skinComponent.SetSkin(this.appliedSkinName);
        }
    }

    public override void DidRemoveFromInventory(LevelEntity owner) {
        if (this.displayCrownParticles) {
            EffectComponent particlesReceiver = this.EffectComponent(owner);

            particlesReceiver.particlesPosition = this._originalParticlesPosition;
            particlesReceiver.particlesVolumeScale = this._originalVolumeScale;
            particlesReceiver.particlesRateMultiplier = this._originalRateMultiplier;
        }
    }

    protected virtual EffectComponent EffectComponent (LevelEntity owner) {
        return null;
    }
}
