/*
 * Sends child Button clicks to BuilderScene.RedoButtonPressed, bound once in Awake.
 */
using UnityEngine.UI;

public class RedoButton : BuilderSceneNavBarButton
{
    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(builderScene.RedoButtonPressed);
    }
}
