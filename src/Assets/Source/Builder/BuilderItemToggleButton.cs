/*
 * Card for one builder item in the collection view, showing its sprite and its price; the price is
 * blank when it is zero or less.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuilderItemToggleButton : MonoBehaviour
{
    public BuilderItem builderItem;
    public Image itemImage;
    public Text priceText;
    
    public void SetBuilderItem(BuilderItem builderItem)
    {
        this.builderItem = builderItem;
        itemImage.sprite = BuilderManager.CardSprite(builderItem.name);
        priceText.text = builderItem.price > 0 ? builderItem.price.ToString() : string.Empty;
    }
}
