// Stand-in for Unity's 2D Pixel Perfect package: UnityEngine.U2D.PixelPerfectCamera (held settings).
namespace UnityEngine.U2D
{
	/// <summary>
	/// Unlike Unity's, it never adjusts the camera's orthographic size.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class PixelPerfectCamera : MonoBehaviour
	{
		[SerializeField] int m_AssetsPPU = 100;
		[SerializeField] int m_RefResolutionX = 320;
		[SerializeField] int m_RefResolutionY = 180;

		public int assetsPPU { get => m_AssetsPPU; set => m_AssetsPPU = value > 0 ? value : 1; }
		public int refResolutionX { get => m_RefResolutionX; set => m_RefResolutionX = value > 0 ? value : 1; }
		public int refResolutionY { get => m_RefResolutionY; set => m_RefResolutionY = value > 0 ? value : 1; }
	}
}
