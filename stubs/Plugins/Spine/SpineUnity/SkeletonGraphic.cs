// Stand-in for spine-unity's Spine.Unity.SkeletonGraphic: a UI graphic that runs a skeleton's AnimationState each
// frame (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic, ISkeletonAnimation, IAnimationStateComponent, IHasSkeletonDataAsset
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		[SpineAnimation] public string startingAnimation;
		public bool startingLoop;
		public float timeScale = 1f;

		Skeleton _skeleton;
		AnimationState _state;

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
		public Texture OverrideTexture { get; set; }

		public Skeleton Skeleton { get { Initialize(false); return _skeleton; } }

		public AnimationState AnimationState { get { Initialize(false); return _state; } }

		protected override void Awake()
		{
			base.Awake();
			Initialize(false);
		}

		// Builds the skeleton and state from the data asset (again if overwrite) and starts startingAnimation.
		public void Initialize(bool overwrite)
		{
			if (_skeleton != null && !overwrite)
				return;
			_skeleton = null;
			_state = null;
			var data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;
			_skeleton = new Skeleton(data);
			_state = new AnimationState(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
				_skeleton.SetSkin(initialSkinName);
			var animation = string.IsNullOrEmpty(startingAnimation) ? null : data.FindAnimation(startingAnimation);
			if (animation != null)
			{
				_state.SetAnimation(0, animation, startingLoop);
				Update(0);
			}
		}

		public virtual void Update() => Update(Time.deltaTime);

		public virtual void Update(float deltaTime)
		{
			if (_skeleton == null)
				return;
			deltaTime *= timeScale;
			_state.Update(deltaTime);
			_state.Apply(_skeleton);
		}

		// Spine rebuilds the mesh here; nothing is drawn.
		public void LateUpdate() { }
	}
}
