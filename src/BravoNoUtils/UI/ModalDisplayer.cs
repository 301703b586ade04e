/*
 * Shows one modal at a time under this object. DisplayModal first dismisses any current modal, and
 * in the dismissal callback records the new one, shows the dimmer, reparents it here, centres it,
 * brings it to the front and scales it up from zero. DismissModal hides the dimmer, then scales
 * the current modal to zero and destroys its object before running the callback.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BravoNo.UI
{
    public class ModalDisplayer : MonoBehaviour
    {
        public GameObject dimmer;
        public float animationTickDuration = 8;
        
        public AudioClip displaySound;
        public AudioClip dismissSound;

        private Modal _displayedModal;
        private GameObject _displayedModalObject;

        public bool IsDisplayingModal => _displayedModal != null;

        public Modal displayedModal => _displayedModal;

        /// <summary>
        /// Searches the scene on every access instead of caching, and returns null when no active
        /// ModalDisplayer exists.
        /// </summary>
        public static ModalDisplayer SceneInstance => FindObjectOfType<ModalDisplayer>();
        
        public Modal DisplayModal(GameObject modalObject, UnityAction Completion=null)
        {
            // The Modal is found before dismissal so the caller gets it at once, even though it is
            // shown later inside the callback. It is null if modalObject contains no Modal.
            var modal = modalObject.GetComponentInChildren<Modal>();
            DismissModal(() =>
            {
                _displayedModalObject = modalObject;
                _displayedModal = modal;
                
                DisplayDimmer();

                modalObject.transform.SetParent(transform);
                (modalObject.transform as RectTransform).anchoredPosition = Vector2.zero;
                modalObject.transform.SetAsLastSibling();
                
                _displayedModal.transform.localScale = Vector3.zero;
                _displayedModal.AnimateScale(animationTickDuration, 0, 1, EaseFunction.SmoothOut, Completion);

                AudioHelper.Instance?.PlayUISoundEffect(displaySound);
            });

            return modal;
        }

        private void DisplayDimmer()
        {
            dimmer.SetActive(true);
        }

        public void DismissModal(System.Action Completion=null)
        {
            DismissDimmer();
            
            if (_displayedModalObject != null)
            {
                // Shrinking starts from the current x scale, so a modal that is still growing
                // shrinks from wherever it is.
                _displayedModal.AnimateScale(animationTickDuration, _displayedModal.transform.localScale.x, 0, EaseFunction.SmoothOut, () =>
                {
                    Destroy(_displayedModalObject);
                    Completion?.Invoke();
                });
                
                AudioHelper.Instance?.PlayUISoundEffect(dismissSound);
            }
            else
            {
                Completion?.Invoke();
            }
        }

        private void DismissDimmer()
        {
            dimmer.SetActive(false);
        }
    }
}
