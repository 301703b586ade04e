/*
 * Two toggles that switch the pullout menu between two pages. Start turns on the toggle for the
 * current page (toggle1 unless page two is shown) before subscribing, so this sync loads nothing.
 * After that, any toggle change loads the page of whichever toggle is on, and skips the load when
 * that page is already current.
 */
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class TogglePageNav : PulloutPageNav
{
    public Toggle toggle1;
    public Toggle toggle2;
    public PulloutPageData pageData1;
    public PulloutPageData pageData2;

    void Start()
    {
        if (pulloutMenu.currentPageData == pageData2)
        {
            toggle2.isOn = true;
        }
        else
        {
            toggle1.isOn = true;
        }

        toggle1.onValueChanged.AddListener(OnPageNavButtonToggled);
        toggle2.onValueChanged.AddListener(OnPageNavButtonToggled);
    }

    public void OnPageNavButtonToggled(bool isOn)
    {
        DisplayActiveTogglePage();
    }

    void DisplayActiveTogglePage()
    {
        if (toggle1.isOn)
        {
            LoadPageIfNeeded(pageData1);
        }
        else if (toggle2.isOn)
        {
            LoadPageIfNeeded(pageData2);
        }
    }

    void LoadPageIfNeeded(PulloutPageData pageData)
    {
        if (pulloutMenu.currentPageData != pageData)
        {
            pulloutMenu.LoadPageData(pageData);
        }
    }
}
