/*
 * Shows the rabbits the user owns and lets one be equipped. On start it fetches the inventory,
 * stores it in the current user data and fills the collection view. Selecting a rabbit equips it
 * locally at once and then sends the equippedRabbit field to the server. If that update fails, the
 * earlier rabbit is restored. Each server call covers the screen with an activity view until its
 * callback runs.
 */
using BravoNo;
using BravoNo.UI;
using BravoNo.Networking;
using UnityEngine;

[RequireComponent(typeof(RemoteUserDataManager), typeof(RemoteInventoryManager))]
public class RabbitCollectionPageContent : PulloutPageContent
{
    public RabbitsCollectionView rabbitsCollectionView;

    RemoteUserDataManager _userDataManager;
    public RemoteUserDataManager userDataManager
    {
        get
        {
            if (_userDataManager == null)
            {
                _userDataManager = GetComponent<RemoteUserDataManager>();
            }
            return _userDataManager;
        }
    }

    RemoteInventoryManager _inventoryManager;
    public RemoteInventoryManager inventoryManager
    {
        get
        {
            if (_inventoryManager == null)
            {
                _inventoryManager = GetComponent<RemoteInventoryManager>();
            }
            return _inventoryManager;
        }
    }

    void Start()
    {
        rabbitsCollectionView.OnRabbitSelected = EquipRabbit;
        LoadRabbits();
    }

    void EquipRabbit(LightRabbit rabbit)
    {
        // The earlier rabbit is kept so that a failed update can roll back both the user data and
        // the view's selection.
        var priorRabbit = User.Current.userData.equippedRabbit;
        User.Current.userData.equippedRabbit = rabbit;

        UICamera.canvas.DisplayActivityView();
        userDataManager.UpdateUserData("equippedRabbit", this, (success, error, status) =>
        {
            UICamera.canvas.DismissActivityView();
            if (success)
            {
          			// The equipped skin is applied only after the server accepts the change.
          			RabbitComponent.SetEquippedSkin();
            }
            else
            {
                pulloutPage.DisplayErrorText(error.message, status);
                User.Current.userData.equippedRabbit = priorRabbit;
                rabbitsCollectionView.Reload(priorRabbit);
            }
        });
    }

    void LoadRabbits()
    {
        pulloutMenu.DisplayActivityView();
        inventoryManager.GetInventory(this, (inventory, error, status) =>
        {
            pulloutMenu.DismissActivityView();
            // Only RequestStatus.Success counts as success. Any other status shows the error and
            // leaves the view unreloaded.
            if (status == RequestStatus.Success)
            {
                User.Current.userData.inventory = inventory;
                rabbitsCollectionView.rabbits = inventory.rabbits;
                rabbitsCollectionView.Reload(User.Current.userData.equippedRabbit);
            }
            else
            {
                pulloutPage.DisplayErrorText(error.message, status);
            }
        });
    }
}
