/*
 * Editor panel for one Rabbit's catalog data. Awake fills the family, rarity and currency
 * dropdowns from their enum values and wires the field and toggle listeners. Configure then loads
 * a rabbit into the controls, and the listeners keep quantity, price and their toggles in step.
 * Saving copies the controls back into the rabbit before asking RemoteRabbitManager to update it.
 * Results and the dismiss click are reported only through the Action fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BravoNo.UI;
using BravoNo.Networking;

public class RabbitEditMenu : MonoBehaviour
{
    /// <summary>
    /// Sentinels compared as text: a quantity field reading "-1" means unlimited, and a price field
    /// reading "0" means free.
    /// </summary>
    private const int UNLIMITED_QUANTITY = -1;
    private const int FREE_PRICE = 0;

    public PulloutActionSheet actionSheet;

    public Text skinNameText;
    public Text variationText;
    public Dropdown familyDropdown;
    public Dropdown rarityDropdown;
    public InputField initialQuantityField;
    public Toggle unlimitedToggle;
    public Toggle sellableToggle;
    public GameObject sellableOptions;
    public InputField priceField;
    public Dropdown currencyTypeDropdown;
    public Toggle freeToggle;

    /// <summary>
    /// Optional callbacks, invoked with ?. so unset ones are skipped.
    /// </summary>
    public Action<Rabbit> OnRabbitUpdated;
    public Action<Rabbit> OnRabbitDeleted;
    public Action<string> OnRabbitRequestFailed;
    public Action OnDismissPanelClicked;

    private Canvas _canvas;
    public Canvas canvas {
        get {
            if(_canvas == null) {
                _canvas = GetComponentInParent<Canvas>();
            }
            return _canvas;
        }
    }

    /// <summary>
    /// Dropdown option i stands for element i of the matching list, since both come from the same
    /// enum order. This holds only if the dropdowns start with no options of their own.
    /// </summary>
    private List<Rabbit.Family> _families;
    private List<Rabbit.Rarity> _rarities;
    private List<CurrencyType> _currencyTypes;

    private RemoteRabbitManager _rabbitManager;
    public RemoteRabbitManager rabbitManager {
        get {
            if(_rabbitManager == null) {
                _rabbitManager = GetComponent<RemoteRabbitManager>();
            }
            return _rabbitManager;
        }
    }

    private RabbitSkeletonGraphic _rabbitSkeletonGraphic;
    public RabbitSkeletonGraphic rabbitSkeletonGraphic {
        get {
            if(_rabbitSkeletonGraphic == null) {
                _rabbitSkeletonGraphic = GetComponentInChildren<RabbitSkeletonGraphic>();
            }
            return _rabbitSkeletonGraphic;
        }
    }

    private AtlasSkinGenerator _atlasSkinGenerator;
    public AtlasSkinGenerator atlasSkinGenerator {
        get {
            if(_atlasSkinGenerator == null) {
                _atlasSkinGenerator = GetComponent<AtlasSkinGenerator>();
            }
            return _atlasSkinGenerator;
        }
    }

    private Rabbit _rabbit;

    void Awake() {
        _families = ((Rabbit.Family[])Enum.GetValues(typeof(Rabbit.Family))).ToList();
        _rarities = ((Rabbit.Rarity[])Enum.GetValues(typeof(Rabbit.Rarity))).ToList();
        _currencyTypes = ((CurrencyType[])Enum.GetValues(typeof(CurrencyType))).ToList();
        familyDropdown.AddOptions(DropdownOptions(_families));
        rarityDropdown.AddOptions(DropdownOptions(_rarities));
        currencyTypeDropdown.AddOptions(DropdownOptions(_currencyTypes));

        initialQuantityField.onValueChanged.AddListener(OnInitialQuantityFieldUpdate);
        priceField.onValueChanged.AddListener(OnPriceFieldUpdate);
        sellableToggle.onValueChanged.AddListener(OnSellableToggled);
        unlimitedToggle.onValueChanged.AddListener(OnUnlimitedButtonToggled);
        freeToggle.onValueChanged.AddListener(OnFreeButtonToggled);
    }

    /// <summary>
    /// Option labels are the enum member names from ToString.
    /// </summary>
    private List<string> DropdownOptions<T>(List<T> enumValues) {
        var list = enumValues.Select(o => o.ToString()).ToList();

        return list;
    }

    // API

    public void Configure(Rabbit rabbit, AtlasSkinGenerator atlasSkinGenerator) {
        // Call only after Awake, since this indexes the lists Awake builds. Setting isOn and text
        // here can run the listeners wired in Awake, so dependent controls update as if the user
        // had typed.
        _rabbit = rabbit;
        skinNameText.text = _rabbit.skinName.ToUpper() + "-" + _rabbit.variation;
        rabbitSkeletonGraphic.SetRabbit(rabbit, atlasSkinGenerator);

        familyDropdown.value = _families.IndexOf(_rabbit.family);
        rarityDropdown.value = _rarities.IndexOf(_rabbit.rarity);

        sellableToggle.isOn = rabbit.isSellable;
        priceField.text = rabbit.price.ToString();

        // For price 0, the currency dropdown is left to the free toggle's listener, which selects
        // Gems. The rabbit's own currencyType is shown only for priced rabbits.
        if (rabbit.price == 0)
        {
            freeToggle.isOn = true;
        }
        else
        {
            currencyTypeDropdown.value = _currencyTypes.IndexOf(rabbit.currencyType);
        }

        initialQuantityField.text = rabbit.initialQuantity.ToString();
    }

    // Actions

    public void OnSellableToggled(bool isOn) {
        _rabbit.isSellable = isOn;
        sellableOptions.SetActive(isOn);
    }

    public void OnSellableButtonPressed() {
        sellableToggle.isOn = !sellableToggle.isOn;
    }

    public void OnInitialQuantityFieldUpdate(string text) {
        // Only the exact text "-1" turns the toggle on. Any other text, including "-01", turns it
        // off without touching the field.
        unlimitedToggle.isOn = text == UNLIMITED_QUANTITY.ToString();
    }

    public void OnUnlimitedButtonToggled(bool isOn) {
        // Turning unlimited off leaves the field unchanged.
        if(isOn) {
            initialQuantityField.text = UNLIMITED_QUANTITY.ToString();
        }
    }

    public void OnPriceFieldUpdate(string text) {
        // Exact text match: "0" counts as free, but "00" does not.
        freeToggle.isOn = text == FREE_PRICE.ToString();
    }

    public void OnFreeButtonToggled(bool isOn) {
        // Choosing free also resets the currency to Gems. Switching free off changes nothing.
        if(isOn) {
            priceField.text = FREE_PRICE.ToString();
            currencyTypeDropdown.value = _currencyTypes.IndexOf(CurrencyType.Gems);
        }
    }

    public void OnSaveButtonPressed() {
        // The controls are copied into _rabbit before the request, so the rabbit holds the edited
        // values even if the update fails.
        UpdateRabbitProperties();

        canvas.DisplayActivityView();
        rabbitManager.UpdateRabbit(_rabbit, this, (success, error, status) => {
            canvas.DismissActivityView();
            if(success) {
                OnRabbitUpdated?.Invoke(_rabbit);
            } else {
                OnRabbitRequestFailed?.Invoke(error.message);
            }
        });
    }

    public void OnDeleteButtonPressed() {
        // Cancel only dismisses the sheet, and confirm runs OnConfirmDeletePressed. The button
        // text and red style are applied after Display.
        actionSheet.Configure(actionSheet => actionSheet.Dismiss(), OnConfirmDeletePressed);
        actionSheet.Display();
        actionSheet.actionButtonLocalizeKey = "DELETE";
        actionSheet.actionButton.MakeRedButton();
    }

    private void OnConfirmDeletePressed(PulloutActionSheet actionSheet) {
        // The sheet closes before the request, so a failure is reported only through
        // OnRabbitRequestFailed.
        actionSheet.Dismiss();

        canvas.DisplayActivityView();
        rabbitManager.DeleteRabbit(_rabbit, this, (success, error, status) => {
            canvas.DismissActivityView();
            if(success) {
                OnRabbitDeleted?.Invoke(_rabbit);
            } else {
                OnRabbitRequestFailed?.Invoke(error.message);
            }
        });
    }

    // Utils

    private void UpdateRabbitProperties() {
        _rabbit.family = _families[familyDropdown.value];
        _rabbit.rarity = _rarities[rarityDropdown.value];

        _rabbit.isSellable = sellableToggle.isOn;

        // When sellable, unparseable price or quantity text keeps the rabbit's old value: for
        // example, price "abc" keeps the previous price, while the currency is still read from the
        // dropdown. When not sellable, price 0, Unassigned currency and unlimited quantity are
        // forced regardless of the fields.
        if (_rabbit.isSellable) {
            // Parse values
            int priceResult;
            if (int.TryParse(priceField.text, out priceResult))
            {
                _rabbit.price = priceResult;
            }

            _rabbit.currencyType = _currencyTypes[currencyTypeDropdown.value];

            int initialQuantity;
            if (int.TryParse(initialQuantityField.text, out initialQuantity))
            {
                _rabbit.initialQuantity = initialQuantity;
            }
        } else {
            _rabbit.price = 0;
            _rabbit.currencyType = CurrencyType.Unassigned;
            _rabbit.initialQuantity = UNLIMITED_QUANTITY;
        }
    }

    public void DismissPanelClicked() {
        OnDismissPanelClicked?.Invoke();
    }

    private void OnDisable() {
        // Used for all cases where Dismiss Panel is clicked, not just when this option is pressed
        actionSheet.Dismiss(0f);
    }
}
