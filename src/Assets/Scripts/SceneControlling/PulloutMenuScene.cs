/*
 * Base MonoBehaviour for scenes that have a side pullout menu. Awake can create the menu from a
 * prefab on the UI canvas, layer it under any modal, and park it hidden just off the left edge.
 * Display and Dismiss slide it in and out with AnimateAnchoredPosition. A four-value DisplayState
 * ignores repeated or conflicting requests while a slide is running. Subclasses hook in through
 * the virtual callbacks, and Esc closes an open modal before it toggles the menu.
 */
using System;
using BravoNo.UI;
using BravoNo;
using UnityEngine;

public class PulloutMenuScene : MonoBehaviour
{
	/// <summary>
	/// The Animating values mark a slide in progress. Toggle ignores input during them, and Display
	/// or Dismiss treat them like their end states.
	/// </summary>
	public enum DisplayState
	{
		Hidden,
		AnimatingShown,
		Shown,
		AnimatingHidden
	}

	public PulloutMenu pulloutMenu;
	private PulloutSceneNavBar _navBar;
	public PulloutSceneNavBar navBar
	{
		get
		{
			// The nav bar is searched for again on each access while it is still null, then
			// cached.
			if ( _navBar == null )
			{
				_navBar = FindObjectOfType<PulloutSceneNavBar>();
			}

			return _navBar;
		}
	}

	private DisplayState _pulloutMenuDisplayState;
	public DisplayState pulloutMenuDisplayState => _pulloutMenuDisplayState;

	public bool createPulloutMenu = true;
	

	protected virtual void Awake()
	{
		// Without the flag or a UI canvas, pulloutMenu keeps any value assigned to the public
		// field and may be null. Later steps check for that.
		if ( createPulloutMenu && UICamera.canvas != null )
		{
			var prefab = Resources.Load<GameObject>( "Prefabs/PulloutMenu/PulloutMenuBase" );
			var pulloutMenuObject = Instantiate( prefab, Vector3.zero, Quaternion.identity, UICamera.canvas.transform );
			var pulloutMenuRectTransform = pulloutMenuObject.transform.FillParent();
			if ( ModalDisplayer.SceneInstance == null )
			{
				// Ensure PulloutMenu is above UI.
				pulloutMenuRectTransform.SetAsLastSibling();
			}
			else
			{
				// Ensure PulloutMenu is above UI but below modals.
				var canvasSiblings = UICamera.canvas.transform.Children();
				var modalIndex = canvasSiblings.IndexOf( ModalDisplayer.SceneInstance.gameObject );
				if ( modalIndex != -1 )
				{
					// Taking the modal's sibling index puts the menu just before it, and later
					// siblings draw on top, so modals stay above the menu.
					pulloutMenuRectTransform.SetSiblingIndex( modalIndex );
				}
				else
				{
					pulloutMenuRectTransform.SetAsLastSibling();
				}
			}
			
			pulloutMenuRectTransform.anchoredPosition3D = Vector3.zero;
			pulloutMenu = pulloutMenuRectTransform.GetComponentInChildren<PulloutMenu>();
			pulloutMenu.initialPageData = KRPageData.PlayPageData;
		}

		if ( pulloutMenu != null )
		{
			pulloutMenu.onTouchDismiss.AddListener( DismissPulloutMenu );
			pulloutMenu.onPageContentLoaded.AddListener( OnPageContentLoaded );
			var pulloutMenuTransform = pulloutMenu.GetComponent<RectTransform>();
			// Off-screen by its own width: a 400-wide menu is parked at x = -400, the same spot
			// DismissPulloutMenu returns it to.
			pulloutMenuTransform.anchoredPosition = new Vector3( -pulloutMenuTransform.rect.width, 0, pulloutMenuTransform.position.z );
			pulloutMenu.gameObject.SetActive( false );
			_pulloutMenuDisplayState = DisplayState.Hidden;
		}
	}

	protected virtual void Start()
	{
		if ( pulloutMenu != null )
		{
			// The delegate is set in Start, after Awake has created or found the menu.
			pulloutMenu.Delegate = new KRPulloutMenuDelegate();
		}
	}

	public virtual void EscPressed()
	{
		if ( ModalDisplayer.SceneInstance != null && ModalDisplayer.SceneInstance.IsDisplayingModal )
		{
			// Close modal.
			ModalDisplayer.SceneInstance.displayedModal.CloseButtonPressed();
		}
		else if ( pulloutMenu != null )
		{
			TogglePulloutMenuDisplay();
		}
	}

