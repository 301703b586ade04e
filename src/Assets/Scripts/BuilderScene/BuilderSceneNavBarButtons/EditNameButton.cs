/*
 * Binds its child Button to EditNamePanel.Display, with the panel found by a cached scene search.
 * FindObjectOfType skips inactive objects, so the panel must be active when Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditNameButton : MonoBehaviour
{
    EditNamePanel _editNamePanel;

    public EditNamePanel editNamePanel
    {
        get
        {
            if (_editNamePanel == null)
            {
                _editNamePanel = FindObjectOfType<EditNamePanel>();
            }
            return _editNamePanel;
        }
    }

    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(editNamePanel.Display);
    }
}
