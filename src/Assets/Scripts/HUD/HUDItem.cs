/*
 * Stores one HUD entry's display object and count, rewriting the count text whenever count is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDItem : MonoBehaviour
{
    public Text countText;
    public GameObject display;

    /// <summary>
    /// Starts at one; this initializer does not update countText.
    /// </summary>
    int _count = 1;
    public int count
    {
        get { return _count; }
        set
        {
            _count = value;
            countText.text = "" + _count;
        }
    }
}
