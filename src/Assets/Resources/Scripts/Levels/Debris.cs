using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;
using Random = UnityEngine.Random;

/**
 * Sometimes we want to have the effect of leaving an entity's remnants/debris on the map. This is useful when
 * a spawner creates many enemies over a short time period: we don't want to have that many entities left over because
 * it takes a ton of memory and processing. This debris pertains only to the LevelEnvironment since it's an instance of broken-up LevelEntities.
 *
 * Debris uses Unity's SpriteRenderers to display pieces.
 */

public class Debris : MonoBehaviour, ILimitedObject
{
    /// <summary>
    /// Easing length for every piece. It also scales how far the spawn velocity carries a piece.
    /// </summary>
    private const int ANIMATION_DURATION_IN_TICKS = 12;

    // Assign sprite renderers to use different debris shapes.
    public List<Sprite> pieceSprites;

    // How many pieces should be spawned when debris is created.
    public int pieceCount;

    // Offsets the piece's spawn lower from where the entity is placed.
    public float maxDropHeight = 0.4f;
    public float minDropHeight;

    private List<GameObject> _spawnedPieces;
    private Dictionary<GameObject, DebrisPieceComponents> _pieceComponentsByPiece;

    public string debrisPrefabPath = "Prefabs/Debris/DebrisPiece";
    private LevelEnvironment _environment;

    private bool _isAnimationComplete;
    private struct DebrisPieceComponents
    {
        public SpriteRenderer spriteRenderer;
        public EasingComponent easingComponent;
        public Collider2D collider2D;
    }

    public string parentEntityId { get; private set; }
    public string groupId => null;

    public void SpawnFromEntity(LevelEntity entity, Vector2 velocity)
    {
        parentEntityId = entity.tileObject.id;
        _environment = entity.environment;

        // Store prefab data
        var debrisPrefab = Resources.Load<GameObject>(debrisPrefabPath);
        _spawnedPieces = new List<GameObject>();
        _pieceComponentsByPiece = new Dictionary<GameObject, DebrisPieceComponents>();

        // The source entity must have a CircleCollider2D. Pieces scatter within its radius.
        float spawnRange = entity.GetComponent<CircleCollider2D>().radius;

        // Create a new debris object for each piece and store them in a list.
        for (var i = 0; i < pieceCount; i++)
        {
            // Spawn explosions from the ground don't have a landing animation, so they shouldn't spawn in the air.
            var heightOffset = velocity == Vector2.zero ? Random.Range(minDropHeight, maxDropHeight) : 0;
            var spawnOffset = Random.insideUnitCircle * spawnRange + new Vector2(0, heightOffset);
            var spawnPoint = (Vector2)transform.position + spawnOffset;
            GameObject debrisInstance = Object.Instantiate(debrisPrefab, spawnPoint, Quaternion.identity, transform);

            // Mirror and size debris.
            float scaleAndMirror = Random.Range(.7f, 1f);
            // Scale is random from 0.7 to 1. Random.Range(0, 2) returns 0 or 1, so x is mirrored
            // about half the time.
            debrisInstance.transform.localScale = new Vector3(scaleAndMirror * (Random.Range(0, 2) == 0 ? -1 : 1), scaleAndMirror, 1f);

            // Pick a random piece sprite and tint it.
            SpriteRenderer spriteRenderer = debrisInstance.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = pieceSprites.RandomObject();
            spriteRenderer.color = entity.destroyComponent.debrisTint;
            debrisInstance.name = "Debris-" + spriteRenderer.sprite.name;

            EasingComponent easingComponent = debrisInstance.AddComponent<EasingComponent>();
            // The end point removes the height offset, so a piece falls back to the entity's
            // level. It then adds velocity × 12 ticks × a random 0.1–1. With velocity (0.1, 0) and
            // factor 0.5, the piece lands 0.6 units right.
            var easedOffset = spawnPoint - new Vector2(0, heightOffset) + velocity * ANIMATION_DURATION_IN_TICKS * Random.Range(.1f, 1f);
            easingComponent.Ease(ANIMATION_DURATION_IN_TICKS, spawnPoint, easedOffset, EaseFunction.QuadraticOut, null);

            _spawnedPieces.Add(debrisInstance);
            _pieceComponentsByPiece[debrisInstance] = new DebrisPieceComponents
            {
                spriteRenderer = spriteRenderer,
                easingComponent = easingComponent,
                collider2D = debrisInstance.GetComponent<Collider2D>()
            };
        }

        // Tracked before cleanup so this debris counts toward the limit for its parent entity.
        _environment.debrisTracker.TrackLimitedObject(this);
        _environment.debrisTracker.CleanExcessLimitedObjects(parentEntityId);

    }

