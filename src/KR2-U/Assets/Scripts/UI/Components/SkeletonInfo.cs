/*
 * Caches data read from Spine skeletons so that repeated lookups do not scan skeleton data again.
 * It holds animation names, animation durations in ticks, numbered variations of directional
 * animations and skin names. All of this lives in one shared static instance. Skins are keyed by
 * skeleton data hash; everything else is keyed by entity name. The cached animation-name list
 * feeds both the duration table and the variation search, so the skeletons seen first for an
 * entity name decide what later calls return. No entry is ever removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Spine.Unity;
using BravoNo;

public class SkeletonInfo
{
    /// <summary>
    /// Durations are keyed first by entity name, then by animation name. They are filled from all
    /// of an entity's skeletons on the first request for that entity.
    /// </summary>
    Dictionary<string, Dictionary<string, int>>     _durationInTicksByAnimationNameByEntityName = new Dictionary<string, Dictionary<string, int>>();
    /// <summary>
    /// Holds lists of variation animation names, not counts. They are keyed by entity name and then
    /// by the animation name with its direction suffix.
    /// </summary>
    Dictionary<string, Dictionary<string, List<string>>>  _variationCountByAnimationNameByEntityName = new Dictionary<string, Dictionary<string, List<string>>>();
    /// <summary>
    /// The union of animation names across all skeletons of an entity, cached by entity name.
    /// </summary>
    Dictionary<string, List<string>>                _animationNamesByEntityName = new Dictionary<string, List<string>>();
    /// <summary>
    /// Keyed by skeleton data hash, so SkeletonAnimations that share skeleton data share one list.
    /// </summary>
    Dictionary<string, List<string>>                _skinNamesBySkeletonHash = new Dictionary<string, List<string>>();

    /// <summary>
    /// Created eagerly and shared by every caller through Instance.
    /// </summary>
    static SkeletonInfo _Instance = new SkeletonInfo();
    public static SkeletonInfo Instance { get { return _Instance; } }


    //----------------------------------------------------------------------
    // MARK: - Public
    //----------------------------------------------------------------------
    
    public int DurationInTicks(LevelEntity entity, string animationName)
    {
        // Once any entry exists for the entity, the cache is treated as complete. An animation
        // name missing from it makes the indexer throw KeyNotFoundException.
        var entityName = entity.entityName;
        
        // Cached duration?
        if (_durationInTicksByAnimationNameByEntityName.ContainsKey(entityName))
        {
            return _durationInTicksByAnimationNameByEntityName[entityName][animationName];
        }
        
        // Cache durations for all skeleton animations
        var entityAnimationNames = AnimationNames(entity);
        // Each skeleton reports durations for the entity's animation names. When two skeletons
        // report the same name, the later skeleton's value overwrites the earlier one.
        foreach (var skeletonAnimation in entity.skeletonAnimationComponent.skeletons)
        {
            var durationInTicksByAnimationName = skeletonAnimation.DurationInTicksByAnimationName(entityAnimationNames);
            // Skeletons that report no durations are skipped, so they never create the entity's
            // entry.
            if (durationInTicksByAnimationName.IsEmpty() == false)
            {
                var animationDurationInTicksByName = skeletonAnimation.DurationInTicksByAnimationName(entityAnimationNames);
                if (_durationInTicksByAnimationNameByEntityName.ContainsKey(entityName))
                {
                    var existingEntries = _durationInTicksByAnimationNameByEntityName[entityName];
                    animationDurationInTicksByName.ToList().ForEach(x =>
                    {
                        existingEntries[x.Key] = x.Value;
                    });
                }
                else
                {
                    // The first non-empty dictionary is stored as it is, and later skeletons merge
                    // their values into it.
                    _durationInTicksByAnimationNameByEntityName[entityName] = animationDurationInTicksByName;
                }
            }
        }
        
        // If no skeleton produced any durations, no entry exists for the entity and this lookup
        // throws.
        return _durationInTicksByAnimationNameByEntityName[entityName][animationName];
    }

    /// <summary>
    /// Uses the entity's name and all of its skeletons with the shared overload.
    /// </summary>
    public string RandomAnimationVariation(LevelEntity entity, string animationName, Direction direction)
    {
        return RandomAnimationVariation(entity.entityName, entity.skeletonAnimationComponent.skeletons.Cast<ISkeletonAnimation>(), animationName, direction);
    }
    
    public string RandomAnimationVariation(string entityName, ISkeletonAnimation skeleton, string animationName, Direction direction)
    {
        return RandomAnimationVariation(entityName, new ISkeletonAnimation[] { skeleton }, animationName, direction);
    }
    
    public string RandomAnimationVariation(string entityName, IEnumerable<ISkeletonAnimation> skeletons, string animationName, Direction direction)
    {
        var animationVariationNames = AnimationVariationNames(entityName, skeletons, animationName, direction);
        // Picks one name from the cached list. For example, with walk_south_1 and walk_south_2
        // present, one of those two is returned.
        return animationVariationNames.RandomObject();
    }

    List<string> AnimationVariationNames(string entityName, IEnumerable<ISkeletonAnimation> skeletons, string animationName, Direction direction)
    {
        // The cache key is the animation name plus the lowercase direction, e.g. walk with South
        // gives walk_south.
        var dirtyTrackAnimationName = $"{animationName}_{direction.ToStringLower()}";
        if (
            _variationCountByAnimationNameByEntityName.ContainsKey(entityName) == false 
            || _variationCountByAnimationNameByEntityName[entityName].ContainsKey(dirtyTrackAnimationName) == false)
        {
            var allAnimationNames = AnimationNames(entityName, skeletons);
            // Matches names that contain the key followed by an underscore and digits, such as
            // walk_south_1 or walk_south_12. Match searches anywhere in the name.
            var numberedAnimRegex = new Regex($"{dirtyTrackAnimationName}_\\d+");
            var variationNames = allAnimationNames.FindAll(an => numberedAnimRegex.Match(an).Success);
            // With no numbered variations, the plain key is used if the skeleton has it; otherwise
            // the cached list stays empty.
            if (variationNames.IsEmpty())
            {
                // Variations with a single frame don't require the variation number
                if (allAnimationNames.Contains(dirtyTrackAnimationName))
                {
                    variationNames.Clear();
                    variationNames.Add(dirtyTrackAnimationName);
                }
            }
            
            if (_variationCountByAnimationNameByEntityName.ContainsKey(entityName) == false)
            {
                _variationCountByAnimationNameByEntityName[entityName] = new Dictionary<string, List<string>>();
            }
            // Empty results are cached as well, so a missing animation is not searched for again.
            _variationCountByAnimationNameByEntityName[entityName][dirtyTrackAnimationName] = variationNames;
        }

        return _variationCountByAnimationNameByEntityName[entityName][dirtyTrackAnimationName];
    }

    public List<string> AnimationNames(LevelEntity entity)
    {
        return AnimationNames(entity.entityName, entity.skeletonAnimationComponent.skeletons.Cast<ISkeletonAnimation>());
    }
    
    public List<string> AnimationNames(string entityName, ISkeletonAnimation skeleton)
    {
        return AnimationNames(entityName, new ISkeletonAnimation[] { skeleton });
    }
    
    public List<string> AnimationNames(string entityName, IEnumerable<ISkeletonAnimation> skeletons)
    {
        // Empty skeleton input returns a fresh empty list and leaves the cache alone, so a later
        // call that passes skeletons can still fill it.
        if (skeletons.IsEmpty())
        {
            return new List<string>();
        }
        
        // Cached by entity name only, so a later call with different skeletons under the same name
        // gets the first result.
        if (_animationNamesByEntityName.ContainsKey(entityName) == false)
        {
            // The HashSet drops names shared between skeletons, so the order of the resulting list
            // is not defined.
            HashSet<string> animationNames = new HashSet<string>();
            foreach (var skeletonAnimation in skeletons)
            {
                animationNames.UnionWith(skeletonAnimation.Skeleton.GetAnimationNames());
            }
            _animationNamesByEntityName[entityName] = animationNames.ToList();
        }
        // Returns the cached list itself, so any caller that changes it changes the cache.
        return _animationNamesByEntityName[entityName];
    }

    public List<string> SkinNames(SkeletonAnimation skeletonAnimation)
    {
        // A null skeleton gives a fresh empty list that is not cached.
        if (skeletonAnimation == null)
        {
            return new List<string>();
        }
        
        var skeletonHash = skeletonAnimation.Skeleton.Data.Hash;
        if (_skinNamesBySkeletonHash.ContainsKey(skeletonHash) == false)
        {
            _skinNamesBySkeletonHash[skeletonHash] = skeletonAnimation.Skeleton.GetSkinNames(false);
        }
        return _skinNamesBySkeletonHash[skeletonHash];
    }
}
