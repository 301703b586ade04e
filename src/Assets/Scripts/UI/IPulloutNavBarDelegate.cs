/*
 * Receives a pullout nav bar's page choices, enabled or disabled, with the page's index and data.
 */
namespace BravoNo.UI {
  public interface IPulloutNavBarDelegate {
    void OnPageSelect(int pageIndex, PulloutPageData pageData);
    void OnDisabledPageSelect(int pageIndex, PulloutPageData pageData);
  }
}
