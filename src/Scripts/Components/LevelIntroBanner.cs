/*
 * A banner showing a level's name and creator name; tapping it toggles between its resting
 * position and a point 59 units lower.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BravoNo;
using BravoNo.UI;

public class LevelIntroBanner : DisplayPanel, IPointerClickHandler {

	public Text levelNameText;
	public Text creatorNameText;

	void Awake() {
		startPosition  = rectTransform.anchoredPosition;
		endPosition    = startPosition - new Vector2(0.0f, 59.0f);
	}

	public void Configure(Level level) {
		levelNameText.text   = level.name;
		creatorNameText.text = level.username;
	}

	#region IPointerClickHandler

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
		Vector2 position = rectTransform.anchoredPosition;

		// Only an exact match with the resting position calls Display; any other position, such as
		// one mid-slide, calls Dismiss.
		if(startPosition != null && position == startPosition) 
			Display(null, 8.0f);
		else Dismiss(8.0f);
	}

	#endregion

}
