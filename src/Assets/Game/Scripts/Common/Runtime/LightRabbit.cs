/*
 * Builds one LightRabbit per rabbit skin found among the Spine atlas assets under Resources. It
 * skips the listed skin names, removes duplicates and sorts names ordinally, so the order does not
 * depend on load order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Spine.Unity;
using UnityEngine;

[Serializable]
public class LightRabbit
{
	public string id;
	public string productId;
	public string skinName;
	public int variation;

	private static List<string> IgnoredSkinNames = new List<string>
	{
		"ice", "fire", "poison", "charm"
	};

	public static List<LightRabbit> RabbitsForAvailableAssets()
	{
		List<LightRabbit> rabbits = new List<LightRabbit>();
		SpineAtlasAsset[] spineAtlasAssets = Resources.LoadAll<SpineAtlasAsset>("Spine/");

		HashSet<string> uniqueSkinNames = new HashSet<string>();
		foreach (var atlasAsset in spineAtlasAssets)
		{
			// we're interested in rabbits only
			if (!atlasAsset.name.Contains("rabbit"))
			{
				continue;
			}
			
			// ex. Spine/rabbit_dog_atlas
			var values = atlasAsset.name.Split('_');
			// The skin is the second underscore-separated part, so rabbit_dog_atlas yields dog;
			// the name needs at least one underscore.
			string skinName = values[1];

			if (!IgnoredSkinNames.Contains(skinName))
			{
				uniqueSkinNames.Add(skinName);
			}
		}
		
		List<string> skinNames = uniqueSkinNames.ToList();
		
		skinNames.Sort(StringComparer.Ordinal);

		foreach (string skinName in skinNames)
		{
			// Only skinName is set.
			rabbits.Add(new LightRabbit{skinName = skinName});
		}

		return rabbits;
	}
}
