/*
 * Base behaviour for the tile editor's option buttons. Awake finds the Button or Toggle child, and
 * Start adds a pointer-click EventTrigger entry that calls OnClick, then sets interactability from
 * ShouldEnable. Subclasses override ShouldEnable, UpdateAppearance and OnClick and call the base
 * versions.
 */
using BravoNo;
public class TileObjectOption : UnityEngine.MonoBehaviour
{
    [ReadOnly]
    public LevelEntity entity;
    public ITileObjectOptionDelegate tileObjectOptionDelegate;
    private BuilderManager _builderManager;
    private UnityEngine.GameObject _triggerObject;
    public BuilderManager builderManager
    {
        get
        {
            // Found once with FindObjectOfType and cached for later calls.
            if (_builderManager == null)
            {
                _builderManager = UnityEngine.Object.FindObjectOfType<BuilderManager>();
            }
            return _builderManager;
        }
    }
    private void Awake()
    {
        // A Button child is preferred over a Toggle. With neither, trigger.gameObject throws, so
        // each option prefab needs one of them.
        UnityEngine.Component trigger = this.GetComponentInChildren<UnityEngine.UI.Button>();
        if (trigger == null)
        {
            trigger = this.GetComponentInChildren<UnityEngine.UI.Toggle>();
        }
        _triggerObject = trigger.gameObject;
    }
    protected virtual void Start()
    {
        UnityEngine.EventSystems.EventTrigger trigger = _triggerObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
        if (trigger == null)
        {
            trigger = _triggerObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        }
        UnityEngine.EventSystems.EventTrigger.Entry entry = new UnityEngine.EventSystems.EventTrigger.Entry();
        entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerClick;
        entry.callback.AddListener(OnClick);
        trigger.triggers.Add(entry);
        UpdateAppearance();
    }
    public virtual void UpdateAppearance()
    {
        _triggerObject.SetInteractable(ShouldEnable());
    }
    public virtual bool ShouldEnable()
    {
        return true;
    }
    public virtual void OnClick(UnityEngine.EventSystems.BaseEventData data = null)
    {
        if (builderManager.tileEditor.IsEditing)
        {
            // Dismisses the submenu only while the tile editor is editing; the options here call
            // this at the end of their own OnClick.
            builderManager.tileEditor.tileEditorUI.tileObjectMenu.DismissSubmenu();
        }
    }
}
