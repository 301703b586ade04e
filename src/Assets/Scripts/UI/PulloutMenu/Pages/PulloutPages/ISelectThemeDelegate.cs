using UnityEngine;
using UnityEngine.UI;

public interface ISelectThemeDelegate {
  Button NextButton();
  GameObject ActivityDisplayObject();
  void DisplayErrorText(string errorMessage, BravoNo.Networking.RequestStatus status);
}
