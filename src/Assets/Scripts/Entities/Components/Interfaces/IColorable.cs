/*
 * Lets components take a color; SetColor passes one color to every IColorable on the same
 * GameObject.
 */
using UnityEngine;

public interface IColorable
{
    void UpdateColor(Color color);
    Color CurrentColor();
}

public static class ColorableExtensions
{
    public static void SetColor(this MonoBehaviour self, Color color)
    {
        IColorable[] colorables = self.GetComponents<IColorable>();
        foreach(IColorable colorable in colorables)
        {
            colorable.UpdateColor(color);
        }
    }    
}
