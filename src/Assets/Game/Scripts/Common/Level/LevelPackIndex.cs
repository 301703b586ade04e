/*
 * Lists a pack's level indexes and gold count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class LevelPackIndex
{
	public string id;
	public string name;
	public List<LevelIndex> levelIndexes;
	public int goldCount;
	
	private List<string> _levelIds;
	public List<string> levelIds
	{
		get
		{
			if (_levelIds == null)
			{
				// Built on first read and cached, so later changes to levelIndexes are not
				// reflected.
				_levelIds = levelIndexes.Select(li => li.id).ToList();
			}

			return _levelIds;
		}
	}
}
