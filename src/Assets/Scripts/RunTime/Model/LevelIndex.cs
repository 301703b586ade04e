/*
 * Serializable record of a level's id, display name and pack.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class LevelIndex
{
    public string id;
    public string name;
    /// <summary>
    /// Newtonsoft JSON neither writes nor reads this field.
    /// </summary>
    [JsonIgnore]
    public string levelPackId;
}
