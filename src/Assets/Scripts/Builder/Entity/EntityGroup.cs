/*
 * Asset, creatable from the Builder editor menu, that stores a list of entity names.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Builder/Entity Group")]
public class EntityGroup : ScriptableObject
{
	public List<string> entityNames;
}
