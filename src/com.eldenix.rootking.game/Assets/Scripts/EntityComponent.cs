/*
 * Base for entity components: it finds and caches the LevelEntity on the same object, reports
 * local-player status, and supplies pooling hooks.
 */
using UnityEngine;
using UnityEngine.Networking;
using KR2.Networking;

[RequireComponent(typeof(LevelEntity))]
public class EntityComponent : NetworkBehaviour, IPoolable, IEntityComponent
{
	private LevelEntity _entity;
	public LevelEntity entity
	{
		get
		{
			// The entity is looked up once on first use, unless it was assigned through the
			// setter.
			if(_entity == null)
			{
				_entity = GetComponent<LevelEntity>();
			}
			return _entity;
		}
		set
		{
			_entity = value;
		}
	}

	public bool IsLocalPlayer
	{
		get
		{
			// Offline play, or no active network, counts as local.
			return !KRNetworkManager.Instance || !KRNetworkManager.Instance.isNetworkActive || isLocalPlayer;
		}
	}

	public virtual int PoolPriority => 0;

	public virtual void OnPool()
	{
	}

    public virtual void OnUnpooled()
    {
        // Undoes DisableComponents, which switches every EntityComponent off.
        enabled = true;
    }
}

public static class EntityComponentExtensions
{
    public static void DisableComponents(this LevelEntity self)
    {
        var entityComponents = self.GetComponents<EntityComponent>();
        foreach (EntityComponent entityComponent in entityComponents)
        {
            entityComponent.enabled = false;
        }
    }
}
