/*
 * A serialized group of ground object ids with one shared movement. Equality needs the same id,
 * the same ids in the same order, and a movement equal by value through PositionalMovement's
 * operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BravoNo;

// Ground objects linked to move together with one positional movement.
[Serializable]
public class LinkedGroundGroup
{
	public string id;
	public List<string> groundObjectIds = new List<string>();
	public PositionalMovement positionalMovement;

	public LinkedGroundGroup() { }

	public LinkedGroundGroup(string id, IEnumerable<string> groundObjectIds, PositionalMovement positionalMovement)
	{
		this.id = id;
		// ToList makes a new list, so later changes to the caller's sequence don't reach the
		// group, and Clone gets a list of its own along with a cloned movement.
		this.groundObjectIds = groundObjectIds.ToList();
		this.positionalMovement = positionalMovement;
	}

	[JsonIgnore]
	public string Description => $"{id} {string.Join(",", groundObjectIds).Bracketed()} {positionalMovement?.Description}";

	public LinkedGroundGroup Clone()
	{
		return new LinkedGroundGroup(id, groundObjectIds, positionalMovement?.Clone());
	}

	public override bool Equals(object obj)
	{
		var other = obj as LinkedGroundGroup;
		return other != null && id == other.id && groundObjectIds.SequenceEqual(other.groundObjectIds) && positionalMovement == other.positionalMovement;
	}

	public override int GetHashCode()
	{
		int hash = 13;
		hash = hash * 7 + (id == null ? 0 : id.GetHashCode());
		hash = hash * 7 + groundObjectIds.GetSequenceHashCode();
		hash = hash * 7 + (positionalMovement == null ? 0 : positionalMovement.GetHashCode());
		return hash;
	}
}
