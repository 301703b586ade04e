/*
 * Shows and hides a busy indicator as a direct child object named ActivityView, loaded from a
 * Resources prefab. Displaying does nothing when such a child already exists, so repeated calls
 * add at most one. Dismissing finds the child by that name and destroys it at once. The Behaviour
 * overloads forward to the component's GameObject.
 */
using UnityEngine;

public static class ActivityViewExtensions {
	private const string DEFAULT_PREFAB_PATH = "Prefabs/ActivityView";
	private const string DEFAULT_ACTIVITY_VIEW_NAME = "ActivityView";

    public static void DisplayActivityView(this GameObject self) {
        if (self != null) {
            DisplayActivityView(self, DEFAULT_PREFAB_PATH);
        }
    }

    public static void DisplayActivityView(this Behaviour self) {
        if (self != null)
        {
            DisplayActivityView(self.gameObject);
        }
    }

    /// <summary>
    /// Unlike the other overloads, this one does not check self for null before using its
    /// transform.
    /// </summary>
    public static void DisplayActivityView(this GameObject self, string prefabPath) {
        if (self.IsActivityViewDisplayed()) {
            return;
        }

        GameObject prefab = Resources.Load<GameObject>(prefabPath);
        // Parenting under self and zeroing both offsets puts the view's edges on its anchors,
        // which fills the parent if the prefab's anchors stretch.
        GameObject activityView = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity, self.transform);
        // The fixed name is what IsActivityViewDisplayed and DismissActivityView search for, so it
        // must not change.
        activityView.name = DEFAULT_ACTIVITY_VIEW_NAME;

        var rectTransform = activityView.GetComponent<RectTransform>();
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    public static void DismissActivityView(this GameObject self) {
        if (self != null) {
            var activityViewTransform = self.transform.Find(DEFAULT_ACTIVITY_VIEW_NAME);
            if (activityViewTransform != null) {
                // DestroyImmediate removes it now, so IsActivityViewDisplayed returns false right
                // after this call.
                GameObject.DestroyImmediate(activityViewTransform.gameObject);
            }
        }
    }

    public static void DismissActivityView(this Behaviour self) {
        if (self != null) {
            DismissActivityView(self.gameObject);
        }
    }

    public static bool IsActivityViewDisplayed(this GameObject self) {
        if (self != null) {
            var activityViewTransform = self.transform.Find(DEFAULT_ACTIVITY_VIEW_NAME);
            return activityViewTransform != null;
        } else {
            return false;
        }
    }
}
