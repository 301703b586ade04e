/*
 * Sends clicks on its child Button to BuilderScene.PlayButtonPressed. It also exposes two cached
 * Images: the child Button's own Image, and the one under the transform FindRecursive returns for
 * "ButtonIcon".
 */
using UnityEngine;
using UnityEngine.UI;
using BravoNo;

public class PlayButton : BuilderSceneNavBarButton
{
    Image _buttonImage;
    Image _iconImage;

    public Image buttonImage
    {
        get
        {
            if (_buttonImage == null)
            {
                _buttonImage = GetComponentInChildren<Button>().GetComponent<Image>();
            }
            return _buttonImage;
        }
    }

    public Image iconImage
    {
        get
        {
            if (_iconImage == null)
            {
                _iconImage = transform.FindRecursive("ButtonIcon").GetComponent<Image>();
            }
            return _iconImage;
        }
    }

    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(builderScene.PlayButtonPressed);
    }
}
