/*
 * Declares concrete UnityEvent subclasses, one per argument type or argument pair. Events carrying
 * bools, ints, strings, actions, particle systems, users, layers, level entities, levels, tile
 * objects or directions can then be declared as typed fields and invoked with those arguments.
 */
using UnityEngine;
using UnityEngine.Events;

public class BoolEvent : UnityEvent<bool>
{
}

public class IntEvent : UnityEvent<int>
{
}

public class StringEvent : UnityEvent<string>
{
}

public class ActionEvent : UnityEvent<System.Action>
{
}

public class ParticleSystemEvent : UnityEvent<ParticleSystem>
{
}

public class UserEvent : UnityEvent<User>
{
}

public class LayerEvent : UnityEvent<Constants.Layer>
{
}

public class LevelEntityEvent : UnityEvent<LevelEntity>
{
}

/// <summary>
/// Two-argument form: listeners receive a pair of level entities.
/// </summary>
public class LevelEntityEvent2 : UnityEvent<LevelEntity, LevelEntity>
{
}

public class LevelEvent : UnityEvent<Level>
{
}

public class LevelEvent2 : UnityEvent<Level, Level>
{
}

public class TileObjectEvent : UnityEvent<TileObject>
{
}

public class DirectionEvent : UnityEvent<BravoNo.Direction>
{
}
