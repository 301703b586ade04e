/*
 * Holds one toolbox entry's prefab. SetEnabled toggles the component and tints the image white or
 * disabledColor.
 */
using UnityEngine;
using UnityEngine.UI;

// A selectable item on the EntityToolbox
public class EntityToolboxItem : MonoBehaviour
{
    public Image entityImage;
    public Text priceText;
    public GameObject entityPrefab;

    public Color disabledColor;

    public void SetEnabled(bool enabled)
    {
        this.enabled = enabled;
        entityImage.color = enabled ? Color.white : disabledColor;
    }
}
