/*
 * Saw wood destroyed by another saw wood destroys that one in turn; the IsDestroyed check ends the
 * pair after one exchange.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SawWoodDestroyComponent : DestroyComponent {
    public override void DestroyByEntity(LevelEntity destroyer) {
        base.DestroyByEntity(destroyer);

        // Manually destroy other saw woods.
        if (this.isDestroyed && destroyer.entityName == "saw_wood" && !destroyer.IsDestroyed()) {
            destroyer.destroyComponent.DestroyByEntity(this.entity);
        }
    }
}
