/*
 * Shows gold progress: the first goldFoundCount of three images get the found sprite and the rest
 * the placeholder, so goldImages needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldFoundHUD : MonoBehaviour
{
    public Sprite goldPlaceholderSprite;
    public Sprite goldFoundSprite;
    
    public Image[] goldImages;

    public void UpdateGoldFoundCount(int goldFoundCount)
    {
        for (int i = 0; i < 3; ++i)
        {
            Sprite goldSprite = i < goldFoundCount ? goldFoundSprite : goldPlaceholderSprite;
            goldImages[i].sprite = goldSprite;
        }
    }
}
