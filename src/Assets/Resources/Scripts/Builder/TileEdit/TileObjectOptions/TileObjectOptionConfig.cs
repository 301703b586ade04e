/// <summary>
/// Pairs an option button prefab with a priority; the string constructor loads the prefab by name
/// from a fixed Resources folder.
/// </summary>
public class TileObjectOptionConfig
{
    public UnityEngine.GameObject buttonPrefab;
    public int priority;
    public TileObjectOptionConfig(UnityEngine.GameObject prefab, int priority)
    {
        buttonPrefab = prefab;
        this.priority = priority;
    }
    public TileObjectOptionConfig(string prefabName, int priority)
    {
        buttonPrefab = UnityEngine.Resources.Load<UnityEngine.GameObject>("Prefabs/Builder/TileEdit/TileObjectOptions/" + prefabName);
        this.priority = priority;
    }
}
