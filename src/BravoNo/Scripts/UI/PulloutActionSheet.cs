/*
 * Runs a slide-up sheet whose root is child 0. Its named children PrimaryText, SecondaryText,
 * CancelButton and ActionButton are found lazily and localized through I2 terms and parameters.
 * Configure sets one cancel and one action callback. Display slides the sheet up by its own
 * height, and Dismiss slides it back, then raises onDidDismiss and deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;

namespace BravoNo.UI {
  public class PulloutActionSheet : MonoBehaviour {
    public ActionSheetEvent onDidDismiss = new ActionSheetEvent();

    private Text _primaryText;
    private Text _secondaryText;
    private Button _cancelButton;
    private Button _actionButton;

    private GameObject _sheet;
    private float _height;
    private RectTransform _sheetTransform;
    private Vector2 _startPosition;

    public Text primaryText {
      get {
        if (_primaryText == null) {
          _primaryText = sheet.transform.Find("PrimaryText").GetComponent<Text>();
        }
        return _primaryText;
      }
    }

    public string primaryLocalizeKey {
      set {
        primaryText.GetComponent<Localize>().SetTerm(value);
      }
    }

    /// <summary>
    /// Only the keys in the dictionary are set; parameters already on the component keep their
    /// values.
    /// </summary>
    public Dictionary<string, string> primaryLocalizeParams {
      set {
        LocalizationParamsManager localizationParams = primaryText.GetComponent<LocalizationParamsManager>();
        foreach (KeyValuePair<string, string> entry in value) {
          localizationParams.SetParameterValue(entry.Key, entry.Value);
        }
      }
    }

    public Text secondaryText {
      get {
        if (_secondaryText == null) {
          _secondaryText = sheet.transform.Find("SecondaryText").GetComponent<Text>();
        }
        return _secondaryText;
      }
    }

    public string secondaryLocalizeKey {
      set {
        secondaryText.GetComponent<Localize>().SetTerm(value);
      }
    }

    public Dictionary<string, string> secondaryLocalizeParams {
      set {
        LocalizationParamsManager localizationParams = secondaryText.GetComponent<LocalizationParamsManager>();
        foreach (KeyValuePair<string, string> entry in value) {
          localizationParams.SetParameterValue(entry.Key, entry.Value);
        }
      }
    }

    public Button cancelButton {
      get {
        if (_cancelButton == null) {
          _cancelButton = sheet.transform.Find("CancelButton").GetComponent<Button>();
        }
        return _cancelButton;
      }
    }

    public string cancelButtonLocalizeKey {
      set {
        cancelButton.GetComponentInChildren<Text>().GetComponent<Localize>().SetTerm(value);
      }
    }

    public Button actionButton {
      get {
        if (_actionButton == null) {
          _actionButton = sheet.transform.Find("ActionButton").GetComponent<Button>();
        }
        return _actionButton;
      }
    }

    public string actionButtonLocalizeKey {
      set {
        actionButton.GetComponentInChildren<Text>().GetComponent<Localize>().SetTerm(value);
      }
    }

    public GameObject sheet {
      get {
        if (_sheet == null) {
          _sheet = transform.GetChild(0).gameObject;
        }
        return _sheet;
      }
    }

    private ActionSheetEvent _onCancel = new ActionSheetEvent();
    private ActionSheetEvent _onAction = new ActionSheetEvent();

    private void Start() {
      // The Button on this object, not the sheet's CancelButton, is wired here to the cancel
      // callbacks.
      GetComponent<Button>().onClick.AddListener(OnCancelClicked);
    }

    /// <summary>
    /// Clears earlier listeners first, so each call replaces callbacks rather than adding them; a
    /// null callback leaves that event with none.
    /// </summary>
    public void Configure(UnityAction<PulloutActionSheet> OnCancel, UnityAction<PulloutActionSheet> OnAction) {
      _onCancel.RemoveAllListeners();
      _onAction.RemoveAllListeners();
      if (OnCancel != null) {
        _onCancel.AddListener(OnCancel);
      }
      if (OnAction != null) {
        _onAction.AddListener(OnAction);
      }
    }

    /// <summary>
    /// tickDuration is passed straight to AnimateAnchoredPosition. For example, a start of (0,
    /// -300) and a height of 300 end the sheet at (0, 0).
    /// </summary>
    public void Display(float tickDuration = 8) {
      gameObject.SetActive(true);
      InitPrivateVarsIfNeeded();
      Vector2 endingPosition = _startPosition + new Vector2(0, _height);
      this.AnimateAnchoredPosition(_sheetTransform, tickDuration, _sheetTransform.anchoredPosition3D, endingPosition);
    }

    /// <summary>
    /// Deactivation waits for the animation's completion callback and happens after the
    /// onDidDismiss listeners run.
    /// </summary>
    public void Dismiss(float tickDuration = 8) {
      InitPrivateVarsIfNeeded();
      this.AnimateAnchoredPosition(_sheetTransform, tickDuration, _sheetTransform.anchoredPosition3D, _startPosition, delegate {
        onDidDismiss.Invoke(this);
        gameObject.SetActive(false);
      });
    }

    /// <summary>
    /// Runs once: the height and rest position are read on the first Display or Dismiss, so the
    /// sheet must sit at its hidden position then, and every later slide returns to that point.
    /// </summary>
    private void InitPrivateVarsIfNeeded() {
      if (_sheetTransform == null) {
        _sheetTransform = sheet.GetComponent<RectTransform>();
        _height = _sheetTransform.rect.height;
        _startPosition = _sheetTransform.anchoredPosition;
      }
    }

    public void OnCancelClicked() {
      _onCancel.Invoke(this);
    }

    public void OnActionClicked() {
      _onAction.Invoke(this);
    }

    public class ActionSheetEvent : UnityEvent<PulloutActionSheet> { };

  }
}
