/*
 * Base class for nav bar buttons. builderScene finds the scene's BuilderScene on first use, caches
 * it, and searches again only if the cached one was destroyed.
 */
using UnityEngine;

public class BuilderSceneNavBarButton : MonoBehaviour
{
    BuilderScene _builderScene;

    protected BuilderScene builderScene
    {
        get
        {
            if (_builderScene == null)
            {
                _builderScene = FindObjectOfType<BuilderScene>();
            }
            return _builderScene;
        }
    }
}
