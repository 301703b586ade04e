/*
 * When this object wakes, it sorts every Button beneath it into one of two groups. A button tagged
 * PulloutMenuButton, either on itself or on its parent, gets a click listener that toggles the
 * pullout menu scene. Every other button goes into gameplayButtons.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using UnityEngine.UI;

public class PulloutSceneNavBar : MonoBehaviour
{
	PulloutMenuScene _pulloutMenuScene;
	public PulloutMenuScene pulloutMenuScene
	{
		get
		{
			// The scene is found on first use and cached. The search repeats while none exists.
			if (_pulloutMenuScene == null)
			{
				_pulloutMenuScene = FindObjectOfType<PulloutMenuScene>();
			}
			return _pulloutMenuScene;
		}
	}

	List<Button> _gameplayButtons = new List<Button>();
	public List<Button> gameplayButtons { get { return _gameplayButtons; } }

    const string PULLOUT_MENU_BUTTON_TAG = "PulloutMenuButton";

    void Awake()
    {
        var buttons = GetComponentsInChildren<Button>();
        foreach (var button in buttons)
        {
            if (button.tag == PULLOUT_MENU_BUTTON_TAG ||
                button.transform.parent.tag == PULLOUT_MENU_BUTTON_TAG)
            {
                button.onClick.AddListener(TogglePulloutMenu);
            }
            else
            {
                _gameplayButtons.Add(button);
            }
        }
    }

    void TogglePulloutMenu()
    {
        // The menu scene may be absent, and a click then only logs a warning.
        if (pulloutMenuScene == null)
        {
            this.LogWarning("Missing PulloutMenuScene");
            return;
        }
        pulloutMenuScene.TogglePulloutMenuDisplay();
    }
}
