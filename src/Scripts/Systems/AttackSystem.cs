/*
 * Tracks which entities each attacker is targeting, and on every synced update destroys the
 * targets an active attacker has queued for destruction. Targets are kept per attacker in a list
 * without duplicates. Callers add and remove pairs, and ResetSystem clears them all.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BravoNo;

public class AttackSystem : MonoBehaviour, ISyncedUpdatableSystem {

    /// <summary>
    /// Keyed by attacker. An entry exists only once an attacker has been given a target, and its
    /// list can become empty after removals.
    /// </summary>
    private Dictionary<LevelEntity, List<LevelEntity>> _targetsByAttacker = new Dictionary<LevelEntity, List<LevelEntity>>();

    private LevelEnvironment _environment;
    public LevelEnvironment environment {
        get {
            if(_environment == null) _environment = GetComponent<LevelEnvironment>();
            return _environment;
        }
    }

    public bool ShouldInvokeAttack(LevelEntity attacker, LevelEntity target) {
        return attacker.attackComponent != null && attacker.attackComponent.ShouldAttackEntity(target);
    }

    public void AddTarget(LevelEntity attacker, LevelEntity target) {
        if (_targetsByAttacker.ContainsKey(attacker)) {
            // Adding the same target twice leaves a single entry.
            if(!_targetsByAttacker[attacker].Contains(target)) _targetsByAttacker[attacker].Add(target);
        } else {
            _targetsByAttacker[attacker] = new List<LevelEntity> { target };
        }
    }

    public bool IsTargeting(LevelEntity attacker, LevelEntity target) {
        if (_targetsByAttacker.ContainsKey(attacker)) {
            return _targetsByAttacker[attacker].Contains(target);
        }
        return false;
    }

    public void RemoveAllTargets(LevelEntity attacker) {
        if (_targetsByAttacker.ContainsKey(attacker)) {
            _targetsByAttacker.Remove(attacker);
        }
    }

    public void RemoveTarget(LevelEntity attacker, LevelEntity target) {
        if (_targetsByAttacker.ContainsKey(attacker) && _targetsByAttacker[attacker].Contains(target)) {
            _targetsByAttacker[attacker].Remove(target);
        }
    }

    /// <summary>
    /// Removes the target from every attacker's list but keeps the attackers, even if their lists
    /// become empty.
    /// </summary>
    public void RemoveTarget(LevelEntity target) {
        foreach (List<LevelEntity> entities in _targetsByAttacker.Values) {
            entities.Remove(target);
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller alter the tracked targets;
    /// returns null when the attacker has no entry.
    /// </summary>
    public List<LevelEntity> Targets(LevelEntity attacker) {
        if (_targetsByAttacker.ContainsKey(attacker)) {
            return _targetsByAttacker[attacker];
        }
        return null;
    }

    public void DestroyTargets() {
        foreach (KeyValuePair<LevelEntity, List<LevelEntity>> kvp in _targetsByAttacker) {
            LevelEntity attacker = kvp.Key;

            if (attacker != null) {

                // An attacker destroys its targets while its contact attack is active or while its
                // destroy sensor object is active; in any other state the attacker is skipped.
                if ((attacker.attackComponent.attacksOnContact && attacker.attackComponent.isAttacking)
                    || (attacker.attackComponent.destroySensor != null
                        && attacker.attackComponent.destroySensor.activeSelf)) DestroyTargets(attacker);
            }
        }
    }

    private void DestroyTargets(LevelEntity attacker) {
        if(!_targetsByAttacker.ContainsKey(attacker)) return;
        // Iterates over a copy because RemoveTarget edits the stored list inside the loop.
        LevelEntity[] targets = _targetsByAttacker[attacker].ToArray();
        foreach (LevelEntity target in targets) {
            // Only targets the attack component has queued are destroyed and forgotten; the others
            // stay targeted for later updates.
            if (attacker.attackComponent.IsQueuedToDestroyEntity(target)) {
                target.destroyComponent.DestroyByEntity(attacker);
                RemoveTarget(attacker, target);
            }
        }
    }

    #region ISyncedUpdatableSystem

    void ISyncedUpdatableSystem.ResetSystem () {
        if (_targetsByAttacker == null)
            return;
            
    	_targetsByAttacker.Clear();
    }

    void ISyncedUpdatableSystem.SyncedUpdate() {
        DestroyTargets();
    }

    #endregion
    
}
