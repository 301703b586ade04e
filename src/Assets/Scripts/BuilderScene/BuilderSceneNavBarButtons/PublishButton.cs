/*
 * Does not use the BuilderScene base. Clicks go to ValidationScene.PublishButtonPressed, found by
 * a cached scene search when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PublishButton : MonoBehaviour
{
    ValidationScene _validationScene;

    public ValidationScene validationScene
    {
        get
        {
            if (_validationScene == null)
            {
                _validationScene = FindObjectOfType<ValidationScene>();
            }
            return _validationScene;
        }
    }

    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(validationScene.PublishButtonPressed);
    }
}
