/*
 * Measures what share of a sprite's rectangle holds pixels with alpha above zero and compares that
 * share with a threshold.
 */
using UnityEngine;

namespace BravoNo {
    public static class SpriteExtensions {
        public static bool IsTransparent(this Sprite self, float threshold = 0.0f) {
            Rect r = self.rect;
            // GetPixels32 returns the whole texture row by row, so the sprite's pixel at (x, y)
            // sits at index texture.width * y + x.
            Color32[] pixels = self.texture.GetPixels32();
            int x_min = Mathf.RoundToInt(r.xMin);
            int x_max = Mathf.RoundToInt(r.xMax);
            int y_min = Mathf.RoundToInt(r.yMin);
            int y_max = Mathf.RoundToInt(r.yMax);
            int width = Mathf.RoundToInt(r.width);
            float count_transparent = 0;
            float count_all = width * r.height;
            for (int x = x_min; x < x_max; x++) {
                for (int y = y_min; y < y_max; y++) {
                    int i = self.texture.width * y + x;
                    if (pixels[i].a > 0) {
                        count_transparent++;
                    }
                }
            }
            float ratio = count_transparent / count_all;
            // With the default threshold 0 the result is true only when no pixel in the rectangle
            // has any alpha.
            return ratio <= threshold;
        }
    }
}
