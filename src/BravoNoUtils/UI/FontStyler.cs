/*
 * Editor context-menu tool that assigns one Font to every Text component. It covers prefabs loaded
 * from Resources folders and active Text objects in loaded scenes, and it recurses through each
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class FontStyler : MonoBehaviour
    {
        public Font font;

        [ContextMenu("Apply Font")]
        private void ApplyFont()
        {
            if (font == null)
            {
                this.LogError("Set a font before applying");
                return;
            }
            this.Log("Applying font...");
            // An empty path loads every GameObject asset found under any Resources folder.
            var scenes = Resources.LoadAll<GameObject>(string.Empty);
            foreach (var scene in scenes)
            {
                ApplyFont(scene);
            }

            var texts = FindObjectsOfType<Text>();
            foreach (var text in texts)
            {
                ApplyFont(text.gameObject);
            }
            this.Log("Done!");
        }

        /// <summary>
        /// Recursion reaches a Text nested at any depth below go.
        /// </summary>
        private void ApplyFont(GameObject go)
        {
            var texts = go.GetComponents<Text>();
            foreach (var text in texts)
            {
                text.font = font;
            }

            foreach (Transform child in go.transform)
            {
                ApplyFont(child.gameObject);
            }
        }
    }
}
