/*
 * Serializable bundle of levels with an id, a name and a completion flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class LevelPack
{
	public string id;
	public string name;
	public List<Level> levels;
	public bool isComplete;
}
