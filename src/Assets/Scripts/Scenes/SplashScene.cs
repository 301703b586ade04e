/*
 * Sends the player to the master level scene, directly when Steam is initialized, or else after
 * they close a modal saying Steam is unavailable.
 */
using UnityEngine;
using BravoNo.UI;
using UnityEngine.Events;

public class SplashScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (SteamManager.Initialized) {
            SceneTransitioner.TransitionToMasterLevelScene();
        } else {
            Modal modal = ModalDisplayer.SceneInstance.DisplayModal(ModalFactory.CreateSteamUnavailableModal());
            modal.onCloseButtonPressed.AddListener(() => {
                ModalDisplayer.SceneInstance.DismissModal();
                SceneTransitioner.TransitionToMasterLevelScene();
            });
        }
    }
}
