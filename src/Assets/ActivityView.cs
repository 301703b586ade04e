using UnityEngine;
using UnityEngine.UI;
#if UNITY_IOS
using UnityEngine.iOS;
#endif

public class ActivityView : MonoBehaviour {
    public GameObject activityIndicator;

    void Start() {
        activityIndicator.GetComponent<IActivityIndicator>().StartActivity();
    }
}
