/*
 * Adds Transform helpers for moving a parent alone, destroying, listing and finding children, and
 * stretching a RectTransform over its parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BravoNo {
    public static class TransformExtensions {
        public static void SetPositionWithoutMovingChildren(this Transform self, Vector3 position) {
            // Children are collected first because DetachChildren empties the list that GetChild
            // reads.
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < self.childCount; i++) {
                Transform child = self.GetChild(i);
                children.Add(child);
            }

            self.DetachChildren();
            self.position = position;
            foreach (Transform child in children) {
                // Setting parent keeps each child's world position, so the children stay where
                // they were while the parent moves, and they return in their original order.
                child.parent = self;
            }
        }

        public static void DestroyChildren(this Transform self, List<GameObject> except = null) {
            // Runs from the last index down because DestroyImmediate removes the child at once and
            // would shift the later indexes.
            for (int i = self.childCount - 1; i >= 0; i--) {
                GameObject childObject = self.GetChild(i).gameObject;
                if (except != null && except.Contains(childObject)) {
                    continue;
                }

                GameObject.DestroyImmediate(childObject);
            }
        }

        public static List<GameObject> Children(this Transform self, bool recursive = false) {
            List<GameObject> children = new List<GameObject>();
            // Depth-first: with recursive set, each child is followed by all of its descendants.
            foreach (Transform child in self) {
                children.Add(child.gameObject);
                if (recursive) {
                    children.AddRange(child.Children(true));
                }
            }

            return children;
        }

        public static Transform FindRecursive(this Transform self, string name) {
            // Direct children are checked first, then each child's subtree in order.
            Transform found = self.Find(name);
            if (found != null) {
                return found;
            }

            foreach (Transform child in self) {
                found = child.FindRecursive(name);
                if (found != null) {
                    return found;
                }
            }

            return null;
        }

        public static RectTransform FillParent(this Transform self) {
            // Zero offsets make the rect match its anchors, so it fills the parent only when the
            // anchors already span it; a plain Transform casts to null here.
            var rectTransform = self as RectTransform;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            return rectTransform;
        }
    }
}
