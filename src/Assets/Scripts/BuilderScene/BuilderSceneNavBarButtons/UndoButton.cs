/*
 * Sends child Button clicks to BuilderScene.UndoButtonPressed, bound once in Awake.
 */
using UnityEngine.UI;

public class UndoButton : BuilderSceneNavBarButton
{
    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(builderScene.UndoButtonPressed);
    }
}
