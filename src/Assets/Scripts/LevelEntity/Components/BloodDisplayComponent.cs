using System.Collections;
using System.Collections.Generic;
using BravoNo;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimationComponent))]
public class BloodDisplayComponent : EntityComponent {
    const string ANIMATION_NAME_BLOOD_ON = "blood_on";
    const string ANIMATION_NAME_BLOOD_OFF = "blood_off";

    public bool isBloody {
        get;
        private set;
    }

    public override void OnPool() {
        base.OnPool();

        isBloody = false;
    }

    /// <summary>
    /// Runs at end of frame, so entities added earlier in the same frame are found by object id.
    /// </summary>
    public static void ReapplyBlood(LevelEnvironment environment, IEnumerable<string> bloodyTileObjectIds) {
        environment.OnEndOfFrame(() => {
            List<LevelEntity> bloodyEntities = environment.EntitiesWithObjectIds(bloodyTileObjectIds);
            foreach (LevelEntity entity in bloodyEntities) {
                entity.bloodDisplayComponent.SetBloody(true);
            }
        });
    }

    public void SetBloody(bool isBloody) {
        this.isBloody = isBloody;

        // isBloody is kept even when blood is disabled, so a later UpdateWithBloodEnabled(true)
        // can show it.
        this.UpdateWithBloodEnabled(User.Current.userData.bloodEnabled);
    }

    public void UpdateWithBloodEnabled(bool bloodEnabled) {
        // Push these animations to a secondary animation track. Unit tests can wait on the primary track.
        // Unit tests currently implement hack to also wait on blood track.
        string animationName = isBloody && bloodEnabled ? ANIMATION_NAME_BLOOD_ON : ANIMATION_NAME_BLOOD_OFF;
        entity.SetAnimation(Constants.AnimationTrack.Blood, animationName, false, false);
    }
}
