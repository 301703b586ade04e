using UnityEngine;
using UnityEngine.Networking;
using BravoNo;
using KR2.Networking;

/**
 * Adds basic functionality for the rabbit.
 * This should be on every object or person with the "rabbit" tag.
 * So should only be one instance of this per level.
 */
[ExecuteInEditMode]
public partial class RabbitComponent : EntityComponent
{

    public bool isPlayerRabbit;
    private static RabbitComponent _localPlayer;
    /// <summary>
    /// Null while no local player rabbit is registered, so callers must check before using it.
    /// </summary>
    public static LevelEntity localPlayerEntity { get => _localPlayer == null ? null : _localPlayer.entity; }

    public static void SetEquippedSkin()
    {
        if (localPlayerEntity != null)
        {
            var skinName = User.Current.userData.equippedRabbit.skinName;
            localPlayerEntity.skinComponent.SetSkin(skinName);
        }
    }

    public override void OnUnpooled()
    {
        base.OnUnpooled();

        if (isPlayerRabbit)
        {
            // Offline only. In a networked session the local player is registered in
            // OnStartLocalPlayer instead.
            if (!KRNetworkManager.IsNetworkActive && enabled)
            {
                _localPlayer = this;
            }

            // Offline, before the round starts, the rabbit is made invulnerable at end of frame.
            // OnPool turns vulnerability back on.
            if (entity.environment != null && !entity.environment.gameState.isRoundStarted && !KRNetworkManager.IsNetworkActive)
            {
                this.OnEndOfFrame(() => entity.SetVulnerable(false));
            }

            if (_localPlayer == this)
            {
                SetEquippedSkin();
            }
        }
    }

    public override void OnPool()
    {
        base.OnPool();

        if (isPlayerRabbit)
        {
            // Undoes the invulnerability OnUnpooled may have set, so a reused rabbit starts
            // vulnerable.
            entity.SetVulnerable(true);
        }

        // Clears the static reference so localPlayerEntity never returns a pooled rabbit.
        if (_localPlayer == this)
        {
            _localPlayer = null;
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (isPlayerRabbit)
        {
            // Remote rabbits are non-solid and sorted one step lower. For the local player
            // OnStartLocalPlayer also runs and reverses both, so its fudge ends back at the
            // starting value.
            entity.collisionComponent.isSolid = false;
            entity.sorter.sortFudge--;
        }
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        if (isPlayerRabbit)
        {
            this.Log("OnStartLocalPlayer");

            _localPlayer = this;

            SetEquippedSkin();

            // Synced rabbits are solid, and on top of other Middle entities.
            entity.collisionComponent.isSolid = true;
            entity.sorter.sortFudge++;

            // When the local player is ready, notify listeners that it is synced so that camera can follow it.
            KRNetworkManager.Instance.onLocalPlayerSynced.Invoke();
        }
    }

    [Command]
    public void CmdServerRespawn()
    {
        // As a Command this runs on the server. Only player rabbits ask it to respawn their own
        // NetworkIdentity.
        if (isPlayerRabbit)
        {
            KRNetworkManager.Instance.RespawnPlayer(GetComponent<NetworkIdentity>());
        }
    }

    private void OnDestroy()
    {
        // Same as in OnPool: a destroyed rabbit must not stay registered as the local player.
        if (_localPlayer == this)
        {
            _localPlayer = null;
        }
    }
}
