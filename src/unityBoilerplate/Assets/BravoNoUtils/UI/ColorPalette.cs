/*
 * Holds inspector-set colours for text, backgrounds, success, error and four status effects. The
 * component has no behaviour, only public fields.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class ColorPalette : MonoBehaviour
    {
        public Color lightTextColor;
        public Color darkTextColor;
        public Color altTextColor;
        public Color lightBackgroundColor;
        public Color darkBackgroundColor;
        public Color altBackgroundColor;

        public Color successColor;
        public Color errorColor;
        
        public Color burnedColor;
        public Color frozenColor;
        public Color poisonedColor;
        public Color charmedColor;
    }
}
