/*
 * Each frame sets the material's horizontal texture scale to 1 / startWidth, so a width of 0.5
 * gives a scale of 2.
 */
using UnityEngine;

namespace BravoNo.UI {
  public class TexturedLineRenderer : MonoBehaviour {
    private LineRenderer _lineRenderer;
    private Renderer _renderer;

    private void Start() {
      _lineRenderer = GetComponent<LineRenderer>();
      _renderer = GetComponent<Renderer>();
    }

    private void Update() {
      Vector3[] points = new Vector3[2];
      _lineRenderer.GetPositions(points);
      _renderer.material.mainTextureScale = new Vector2(1 / _lineRenderer.startWidth, 1);
    }
  }
}
