/*
 * Tags an entity with a special kind and lets callers read it without checking whether the
 * component exists.
 */
using UnityEngine.Networking;

public class SpecialComponent : EntityComponent {
    public enum Type {
        None,
        Rabbit,
        EndGoal,
    }

    public SpecialComponent.Type type;
}

public static class SpecialComponentExtensions {
    public static SpecialComponent.Type SpecialType(this LevelEntity self) {
        return self.specialComponent == null ? SpecialComponent.Type.None : self.specialComponent.type;
    }

    public static bool IsSpecialObject(this LevelEntity self) {
        // Relies on None being the first enum value, so any other value counts as special.
        return self.SpecialType() > SpecialComponent.Type.None;
    }
}
