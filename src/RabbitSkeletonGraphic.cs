using System;

using BravoNo;
using BravoNo.UI;

using Spine;
using Spine.Unity;

using UnityEngine;
using UnityEngine.UI;

public class RabbitSkeletonGraphic : MonoBehaviour {
	public LightRabbit rabbit;

	private SkeletonGraphic _skeletonGraphic;

	#region Properties

	/// <summary>
	///     A cached SkeletonGraphic.
	/// 	First tries to get a SkeletonGraphic on this GameObject directly.
	/// 	If that's not present it will look for one in the GameObject's children.
	/// 	This is useful for prefabs that are comprised of a mask in the scene and a skeleton graphic
	/// 	as a child, which allows you to crop the skeleton graphic using the mask.
	/// </summary>
	public SkeletonGraphic skeletonGraphic {
		get {
			if (_skeletonGraphic == null) {
				_skeletonGraphic = GetComponent<SkeletonGraphic>();
				if (_skeletonGraphic == null) {
					_skeletonGraphic = GetComponentInChildren<SkeletonGraphic>();
				}
			}
			return _skeletonGraphic;
		}
	}

	#endregion

	#region Lifecycle Methods

	private void Start() {
		var trackEntry = PlayIdleAnimation();
		// A random start point keeps several rabbits from idling in sync.
		trackEntry.TrackTime = UnityEngine.Random.Range(0, trackEntry.AnimationEnd);
	}

	#endregion

	#region Private Methods

	private TrackEntry PlayIdleAnimation() {
		// The completion callback restarts the idle animation, so it loops. The inner call's track
		// entry is discarded.
		return skeletonGraphic.PlayIdleAnimation("rabbit", skeletonGraphic, Direction.South, () => {
			PlayIdleAnimation();
		});
	}

	#endregion

	#region Public Methods

	public void SetRabbit(LightRabbit rabbit, AtlasSkinGenerator atlasSkinGenerator) {
		// The same SkeletonGraphic serves as both the data asset provider and the animation.
		SetRabbit(rabbit, atlasSkinGenerator, skeletonGraphic, skeletonGraphic);
	}

	public void SetRabbit(LightRabbit rabbit, AtlasSkinGenerator atlasSkinGenerator, IHasSkeletonDataAsset dataAssetProvider, ISkeletonAnimation skeletonAnimation) {
		this.rabbit = rabbit;
		var skin = atlasSkinGenerator.GetSkin(dataAssetProvider.SkeletonDataAsset, skeletonAnimation.Skeleton, "king", rabbit.skinName, true);
		skeletonGraphic.Skeleton.SetSkin(skin);

		// Slots are reset and the animation reapplied so the new skin's attachments show
		// immediately.
		skeletonGraphic.Skeleton.SetSlotsToSetupPose();
		skeletonGraphic.AnimationState.Apply(skeletonGraphic.Skeleton);
		var spineAtlasAsset = atlasSkinGenerator.SpineAtlasAsset(rabbit.skinName);
		// The texture comes from the first material of the rabbit's atlas.
		skeletonGraphic.OverrideTexture = spineAtlasAsset.materials[0].mainTexture;
	}

	#endregion
}
