/*
 * Exposes each named pullout page as a static property that loads a KRPageData asset from the
 * Resources folder under Pages by its asset name. Every property access performs a fresh
 * Resources.Load, and a missing asset yields null. Each asset also carries a flag that the menu
 * delegate reads to decide whether the page needs a signed-in user.
 */
using BravoNo.UI;
using UnityEngine;

[CreateAssetMenu(menuName = "Pullout/KR Page Data")]
public class KRPageData : PulloutPageData {

    [Tooltip("TRUE if the user must be signed in to access the page")]
    public bool requiresLogin = true;

    private static KRPageData PageDataResource(string pageDataName) {
        // The path is relative to a Resources folder, so "login_page" resolves to
        // Pages/login_page.
        return Resources.Load<KRPageData>("Pages/" + pageDataName);
    }

    public static KRPageData LoginPageData { get { return PageDataResource("login_page"); } }
    public static KRPageData CreateAccountPageData { get { return PageDataResource("create_account_page"); } }
    public static KRPageData ConfirmEmailPageData { get { return PageDataResource("confirm_email_page"); } }
    public static KRPageData PlayPageData { get { return PageDataResource("play_page"); } }
    public static KRPageData HintStorePageData { get { return PageDataResource("hint_store_page"); } }
    public static KRPageData GoldStorePageData { get { return PageDataResource("gold_store_page"); } }
    public static KRPageData MyLevelsPageData { get { return PageDataResource("my_levels_page"); } }
    public static KRPageData PublishPageData { get { return PageDataResource("publish_page"); } }
}
