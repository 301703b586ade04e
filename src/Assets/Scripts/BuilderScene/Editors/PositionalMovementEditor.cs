/*
 * Edits the positional movement of one tile object. BeginEditing hands input from the
 * move-and-edit listener to the positional movement listener, spawns a PositionalMovementUI on the
 * level canvas and hides the tile editor panel. EndEditing reverses each step. The spawned UI is
 * the editor's state, and IsEditing is true exactly while it is held.
 */
using UnityEngine;

public class PositionalMovementEditor : MonoBehaviour, ITileObjectEditor, IBuilderEditor
{
    public GameObject positionalMovementUIPrefab;

    BuilderManager _builderManager;
    PositionalMovementInputListener _positionalMovementInputListener;
    PositionalMovementUI _positionalMovementUI;
    [ReadOnly] public TileObject tileObject;

    public BuilderManager builderManager
    {
        get
        {
            if (_builderManager == null)
            {
                _builderManager = GetComponent<BuilderManager>();
            }
            return _builderManager;
        }
    }

    public PositionalMovementInputListener positionalMovementInputListener
    {
        get
        {
            if (_positionalMovementInputListener == null)
            {
                _positionalMovementInputListener = FindObjectOfType<PositionalMovementInputListener>();
            }
            return _positionalMovementInputListener;
        }
    }

    public bool IsEditing { get { return _positionalMovementUI != null; } }

    public void BeginEditing(TileObject tileObject)
    {
        // The listeners are swapped first. The UI's tileObject and builderManager are set right
        // after Instantiate, before its Start runs.
        builderManager.moveAndEditInputListener.StopListening();
        positionalMovementInputListener.StartListening();
        this.tileObject = tileObject;

        var canvas = builderManager.environment.levelCanvas;
        _positionalMovementUI = Instantiate(positionalMovementUIPrefab, Vector3.zero, Quaternion.identity, canvas.transform)
                                       .GetComponent<PositionalMovementUI>();
        _positionalMovementUI.tileObject = tileObject;
        _positionalMovementUI.builderManager = builderManager;

        // Moved to be the canvas's first child, so it draws beneath its siblings.
        _positionalMovementUI.transform.SetAsFirstSibling();

        builderManager.tileEditor.tileEditorUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Must follow BeginEditing, because it destroys the UI without checking for null. Clearing the
    /// field makes IsEditing false at once, without waiting for Unity to finish the destroy.
    /// </summary>
    public void EndEditing()
    {
        builderManager.moveAndEditInputListener.StartListening();
        positionalMovementInputListener.StopListening();
        Destroy(_positionalMovementUI.gameObject);
        _positionalMovementUI = null;

        // The panel returns only if a tile is still being edited.
        if (builderManager.tileEditor.IsEditing)
        {
            builderManager.tileEditor.tileEditorUI.gameObject.SetActive(true);
        }
    }
}
