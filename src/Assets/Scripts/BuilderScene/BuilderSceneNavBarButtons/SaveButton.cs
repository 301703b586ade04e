/*
 * Sends child Button clicks to BuilderScene.SaveButtonPressed, bound once in Awake.
 */
using UnityEngine.UI;

public class SaveButton : BuilderSceneNavBarButton
{
    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(builderScene.SaveButtonPressed);
    }
}
