/*
 * Serializable level: its name, square or rectangular grid size, and layout as a JSON string, plus
 * theme, price, rating, publishing and validation data. Nullable fields have non-null properties
 * that fall back to defaults and are hidden from JSON. Validation and publish state give
 * CanPublish, and Invalidate resets both. LoadLevelDefinition parses the stored JSON against the
 * grid size.
 */
using BravoNo;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class Level
{
    public enum Theme
    {
        Hell,
        Forest,
        /// <summary>
        /// The values are Hell 0, Forest 1 and Snow 3, so 2 is unused; a null theme reads back
        /// through Theme_ as Hell.
        /// </summary>
        Snow = 3,
    }

    public string name;
    public Coordinate gridSize;
    public string jsonDefinition;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool hasHint;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public List<string> validatedGroundIds;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public bool isCampaign;
    /// <summary>
    /// Defaults to 5 for new and deserialized levels unless the JSON sets it.
    /// </summary>
    public int hintNotificationAttempt = 5;

    public Theme? theme;
    public int? price;
    public int rating;

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string id;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string username;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string sharingToken;
    public Dictionary<string, int> objectCountByName;
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public DateTime? publishedAt;

    public Level() { }

    public Level(string jsonDefinition, int gridSizeDimension)
    {
        // A new level gets a random 16-character alphanumeric id, the Forest theme and an N×N
        // grid; for example, dimension 8 gives an 8×8 grid.
        id = StringExtensions.RandomAlphaNumericString(16);
        theme = Theme.Forest;

        this.jsonDefinition = jsonDefinition;
        gridSize = new Coordinate(gridSizeDimension, gridSizeDimension);
    }

    [JsonIgnore]
    public Theme Theme_
    {
        get { return theme ?? default; }
        set { theme = value; }
    }
    [JsonIgnore]
    public int Price
    {
        get { return price ?? default; }
        set { price = value; }
    }
    [JsonIgnore]
    public DateTime PublishedAt
    {
        get { return publishedAt ?? default; }
        set { publishedAt = value; }
    }
    [JsonIgnore]
    public bool IsValidated => !validatedGroundIds.IsEmpty();
    [JsonIgnore]
    public bool IsPublished => publishedAt != null;
    [JsonIgnore]
    public bool CanPublish => !IsPublished && IsValidated;

    public static string AssetNameForTheme(Theme theme)
    {
        switch (theme)
        {
            // Maps each theme to its lowercase asset name; unknown values give null.
            case Theme.Forest: return "forest";
            case Theme.Hell: return "hell";
            case Theme.Snow: return "snow";
            default: return null;
        }
    }

    public void Invalidate()
    {
        // Clears both the publish time and the validation result, so the level counts as
        // unpublished and must be validated again.
        this.publishedAt = null;
        this.validatedGroundIds = null;
    }

    public LevelDefinition LoadLevelDefinition()
    {
        // Parses the stored JSON each call using this level's grid size.
        return LevelDefinition.FromJSON(jsonDefinition, this.gridSize);
    }
}
