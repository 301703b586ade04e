/*
 * Records one collision callback between an entity and another entity, raised by a calling
 * component, and holds the Action that takes this record as its argument. The constructor stores
 * the live references and also copies their names, tile ids and the caller's string form. Equality
 * compares those copies together with the references. IsValid reports whether the components and
 * GameObjects involved are still present and active.
 */
using System;
using BravoNo;
using UnityEngine;

public class QueuedCollisionCallback
{
    public LevelEntity entity;
    public string entityName;
    public string entityId;
    public LevelEntity otherEntity;
    public string otherEntityName;
    public string otherEntityId;
    public MonoBehaviour callingComponent;
    public string callerName;
    public Action<QueuedCollisionCallback> Callback;
    /// <summary>
    /// String key made by joining both names, both ids and the caller name, in that order; Equals
    /// and GetHashCode do not use it.
    /// </summary>
    public string sortId;

    /// <summary>
    /// entity and callingComponent are read straight away and must not be null, while a null
    /// otherEntity is only logged.
    /// </summary>
    public QueuedCollisionCallback(LevelEntity entity, LevelEntity otherEntity, MonoBehaviour callingComponent,
        Action<QueuedCollisionCallback> Callback)
    {
        this.entity = entity;
        entityId = entity.tileObject.id;
        entityName = entity.entityName;

        if (otherEntity != null)
        {
            this.otherEntity = otherEntity;
            otherEntityId = otherEntity.tileObject.id;
            otherEntityName = otherEntity.entityName;
        }
        else
        {
            // Construction carries on: otherEntity, its name and its id stay null, so IsValid will
            // return false.
            this.LogError("Missing other entity");
        }

        this.callingComponent = callingComponent;
        callerName = callingComponent.ToString();
        this.Callback = Callback;
        // Null strings join as empty, so with a missing other entity the key is just entityName +
        // entityId + callerName.
        sortId = entityName + otherEntityName + entityId + otherEntityId + callerName;
    }

    public string Description
    {
        get
        {
            if (entity == null || otherEntity == null)
                return "Missing entity or otherEntity";

            return entity.DescriptionShort + " - " + otherEntity.DescriptionShort + " - [" + callerName + "]";
        }
    }

    /// <summary>
    /// True only while the calling component exists and is enabled and both entities exist with
    /// active GameObjects. A destroyed MonoBehaviour compares equal to null here, and activeSelf
    /// reads only the object's own flag, not its parents'.
    /// </summary>
    public bool IsValid()
    {
        return callingComponent != null && callingComponent.enabled &&
               entity != null && otherEntity != null &&
               entity.gameObject.activeSelf && otherEntity.gameObject.activeSelf;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as QueuedCollisionCallback);
    }

    public bool Equals(QueuedCollisionCallback other)
    {
        // ReferenceEquals avoids recursing into the overloaded == operator below.
        if (ReferenceEquals(other, null))
            return false;

        if (ReferenceEquals(this, other))
            return true;

        // The GetType check stops a subclass instance from equalling a base instance.
        if (GetType() != other.GetType())
            return false;

        // Delegate equality compares target and method list, so separately created delegates to
        // the same method on the same object count as equal.
        return entity == other.entity &&
               entityName == other.entityName &&
               entityId == other.entityId &&
               otherEntity == other.otherEntity &&
               otherEntityName == other.otherEntityName &&
               otherEntityId == other.otherEntityId &&
               callerName == other.callerName &&
               Callback == other.Callback;
    }

    public override int GetHashCode()
    {
        // Mixes the same eight fields as Equals, so equal records hash alike, and the arithmetic
        // wraps on overflow in the default unchecked context. With every field null the result is
        // 13 × 7^8 = 74,942,413.
        var hash = 13;
        hash = hash * 7 + (entity == null ? 0 : entity.GetHashCode());
        hash = hash * 7 + (entityName == null ? 0 : entityName.GetHashCode());
        hash = hash * 7 + (entityId == null ? 0 : entityId.GetHashCode());
        hash = hash * 7 + (otherEntity == null ? 0 : otherEntity.GetHashCode());
        hash = hash * 7 + (otherEntityName == null ? 0 : otherEntityName.GetHashCode());
        hash = hash * 7 + (otherEntityId == null ? 0 : otherEntityId.GetHashCode());
        hash = hash * 7 + (callerName == null ? 0 : callerName.GetHashCode());
        hash = hash * 7 + (Callback == null ? 0 : Callback.GetHashCode());
        return hash;
    }

    public static bool operator ==(QueuedCollisionCallback lhs, QueuedCollisionCallback rhs)
    {
        // A null left side equals only a null right side; otherwise Equals deals with a null right
        // side.
        if (ReferenceEquals(lhs, null))
            return ReferenceEquals(rhs, null);

        return lhs.Equals(rhs);
    }

    public static bool operator !=(QueuedCollisionCallback lhs, QueuedCollisionCallback rhs)
    {
        return !(lhs == rhs);
    }
}
