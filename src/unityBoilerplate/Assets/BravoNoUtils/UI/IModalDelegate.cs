/*
 * Callbacks for a modal's close and action buttons, given that modal.
 */
namespace BravoNo.UI
{
    public interface IModalDelegate
    {
        void CloseButtonPressed(Modal modal);
        void ActionButtonPressed(Modal modal);
    }
}
