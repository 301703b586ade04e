// Stand-in for spine-unity's Spine.Unity.Modules.SkeletonRenderSeparator and SkeletonPartsRenderer (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity.Modules
{
	public class SkeletonRenderSeparator : MonoBehaviour
	{
		public List<SkeletonPartsRenderer> partsRenderers = new List<SkeletonPartsRenderer>();
	}

	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class SkeletonPartsRenderer : MonoBehaviour
	{
		MeshRenderer _meshRenderer;

		public MeshRenderer MeshRenderer => _meshRenderer != null ? _meshRenderer : (_meshRenderer = GetComponent<MeshRenderer>());
	}
}
