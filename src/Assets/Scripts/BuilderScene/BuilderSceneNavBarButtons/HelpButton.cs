/*
 * On each click it searches the scene for active MonoBehaviours that implement IHelpButtonListener
 * and calls HelpButtonPressed on each one, so listeners never register.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HelpButton : BuilderSceneNavBarButton
{
    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            var listeners = FindObjectsOfType<MonoBehaviour>().OfType<IHelpButtonListener>();
            foreach (var listener in listeners)
            {
                listener.HelpButtonPressed();
            }
        });
    }
}
