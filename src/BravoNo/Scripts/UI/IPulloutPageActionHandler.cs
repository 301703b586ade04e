namespace BravoNo.UI {
  public interface IPulloutPageActionHandler {
    void DidClickActionButton();
  }
}
