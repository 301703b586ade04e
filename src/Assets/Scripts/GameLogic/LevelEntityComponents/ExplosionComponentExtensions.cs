/// <summary>
/// IsExploded is true for an entity that explodes on destroy and is already destroyed.
/// ExplodeIfNeeded calls Explode for such an entity unless the destroyer's off-ground type is
/// Water; a null destroyer does not prevent it.
/// </summary>
public static class ExplosionComponentExtensions {

	public static bool IsExploded(this LevelEntity self) {
		return self.explosionComponent != null && self.explosionComponent.explodesOnDestroy && self.destroyComponent.isDestroyed;
	}

	public static void ExplodeIfNeeded(this LevelEntity self, LevelEntity destroyer) {
        bool destroyerDamagesExplosion = destroyer != null && destroyer.OffGroundType() == OffGroundComponent.Type.Water;
		if (self.explosionComponent != null && self.explosionComponent.explodesOnDestroy && !destroyerDamagesExplosion) {
			self.explosionComponent.Explode();
		}
	}
}
