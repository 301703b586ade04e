/*
 * At start, shows the paging buttons only when the entity toolbox has more than one page and
 * switches the items toggle on.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityToolboxNav : MonoBehaviour
{
    public EntityToolbox entityToolbox;
    public GameObject pageLeftButton;
    public GameObject pageRightButton;

    public Toggle itemsToggleButton;

    // Start is called before the first frame update
    void Start()
    {
        // A MaxPageIndex of 0 means a single page, so both buttons are hidden.
        bool shouldEnable = entityToolbox.MaxPageIndex() > 0;
        pageLeftButton.SetActive(shouldEnable);
        pageRightButton.SetActive(shouldEnable);

        itemsToggleButton.isOn = true;
    }
}