	public void DisplayPulloutMenu()
	{
		// The cast picks the Action overload, since a bare null would match the PulloutPageData
		// overload as well.
		DisplayPulloutMenu( (Action) null );
	}

	public void DisplayPulloutMenu( PulloutPageData overridePageData, Action Completion = null )
	{
		// The override is always stored. If the menu is already shown or showing, the page is
		// loaded now, because the call below only runs Completion in that case.
		pulloutMenu.overrideInitialPageData = overridePageData;

		if ( _pulloutMenuDisplayState == DisplayState.AnimatingShown || _pulloutMenuDisplayState == DisplayState.Shown )
		{
			pulloutMenu.LoadPageData( overridePageData );
		}
		DisplayPulloutMenu( Completion );
	}

	public void DisplayPulloutMenu( Action Completion )
	{
		if ( _pulloutMenuDisplayState == DisplayState.AnimatingShown || _pulloutMenuDisplayState == DisplayState.Shown )
		{
			// During AnimatingShown, Completion runs at once, before the slide has finished.
			Completion?.Invoke();
			return;
		}

		// Reactivated first, since dismissal deactivates the menu.
		pulloutMenu.gameObject.SetActive( true );
		_pulloutMenuDisplayState = DisplayState.AnimatingShown;
		OnPulloutMenuWillDisplay();

		AudioHelper.Instance.PlayUISoundEffect( pulloutMenu.displaySound );

		void AnimationCompleted()
		{
			// State becomes Shown before Completion runs, so the callback sees the final state.
			_pulloutMenuDisplayState = DisplayState.Shown;
			Completion?.Invoke();
			OnPulloutMenuDisplayed();
		}

		var pulloutMenuTransform = pulloutMenu.GetComponent<RectTransform>();
		this.AnimateAnchoredPosition( pulloutMenuTransform, 8f, pulloutMenuTransform.anchoredPosition, Vector3.zero, AnimationCompleted );
	}

	protected virtual void OnPulloutMenuWillDisplay() {}
	protected virtual void OnPulloutMenuDisplayed() {}

	public void DismissPulloutMenu()
	{
		if ( _pulloutMenuDisplayState == DisplayState.AnimatingHidden || _pulloutMenuDisplayState == DisplayState.Hidden )
			return;

		_pulloutMenuDisplayState = DisplayState.AnimatingHidden;
		AudioHelper.Instance.PlayUISoundEffect( pulloutMenu.dismissSound );

		var pulloutMenuTransform = pulloutMenu.GetComponent<RectTransform>();
		var pulloutMenuDismissedPosition = new Vector3( -pulloutMenuTransform.rect.width, 0, pulloutMenuTransform.position.z );

		void AnimationCompleted()
		{
			// Deactivated only once the slide ends, so the menu stays visible while it moves out.
			pulloutMenu.gameObject.SetActive( false );
			_pulloutMenuDisplayState = DisplayState.Hidden;
			OnPulloutMenuDismissed();
		}

		this.AnimateAnchoredPosition( pulloutMenuTransform, 8f, pulloutMenuTransform.anchoredPosition, pulloutMenuDismissedPosition, AnimationCompleted );
	}

	/// <summary>
	/// Overrides should call base so the activity views on the menu and its page are dismissed.
	/// </summary>
	protected virtual void OnPulloutMenuDismissed()
	{
		pulloutMenu.DismissActivityView();
		pulloutMenu.pulloutPage.gameObject.DismissActivityView();
	}

	public void TogglePulloutMenuDisplay()
	{
		// Toggles are ignored mid-slide, so a fast double press cannot reverse an animation.
		if (
			_pulloutMenuDisplayState == DisplayState.AnimatingHidden ||
			_pulloutMenuDisplayState == DisplayState.AnimatingShown
		)
			return;

		if ( _pulloutMenuDisplayState == DisplayState.Hidden )
		{
			DisplayPulloutMenu();
		}
		else
		{
			DismissPulloutMenu();
		}
	}

	/// <summary>
	/// Empty hook, registered in Awake, that runs when the menu loads page content.
	/// </summary>
	protected virtual void OnPageContentLoaded( PulloutPageContent pageContent ) {}
}
