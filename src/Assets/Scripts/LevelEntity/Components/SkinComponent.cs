/*
 * Keeps an entity's skin name in a networked variable and applies it to every skeleton. The local
 * player sets it and sends a command, the server stores it, and other clients apply it from the
 * change hook.
 */
using UnityEngine;
using UnityEngine.Networking;
using BravoNo;

public class SkinComponent : EntityComponent {
    [SyncVar(hook = nameof(OnCurrentSkinChanged))]
    string _currentSkinName;

    protected string currentSkinName =>
        _currentSkinName.IsEmpty() ? DefaultSkinName() : _currentSkinName;

    public virtual string DefaultSkinName() {
        return entity.skeletonAnimationComponent.skeleton.Skeleton.Skin != null ?
            entity.skeletonAnimationComponent.skeleton.Skeleton.Skin.Name :
            "default";
    }

    public void SetSkin(string skinName) {
        _currentSkinName = skinName;

        if (isLocalPlayer) {
            CmdSetCurrentSkin(skinName);
        }

        UpdateSkin();
    }

    protected virtual void UpdateSkin() {
        foreach (var skeleton in entity.skeletonAnimationComponent.skeletons) {
            skeleton.Skeleton.SetSkin(currentSkinName);
        }
    }

    public override void OnStartClient() {
        base.OnStartClient();
        UpdateSkin();
    }

    [Command]
    public void CmdSetCurrentSkin(string skinName) {
        _currentSkinName = skinName;
    }

    [Client]
    void OnCurrentSkinChanged(string skinName) {
        // The local player already applied its choice in SetSkin. With a hook, UNet does not
        // assign the variable itself, so SetSkin stores it here.
        if (!isLocalPlayer) {
            SetSkin(skinName);
        }
    }
}
