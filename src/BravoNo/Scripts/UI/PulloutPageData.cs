/*
 * Asset describing one pullout page; PulloutMenu.LoadPageData reads every field, and the nav bar
 * matches its buttons against it.
 */
using UnityEngine;

namespace BravoNo.UI {

  [CreateAssetMenu(menuName = "Pullout/Page Data")]
  public class PulloutPageData : ScriptableObject {
    public string       titleText;
    public bool         displayActionButton;
    public string       actionButtonText;
    public GameObject   pageNavPrefab;
    public GameObject   pageContentPrefab;
  }
}
