/*
 * Base for page nav prefabs, giving cached access to the enclosing PulloutPage and, searched
 * upward from that page, its PulloutMenu, in the same way as PulloutPageContent.
 */
using UnityEngine;

namespace BravoNo.UI {
  public class PulloutPageNav : MonoBehaviour {
    private PulloutMenu _pulloutMenu;

    private PulloutPage _pulloutPage;

    public PulloutMenu pulloutMenu {
      get {
        if (_pulloutMenu == null) {
          _pulloutMenu = pulloutPage.GetComponentInParent<PulloutMenu>();
        }
        return _pulloutMenu;
      }
    }

    public PulloutPage pulloutPage {
      get {
        if (_pulloutPage == null) {
          _pulloutPage = GetComponentInParent<PulloutPage>();
        }
        return _pulloutPage;
      }
    }

  }
}
