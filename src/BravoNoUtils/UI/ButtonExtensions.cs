/*
 * Extension helpers that find Image and Button components in a hierarchy and skin a Button from
 * sprites loaded through Resources. Each colour-named method passes a colour suffix to
 * MakeButton(color), which adds the "Sprites/Buttons/" prefix and hands off to
 * MakeButton(baseButtonName, color); that method builds the normal, pressed and disabled sprite
 * paths by joining strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public static class ButtonExtensions
    {
        /// <summary>
        /// Searches the object itself and then its children, and returns the first Image found or
        /// null.
        /// </summary>
        public static Image GetImage(this Component self)
        {
            return self.GetComponentInChildren<Image>();
        }
        
        public static Image GetImage(this GameObject self)
        {
            return self.GetComponentInChildren<Image>();
        }
        
        public static Button GetButton(this Component self)
        {
            return self.GetComponentInChildren<Button>();
        }

        public static Button GetButton(this GameObject self)
        {
            return self.GetComponentInChildren<Button>();
        }

        /// <summary>
        /// With baseButtonName "Sprites/Buttons/" and color "red", this loads
        /// "Sprites/Buttons/red", "Sprites/Buttons/red_pressed" and "Sprites/Buttons/red_inactive".
        /// A resource that is not found loads as null and is assigned as it is. The normal sprite
        /// goes on the first Image under targetGraphic's object, so targetGraphic must be set.
        /// </summary>
        public static void MakeButton(this Button self, string baseButtonName, string color)
        {
            self.targetGraphic.gameObject.GetImage().sprite = Resources.Load<Sprite>(baseButtonName + color);

            // A new SpriteState starts with every sprite null, so assigning it clears any
            // highlighted or selected sprite set earlier.
            var spriteState = new SpriteState();
            spriteState.pressedSprite = Resources.Load<Sprite>(baseButtonName + color + "_pressed");
            spriteState.disabledSprite = Resources.Load<Sprite>(baseButtonName + color + "_inactive");
            self.spriteState = spriteState;
        }

        public static void MakeButton(this Button self, string color)
        {
            self.MakeButton("Sprites/Buttons/", color);
        }
        
        public static void MakeButterButton(this Button self)
        {
            self.MakeButton("butter");
        }
        
        public static void MakePurpleLightButton(this Button self)
        {
            self.MakeButton("purple_light");
        }
        
        public static void MakePurpleDarkButton(this Button self)
        {
            self.MakeButton("purple_dark");
        }
                
        public static void MakeGoldButton(this Button self)
        {
            self.MakeButton("gold");
        }

        public static void MakeRedButton(this Button self)
        {
            self.MakeButton("red");
        }
        
        public static void MakeGreenButton(this Button self)
        {
            self.MakeButton("green");
        }
    }
}
