/*
 * Pairs a set of level entities with one AudioSource and gives the pair value equality, so equal
 * pairs match in hashed collections and with ==.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoNo;
using UnityEngine;

public class EntityAudioSource
{
    public HashSet<LevelEntity> entities;
    public AudioSource audioSource;

    public override bool Equals(object obj)
    {
        return Equals(obj as EntityAudioSource);
    }

    public bool Equals(EntityAudioSource other)
    {
        if (object.ReferenceEquals(other, null))
        {
            return false;
        }
 
        if (object.ReferenceEquals(this, other))
        {
            return true;
        }
 
        if (GetType() != other.GetType())
        {
            return false;
        }
        // Entity sets are compared element by element in enumeration order, not as sets, along
        // with the AudioSource.
        return entities.SequenceEqual(other.entities) && audioSource == other.audioSource;
    }

    public override int GetHashCode()
    {
        unchecked 
        {
            int hash = 13;
            // An empty set adds 0 to the hash, as does a null AudioSource on the next line.
            hash = hash * 7 + (entities.IsEmpty() ? 0 : entities.GetSequenceHashCode());
            hash = hash * 7 + (audioSource == null ? 0 : audioSource.GetHashCode());
            return hash;
        }
    }

    public static bool operator ==(EntityAudioSource lhs, EntityAudioSource rhs)
    {
        // Reference checks avoid calling == recursively; two nulls are equal, and a null never
        // equals a non-null.
        if (object.ReferenceEquals(lhs, null))
        {
            if (object.ReferenceEquals(rhs, null))
            {
                return true;
            }
            return false;
        }
        return lhs.Equals(rhs);
    }

    public static bool operator !=(EntityAudioSource lhs, EntityAudioSource rhs)
    {
        return !(lhs == rhs);
    }
    
}