    private void FixedUpdate()
    {
        // All pieces ease for the same tick count and are stepped together, so one piece finishing
        // means all finish in that pass.
        if (_isAnimationComplete)
        {
            return;
        }

        // Iterates a copy because CompleteDebrisFall can remove pieces from the list.
        foreach (var piece in _spawnedPieces.ToArray())
        {
            EasingComponent easingComponent = _pieceComponentsByPiece[piece].easingComponent;

            // Driven from FixedUpdate with a delta of 1, one easing tick per physics step.
            easingComponent.SyncedUpdate(GameplayManager.GameplayTick, 1f);

            // When the piece has finished easing, let it land. Otherwise, bump it away from anything it overlaps.
            if (easingComponent.positioner.IsComplete())
            {
                CompleteDebrisFall(easingComponent.gameObject);
                _isAnimationComplete = true;
            }
            else
            {
                var direction = RecoilDirection(piece);
                if (direction != Direction8.None)
                {
                    // Moves the end point away from the overlapped tile by the remaining travel
                    // distance, keeping the same length left.
                    var distance = Vector2.Distance(easingComponent.positioner.end, piece.transform.position);
                    var recoilVector = direction.ToVector2();
                    var recoilPosition = recoilVector * distance + (Vector2)piece.transform.position;

                    easingComponent.positioner.end = recoilPosition;
                }
            }
        }
    }

    private Direction8 RecoilDirection(GameObject piece)
    {
        var collider = _pieceComponentsByPiece[piece].collider2D;

        // Throw out a filter to test collisions
        var contactFilter = new ContactFilter2D();
        // Only colliders on layer 9 are tested, and trigger colliders count.
        contactFilter.SetLayerMask(1 << 9);
        contactFilter.useTriggers = true;

        // At most 8 overlaps are examined. Any beyond that are dropped.
        var colliderCheckResults = new Collider2D[8];
        var numFound = Physics2D.OverlapCollider(collider, contactFilter, colliderCheckResults);

        if (numFound > 0)
        {
            // Collider was overlapping something.
            // Find out if this should be ignored because it's falling over a ramp or into a hole.
            for (var i = 0; i < numFound; i++)
            {
                var entity = colliderCheckResults[i].GetComponent<LevelEntity>();

                if (entity != null &&
                    entity.sorter.sortingLayerName == "Middle" &&
                    entity.GroundEntityToCenterTo() != null)
                {
                    // This is a middle-layer tile that isn't a hole: bump the debris off this tile.
                    return entity.WorldCenter().Direction8Towards(piece.transform.position);
                }
            }
        }
        return Direction8.None;
    }

    private void CompleteDebrisFall(GameObject piece)
    {
        var groundEntity = _environment.GroundEntityAtPosition(piece.transform.position);

        // A piece that lands off the ground, or on a tile holding a static Middle entity, is
        // destroyed instead of being left lying.
        if (groundEntity == null || HasGroundedStaticEntity(groundEntity))
        {
            DestroyPiece(piece);
        }
        else
        {
            var spriteRenderer = _pieceComponentsByPiece[piece].spriteRenderer;
            // Landed pieces draw in the OnBottom layer, under standing entities.
            spriteRenderer.sortingLayerName = "OnBottom";
            UpdateZOrder(piece);

            // Parent the piece to the entity it's resting on.
            piece.transform.parent = groundEntity.transform;
        }
    }

    private void DestroyPiece(GameObject piece)
    {
        // Removed from both collections so LateUpdate and FadeAndDestroy no longer see it.
        _spawnedPieces.Remove(piece);
        _pieceComponentsByPiece.Remove(piece);
        Destroy(piece);
    }

    private bool HasGroundedStaticEntity(LevelEntity groundEntity)
    {
        // Check the grounded entities on the tile we're landing on top of.
        foreach (LevelEntity groundedEntity in groundEntity.groundComponent.GroundedEntities)
        {
            // An entity with no movement component is treated as static.
            if (groundedEntity.movementComponent == null && groundedEntity.sorter.sortingLayerName == "Middle")
            {
                return true;
            }
        }

        return false;
    }

    private void LateUpdate()
    {
        foreach (var piece in _spawnedPieces)
        {
            // A landed piece is destroyed along with the ground entity it was parented to, and
            // then compares equal to null.
            if (piece != null)
            {
                UpdateZOrder(piece);
            }
        }
    }

    // If the debris is flying over the player, sorting order should fix itself.
    private void UpdateZOrder(GameObject piece)
    {
        // Depth follows y, so pieces lower on screen come in front.
        piece.transform.position = piece.transform.position.With(z: piece.transform.position.y);

        int sortingOrder = LevelEntitySorter.SortingOrderForPosition(piece.transform.position);
        var spriteRenderer = _pieceComponentsByPiece[piece].spriteRenderer;
        spriteRenderer.sortingOrder = sortingOrder;
    }

    public void FadeAndDestroy()
    {
        var renderers = _pieceComponentsByPiece.Values.Select(components => components.spriteRenderer);
        // Destroying this object triggers OnDestroy, which also removes pieces now parented to
        // ground entities.
        this.FadeOut(renderers, 2f, () => Destroy(gameObject));
    }

    private void OnDestroy()
    {
        DestroyPieces();
    }
    private void DestroyPieces()
    {
        // Destroy game objects so their controls don't show up in the unity inspector.
        foreach (var debris in _spawnedPieces.ToArray())
        {
            if (debris != null)
            {
                DestroyPiece(debris);
            }
        }
    }
}
