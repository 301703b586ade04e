namespace BravoNo.UI {
  public interface IPulloutMenuDelegate {
    void PageSelected(int pageIndex, PulloutPageData pageData);
    PulloutPageData ReplacementPageData(PulloutPageData originalPageData);
    bool ShouldLoadPageData(PulloutMenu pulloutMenu, PulloutPageData pageData);
  }
}
