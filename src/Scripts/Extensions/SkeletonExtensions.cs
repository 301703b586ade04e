/*
 * Lists the names in a Spine skeleton's shared data: every animation, and every skin, optionally
 * without the data's default skin. Each call builds a new list in the data's order.
 */
using System.Collections.Generic;
using Spine;

namespace BravoNo {
    public static class SkeletonExtensions {
        public static List<string> GetAnimationNames(this Skeleton self) {
            List<string> names = new List<string>();
            foreach (Spine.Animation animation in self.Data.Animations) {
                names.Add(animation.Name);
            }
            return names;
        }

        public static List<string> GetSkinNames(this Skeleton self, bool includeDefaultSkin) {
            List<string> names = new List<string>();
            foreach (Skin skin in self.Data.Skins) {
                if (includeDefaultSkin || skin != self.Data.DefaultSkin) {
                    names.Add(skin.Name);
                }
            }
            return names;
        }
    }
}
