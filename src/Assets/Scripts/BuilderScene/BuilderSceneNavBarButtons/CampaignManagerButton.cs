/*
 * A click opens CampaignManagerScene. Start then hides the whole button unless the current user is
 * an admin.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignManagerButton : BuilderSceneNavBarButton
{
    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(() => SceneTransitioner.TransitionToScene("CampaignManagerScene", null));
    }

    void Start()
    {
        gameObject.SetActive(User.Current.isAdmin);
    }
}
