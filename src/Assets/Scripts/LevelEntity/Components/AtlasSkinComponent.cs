/*
 * Swaps skins by building them from a separate atlas instead of by name, with each child
 * AtlasSkinGenerator producing the skin for its own SkeletonAnimation.
 */
using UnityEngine.Networking;
using Spine.Unity;

public class AtlasSkinComponent : SkinComponent {
    public string baseSkinName;

    public override string DefaultSkinName() {
        return baseSkinName;
    }

    protected override void UpdateSkin() {
        var skinGenerators = GetComponentsInChildren<AtlasSkinGenerator>();
        foreach (var skinGenerator in skinGenerators) {
            var skin = skinGenerator.GetSkin(baseSkinName, currentSkinName);
            var skeletonAnimation = skinGenerator.GetComponent<SkeletonAnimation>();
            var skeleton = skeletonAnimation.Skeleton;
            skeleton.SetSkin(skin);
            // Slots pick up the new skin's attachments only after a setup-pose reset, and Apply
            // then puts the current animation pose back on top.
            skeleton.SetSlotsToSetupPose();
            skeletonAnimation.AnimationState.Apply(skeleton);
        }
    }
}
