/*
 * Holds a flag saying whether the entity is flat, and puts the flag back to its starting value
 * each time the entity returns to the pool. Network serialization only passes through to the base
 * component.
 */
using UnityEngine.Networking;

public class FlatnessComponent : EntityComponent {
    bool _defaultIsFlat;

    public bool isFlat = true;

    void Awake() {
        // Captures the starting value so that OnPool can restore it.
        _defaultIsFlat = isFlat;
    }

    public override void OnPool() {
        base.OnPool();

        isFlat = _defaultIsFlat;
    }

    void UNetVersion() {} // Disable warning

    #region Serialize/deserialize

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        bool wroteSomething = false;
        wroteSomething |= base.OnSerialize(writer, forceAll);

        return wroteSomething;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }

    #endregion
}
