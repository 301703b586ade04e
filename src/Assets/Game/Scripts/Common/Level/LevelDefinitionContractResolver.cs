/*
 * Shapes how Json.NET writes level data. For members declared on TileObject, it skips movement,
 * link and start-feature fields when they hold nothing, and always skips a fixed list of fields.
 * LevelDefinition.ToJSON passes the shared Instance, so the same resolver serves every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BravoNo;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class LevelDefinitionContractResolver : DefaultContractResolver
{
    #region Public properties /////////////////////////////////////////////////
    public static readonly LevelDefinitionContractResolver Instance = new LevelDefinitionContractResolver();

    /// <summary>
    /// Compared against the JSON property names of TileObject members; members listed here are
    /// never written.
    /// </summary>
    public static readonly List<string> _ignoredSerializedProperties = new List<string> { "startCoordinate", "type", "subType", "skinType", "layer", "weight" };
    #endregion

    #region Protected methods /////////////////////////////////////////////////
    /// <summary>
    /// Runs when a contract is built; each ShouldSerialize lambda then runs per instance at write
    /// time. The ignore-list check comes last, so it overrides any earlier predicate for the same
    /// name.
    /// </summary>
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);

        // Filter properties of positionalMovement and rotational movement 
        // Always ignoring invalid values (0, 0)
        if (property.DeclaringType == typeof(TileObject))
        {
            if (property.PropertyName == nameof(TileObject.positionalMovement))
            {
                property.ShouldSerialize = instance => {
                    TileObject to = (TileObject)instance;
                    return to.positionalMovement.IsValid();
                };
            }

            if (property.PropertyName == nameof(TileObject.rotationalMovement))
            {
                property.ShouldSerialize = instance => {
                    TileObject to = (TileObject)instance;
                    return to.HasRotationalMovement();
                };
            }

            if (property.PropertyName == nameof(TileObject.linkedObjectIds))
            {
                property.ShouldSerialize = instance => {
                    TileObject to = (TileObject)instance;
                    return !to.linkedObjectIds.IsEmpty();
                };
            }

            if (property.PropertyName == nameof(TileObject.startFeatureMask))
            {
                property.ShouldSerialize = instance => {
                    TileObject to = (TileObject)instance;
                    return to.HasStartFeatures();
                };
            }
            
            if (_ignoredSerializedProperties.Contains(property.PropertyName))
            {
                property.ShouldSerialize = instance => {
                    return false;
                };
            }
        }
    
        return property;
    }
    #endregion
}
