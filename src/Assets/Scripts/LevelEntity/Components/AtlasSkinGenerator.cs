/*
 * Builds Spine skins at runtime by pointing every region attachment of the skeleton's default skin
 * at a matching atlas loaded from Resources. The atlas name and each region path come from
 * replacing the base skin name with the target skin name. Finished skins are cached per skin name.
 * The atlas looked up for each name is recorded even when it was not found.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using BravoNo;

public class AtlasSkinGenerator : MonoBehaviour {
    /// <summary>
    /// Keyed by target skin name and written only after a skin builds, so a missing atlas leaves no
    /// entry.
    /// </summary>
    public readonly Dictionary<string, Skin> generatedSkinByName = new Dictionary<string, Skin>();
    /// <summary>
    /// Holds null for a name whose atlas was not found, and the indexer throws KeyNotFoundException
    /// for names never requested.
    /// </summary>
    public readonly Dictionary<string, SpineAtlasAsset> atlasAssetByName = new Dictionary<string, SpineAtlasAsset>();

    public SpineAtlasAsset SpineAtlasAsset(string skinName) {
        return atlasAssetByName[skinName];
    }

    public Skin GetSkin(string baseSkinName, string skinName, bool useCached = true) {
        var skeletonRenderer = GetComponent<IHasSkeletonDataAsset>();
        var skeletonAnimation = GetComponent<ISkeletonAnimation>();
        return GetSkin(skeletonRenderer.SkeletonDataAsset, skeletonAnimation.Skeleton, baseSkinName, skinName,
            useCached);
    }

    public Skin GetSkin(Spine.Unity.SkeletonDataAsset skeletonDataAsset, Skeleton skeleton, string baseSkinName,
        string skinName, bool useCached = true) {
        if (generatedSkinByName.ContainsKey(skinName)) {
            if (useCached) {
                return generatedSkinByName[skinName];
            }

            this.Log($"Cached skin named \"{skinName}\" exists, overwriting...");
        }

        var baseSkin = skeleton.Data.DefaultSkin;
        var skin = new Skin(skinName);
        
        // Example: a first atlas asset named "hero_base_Atlas" with base "base" and skin "gold"
        // loads "Spine/hero_gold_Atlas"; Replace changes every occurrence.
        var baseAtlasName = skeletonDataAsset.atlasAssets[0].name;
        var skinAtlasName = baseAtlasName.Replace(baseSkinName, skinName);
        var skinAtlasAsset = Resources.Load<SpineAtlasAsset>("Spine/" + skinAtlasName);
        atlasAssetByName[skinName] = skinAtlasAsset;
        if (skinAtlasAsset == null) {
            this.LogWarning($"Could not find skin: {skinName}");
            // Returns the default skin without caching anything, so a later call tries the load
            // again.
            return baseSkin;
        }

        var loader = new AtlasAttachmentLoader(skinAtlasAsset.GetAtlas());

        foreach (var slot in skeleton.Slots) {
            var slotIndex = skeleton.FindSlotIndex(slot.Data.Name);
            var attachments = new List<Attachment>();
            baseSkin.FindAttachmentsForSlot(slotIndex, attachments);
            foreach (var attachment in attachments) {
                // An exact type match is required, so only region attachments are remapped and all
                // other attachment kinds are left out of the new skin.
                if (attachment.GetType() != typeof(RegionAttachment)) continue;

                var regionAttachment = attachment as RegionAttachment;
                // Only the base name followed by a slash is replaced, so "base/arm" becomes
                // "gold/arm".
                var regionSkinPath = regionAttachment.Path.Replace($"{baseSkinName}/", $"{skinName}/");
                try {
                    var regionSkinAttachment =
                        loader.NewRegionAttachment(skin, regionAttachment.Name, regionSkinPath);
                    regionSkinAttachment.X = regionAttachment.X;
                    regionSkinAttachment.Y = regionAttachment.Y;
                    regionSkinAttachment.ScaleX = regionAttachment.ScaleX;
                    regionSkinAttachment.ScaleY = regionAttachment.ScaleY;
                    regionSkinAttachment.Rotation = regionAttachment.Rotation;
                    regionSkinAttachment.Width = regionAttachment.Width;
                    regionSkinAttachment.Height = regionAttachment.Height;
                    regionSkinAttachment.UpdateOffset();
                    skin.AddAttachment(slotIndex, regionAttachment.Name, regionSkinAttachment);
                } catch (System.Exception e) {
                    this.LogError(
                        $"Failed to add attachment for skin: {skin}, attachment: {regionAttachment.Name}, path: {regionSkinPath}\n{e}");
                }
            }
        }

        generatedSkinByName[skinName] = skin;
        return skin;
    }
}
