/// <summary>
/// Reads an entity's item type, giving None when there is no item component; IsItemObject treats
/// every other value as an item.
/// </summary>
public static class ItemComponentExtensions
{
    public static ItemComponent.Type ItemType(this LevelEntity self)
    {
        if(self.itemComponent == null)
        {
            return ItemComponent.Type.None;
        }
        return self.itemComponent.type;
    }
    
    public static bool IsItemObject(this LevelEntity self)
    {
        return self.ItemType() > ItemComponent.Type.None;
    }
}
