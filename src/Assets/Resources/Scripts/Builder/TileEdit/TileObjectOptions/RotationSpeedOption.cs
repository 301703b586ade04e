/// <summary>
/// Shows the tile object's rotational speed and opens a speed editor panel for changing it. A click
/// toggles the panel at end of frame. The panel's OnSpeedButtonPressed feeds OnMovementUpdate,
/// which applies the speed as an undoable SetRotationalMovementOperation. It then calls
/// UpdateAppearance, which refreshes the label and destroys the panel.
/// </summary>
public class RotationSpeedOption : TileObjectOption
{
    public UnityEngine.GameObject speedEditorUIPrefab;
    public UnityEngine.UI.Text speedText;
    /// <summary>
    /// The open speed editor, or null; it is also handed to the tile editor as its secondaryEditor.
    /// </summary>
    private UnityEngine.GameObject _speedEditorUI;
    public override void UpdateAppearance()
    {
        base.UpdateAppearance();
        speedText.text = entity.tileObject.rotationalMovement.Speed.ToString();
        UnityEngine.Object.Destroy(_speedEditorUI);
        _speedEditorUI = null;
    }
    public override void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        // The toggle runs at end of frame, so base.OnClick below, which dismisses any submenu, has
        // already run by the time the panel is created or destroyed.
        BravoNo.MonoBehaviourExtensions.OnEndOfFrame(this, delegate
        {
            if (_speedEditorUI != null)
            {
                UnityEngine.Object.Destroy(_speedEditorUI);
                _speedEditorUI = null;
            }
            else
            {
                UnityEngine.Transform transform = builderManager.tileEditor.tileEditorUI.transform;
                _speedEditorUI = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(speedEditorUIPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity, transform);
                UnityEngine.RectTransform speedEditorTransform = _speedEditorUI.transform as UnityEngine.RectTransform;
                // Half the button's width to the right of this button; -80 is then passed as the y
                // argument to VectorHelper.With.
                UnityEngine.Vector3 position = this.transform.position + new UnityEngine.Vector3((this.transform as UnityEngine.RectTransform).rect.width / 2f, 0f);
                speedEditorTransform.anchoredPosition = (UnityEngine.Vector2)BravoNo.VectorHelper.With(position, default(float?), -80f, default(float?));
                SpeedEditor speedEditor = _speedEditorUI.GetComponent<SpeedEditor>();
                speedEditor.OnSpeedButtonPressed += OnMovementUpdate;
                builderManager.tileEditor.secondaryEditor = _speedEditorUI;
            }
        });
        base.OnClick(data);
    }
    private void OnMovementUpdate(int speed)
    {
        RotationalMovement rotationalMovement = entity.tileObject.rotationalMovement;
        // An unchanged speed records no undo step. With no existing movement, a fresh
        // RotationalMovement is built and the original passed for undo is null.
        if (rotationalMovement == null || rotationalMovement.speed != speed)
        {
            RotationalMovement originalMovement = ((rotationalMovement != null) ? rotationalMovement.Clone() : null);
            RotationalMovement updatedRotationalMovement = ((rotationalMovement != null) ? rotationalMovement.Clone() : new RotationalMovement());
            updatedRotationalMovement.speed = speed;
            SetRotationalMovementOperation op = new SetRotationalMovementOperation(entity.tileObject, updatedRotationalMovement, originalMovement);
            builderManager.undoManager.DoOperation(op);
            UpdateAppearance();
        }
    }
}
