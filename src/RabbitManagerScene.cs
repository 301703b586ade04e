
/*
 * Admin screen for browsing, creating and editing rabbits. After admin login it fetches the rabbit
 * list from the server into the collection view. Picking a rabbit fetches the full rabbit and
 * opens the edit menu. Create mode reuses the same collection view, filled locally from available
 * skins, with its selection callback pointed at creation instead. Each request shows the activity
 * view and dismisses it in its callback, and errors go to the notification panel.
 */
using BravoNo;
using BravoNo.Networking;
using BravoNo.UI;


using Spine;
using Spine.Unity;

using UnityEngine;
using UnityEngine.UI;

public class RabbitManagerScene : AdminManagerScene {
	public Text titleText;
	public NotificationPanel notificationPanel;
	public RabbitsCollectionView rabbitsCollectionView;
	public RabbitEditMenu editMenu;
	public GameObject createRabbitButton;
	public GameObject rabbitCollectionButton;

	private RemoteRabbitManager _rabbitManager;

	public RemoteRabbitManager rabbitManager {
		get {
			if (_rabbitManager == null) {
				_rabbitManager = GetComponent<RemoteRabbitManager>();
			}
			return _rabbitManager;
		}
	}

	#region Lifecycle Methods

	protected override void Start() {
		base.Start();
		AudioHelper.Instance.backgroundAudioSource.mute = true;

		// Edit-menu callbacks are wired before the first DismissEditMenu; delete and dismiss both
		// return to a freshly fetched collection.
		editMenu.OnRabbitUpdated = (rabbit) => {
			notificationPanel.DisplaySuccess("Rabbit saved!", 2);
		};
		editMenu.OnRabbitDeleted = (rabbit) => {
			notificationPanel.DisplaySuccess("Rabbit deleted!", 2);
			DismissEditMenu();
			DisplayRabbitCollection();
		};
		editMenu.OnRabbitRequestFailed = (errorMessage) => {
			notificationPanel.DisplayError(errorMessage, 3);
		};
		editMenu.OnDismissPanelClicked = () => {
			DismissEditMenu();
			DisplayRabbitCollection();
		};

		DismissEditMenu();
	}

	protected override void OnAdminLoginComplete(User user) {
		DisplayRabbitCollection();
	}

	#endregion

	#region Public Methods

	public void DisplayRabbitCollection() {
		DisplayRabbitCollection(null);
	}

	private void DisplayRabbitCollection(LightRabbit rabbitToSelect) {
		DismissEditMenu();
		createRabbitButton.SetActive(true);
		rabbitCollectionButton.SetActive(false);
		titleText.text = I2.Loc.ScriptLocalization.RABBIT_COLLECTION.ToUpper();

		// The view's selection callback sets the mode: here a pick opens the editor, while
		// DisplayCreateNewRabbit makes a pick create a rabbit.
		rabbitsCollectionView.OnRabbitSelected = EditRabbit;
		canvas.DisplayActivityView();

		rabbitManager.GetRabbits(this, (rabbits, error, status) => {
			canvas.DismissActivityView();
			if (status == RequestStatus.Success) {
				rabbitsCollectionView.rabbits = rabbits;
				rabbitsCollectionView.Reload(rabbitToSelect);
			} else {
				notificationPanel.DisplayError(error.message, 3);
			}
		});
	}

	private void EditRabbit(LightRabbit lightRabbit) {
		canvas.DisplayActivityView();

		rabbitManager.GetRabbit(lightRabbit, this, (rabbit, error, status) => {
			canvas.DismissActivityView();
			if (status == RequestStatus.Success) {
				DisplayEditMenu(rabbit);
			} else {
				notificationPanel.DisplayError(error.message, 3);
			}
		});
	}

	public void DisplayCreateNewRabbit() {
		DismissEditMenu();
		createRabbitButton.SetActive(false);
		rabbitCollectionButton.SetActive(true);
		titleText.text = I2.Loc.ScriptLocalization.CREATE_NEW_RABBIT.ToUpper();

		rabbitsCollectionView.OnRabbitSelected = CreateNewRabbit;

		var rabbits = LightRabbit.RabbitsForAvailableAssets();
		rabbitsCollectionView.rabbits = rabbits;
		rabbitsCollectionView.Reload();
	}

	private void CreateNewRabbit(LightRabbit rabbit) {
		canvas.DisplayActivityView();
		rabbitManager.CreateNewRabbit(rabbit.skinName, this, (rabbitId, error, status) => {
			canvas.DismissActivityView();
			if (status == RequestStatus.Success) {
				// After creation only the new id is known, so it is wrapped in a LightRabbit for
				// Reload to preselect by id.
				DisplayRabbitCollection(new LightRabbit { id = rabbitId });
			} else {
				notificationPanel.DisplayError(error.message, 3);
				// Rebuilding the view clears the toggle that was turned on for the failed pick.
				rabbitsCollectionView.Reload();
			}
		});
	}

	#endregion

	#region Private Methods

	private void DisplayEditMenu(Rabbit rabbit) {
		editMenu.gameObject.SetActive(true);
		editMenu.Configure(rabbit, rabbitsCollectionView.atlasSkinGenerator);
	}

	private void DismissEditMenu() {
		editMenu.gameObject.SetActive(false);
	}

	#endregion
}
