/*
 * A plain holder that pairs a tile object with the Image showing its entity, with no behavior of
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerButton : MonoBehaviour
{
    public TileObject tileObject;
    public Image entityImage;
}
