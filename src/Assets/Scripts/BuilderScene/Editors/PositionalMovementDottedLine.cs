/*
 * Draws a two-point line showing where a positional movement takes an entity. UpdateLine hides the
 * line for an invalid movement; otherwise it places the line from start to end and picks a sorting
 * layer by whether the entity has an environment. SetHighlighted swaps between the prefab's
 * gradient and a white copy.
 */
using UnityEngine;
using BravoNo;

public class PositionalMovementDottedLine : MonoBehaviour
{
    LineRenderer _lineRenderer;
    public LineRenderer lineRenderer { get { return _lineRenderer; } }

    Gradient _normalGradient;
    Gradient _highlightGradient;

    BuilderManager _builderManager;
    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = FindObjectOfType<BuilderManager>();
            }
            return _builderManager;
        }
    }


    /// <summary>
    /// Keeps the prefab gradient and builds a highlight gradient with the same alpha keys but white
    /// at both ends, so a highlight changes only the color.
    /// </summary>
    void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _normalGradient = _lineRenderer.colorGradient;
        _highlightGradient = new Gradient();
        _highlightGradient.alphaKeys = _normalGradient.alphaKeys;
        _highlightGradient.colorKeys = new[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.white, 1.0f) };
    }

    public void UpdateLine(LevelEntity entity, PositionalMovement positionalMovement)
    {
        // Points are only updated while the line is enabled, so a hidden line keeps its old
        // points.
        lineRenderer.enabled = positionalMovement.IsValid();
        if (lineRenderer.enabled)
        {
            Vector3[] waypoints = Waypoints(entity, positionalMovement);
            lineRenderer.SetPositions(waypoints);
        }

        // Entities with no environment draw on BuilderEntityDrag and placed ones on Bottom. This
        // is set even while the line is hidden.
        lineRenderer.sortingLayerName = entity.environment == null ? "BuilderEntityDrag" : "Bottom";
    }

    Vector3[] Waypoints(LevelEntity entity, PositionalMovement positionalMovement)
    {
        // For a placed entity, the line joins the center of its start coordinate to the center of
        // the end coordinate that the movement gives from that start.
        if (entity.environment != null)
        {
            var start = entity.tileObject.startCoordinate;
            var end = positionalMovement.EndCoordinate(start);
            return new Vector3[] { entity.environment.CenterForCoordinate(start), entity.environment.CenterForCoordinate(end) };
        }
        else
        {
            // With no environment, the line starts at the entity's world center and extends by the
            // movement vector as a 2D offset.
            var position = entity.WorldCenter();
            return new Vector3[] { position, position + positionalMovement.vector.ToVector2() };
        }
    }

    /// <summary>
    /// Only the gradient changes. The points and the enabled state stay as they are.
    /// </summary>
    public void SetHighlighted(bool highlighted)
    {
        var gradient = highlighted ? _highlightGradient : _normalGradient;
        _lineRenderer.colorGradient = gradient;
    }
}
