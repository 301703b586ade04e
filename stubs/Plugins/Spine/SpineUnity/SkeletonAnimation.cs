// Stand-in for spine-unity's Spine.Unity.SkeletonRenderer, SkeletonAnimation, their interfaces, SkeletonExtensions
// and the [SpineAnimation] attribute. Nothing is drawn; SkeletonAnimation advances its AnimationState each frame.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public interface ISkeletonAnimation
	{
		Skeleton Skeleton { get; }
	}

	public interface IAnimationStateComponent
	{
		AnimationState AnimationState { get; }
	}

	public interface IHasSkeletonDataAsset
	{
		SkeletonDataAsset SkeletonDataAsset { get; }
	}

	public abstract class SpineAttributeBase : PropertyAttribute { }

	public class SpineAnimation : SpineAttributeBase { }

	public static class SkeletonExtensions
	{
		public static void SetColor(this Skeleton skeleton, Color color)
		{
			skeleton.R = color.r;
			skeleton.G = color.g;
			skeleton.B = color.b;
			skeleton.A = color.a;
		}
	}

	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class SkeletonRenderer : MonoBehaviour, IHasSkeletonDataAsset
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		[NonSerialized] public Skeleton skeleton;
		internal bool _valid;

		public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
		public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

		public virtual void Awake() => Initialize(false);

		// Builds the skeleton from the data asset (again if overwrite); without an asset there is no skeleton.
		public virtual void Initialize(bool overwrite)
		{
			if (_valid && !overwrite)
				return;
			_valid = false;
			skeleton = null;
			var data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
			if (data == null)
				return;
			_valid = true;
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
				skeleton.SetSkin(initialSkinName);
		}

		// Spine builds the mesh here; nothing is drawn.
		public virtual void LateUpdate() { }
	}

	public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation, IAnimationStateComponent
	{
		[NonSerialized] public AnimationState state;
		[SerializeField] [SpineAnimation] string _animationName;
		public bool loop;
		public float timeScale = 1;

		public AnimationState AnimationState { get { Initialize(false); return state; } }

		// Also makes the state and starts the serialized animation (_animationName, loop) on track 0.
		public override void Initialize(bool overwrite)
		{
			if (_valid && !overwrite)
				return;
			base.Initialize(overwrite);
			state = null;
			if (!_valid)
				return;
			state = new AnimationState(skeleton.Data);
			var animation = string.IsNullOrEmpty(_animationName) ? null : skeleton.Data.FindAnimation(_animationName);
			if (animation != null)
				state.SetAnimation(0, animation, loop);
		}

		void Update() => Update(Time.deltaTime);

		public void Update(float deltaTime)
		{
			if (!_valid)
				return;
			deltaTime *= timeScale;
			state.Update(deltaTime);
			state.Apply(skeleton);
		}
	}
}
