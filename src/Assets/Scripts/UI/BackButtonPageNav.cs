/*
 * Pullout page navigation whose back action loads the page set in backPageData into the pullout
 * menu; that field is assigned outside this class.
 */
using UnityEngine;
using BravoNo.UI;

public class BackButtonPageNav : PulloutPageNav {
    //---------------------------------------------------------------------------------------------
    #region IVars
    //---------------------------------------------------------------------------------------------
    public KRPageData backPageData;
    #endregion
    //---------------------------------------------------------------------------------------------
    #region Actions
    //---------------------------------------------------------------------------------------------
    public void OnBackButtonPressed() {
        pulloutMenu.LoadPageData(backPageData);
    }
    #endregion
}
