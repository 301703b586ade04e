using UnityEngine;
using BravoNo;

public class Decal : MonoBehaviour, ILimitedObject
{
    // Which entity the decal belongs to.
    [ReadOnly, SerializeField]
    private string _parentEntityId;
    public string parentEntityId => _parentEntityId;

    [SerializeField, ReadOnly]
    private string _groupId;
    public string groupId => _groupId;

    private Renderer _renderer;
    private LevelEnvironment _environment;

    private void Start()
    {
        _renderer = GetComponent<Renderer>();
        UpdateZOrder();
    }

    private void LateUpdate()
    {
        UpdateZOrder();
    }

    private void UpdateZOrder()
    {
        // Keep the depth in line with the vertical position so decals sort with the isometric placement.
        transform.position = transform.position.With(z: transform.position.y);
        _renderer.sortingOrder = LevelEntitySorter.SortingOrderForPosition(transform.position);
    }

    public void FadeAndDestroy() {
        // have to deal with this since we still want this tracking stat to update.
        _environment.decalApplicator.UntrackDecal(gameObject, _parentEntityId);
        this.FadeOut(_renderer as SpriteRenderer, 2f, () => Destroy(gameObject));
    }

    /// <summary>
    /// Must run before FadeAndDestroy. It registers the decal with both the limit tracker and the
    /// applicator's per-entity tracking.
    /// </summary>
    public void AttachToParentEntity(LevelEntity entity, string groupId = null)
    {
        _parentEntityId = entity.tileObject.id;
        _groupId = groupId;
        _environment = entity.environment;

        _environment.decalTracker.TrackLimitedObject(this);
        _environment.decalApplicator.TrackDecalObject(gameObject, _parentEntityId);
    }
}
