/*
 * Callback for a PageNavButton's click, given that button.
 */
namespace BravoNo.UI
{
    public interface IPageNavButtonDelegate
    {
        void OnPageNavButtonClick(PageNavButton pageNavButton);
    }
}
