/*
 * Shows a movement's Speed as text, or 1 while no movement is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedDot : MonoBehaviour
{
    public Text text;
    PositionalMovement _movement;
    public float divisor = 1;

    public PositionalMovement movement
    {
        set
        {
            _movement = value;
            UpdateText();
        }
    }

    void Start()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        if (_movement == null)
        {
            // This is the label before a movement is assigned. Assigning one refreshes the text
            // immediately.
            text.text = "1";
        }
        else
        {
            text.text = _movement.Speed.ToString();
        }
    }
}
