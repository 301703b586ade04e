/*
 * Base for nav bar buttons: subclasses get the scene's CommunityPlayScene, found once and then
 * cached.
 */
using UnityEngine;

public class CommunityPlayNavBarButton : MonoBehaviour {

	private CommunityPlayScene _communityPlayScene;

	protected CommunityPlayScene communityPlayScene {
		get {
			if(_communityPlayScene == null) _communityPlayScene = GameObject.FindObjectOfType<CommunityPlayScene>();
			return _communityPlayScene;
		}
	}
}
