// Stand-in for spine-unity's Spine.Unity.SkeletonDataAsset, AtlasAssetBase and SpineAtlasAsset.
//
// There is no exported skeleton file to read: an asset's JSON (set by the prefab/asset loader through these
// serialized fields) lists what the game asks of a skeleton. All lists may be empty; a skeleton without
// animations says "Animation not found: <name>" to SetAnimation, as Spine does.
//   SkeletonDataAsset:
//     "atlasAssets": [ <reference to a SpineAtlasAsset>, ... ]
//     "bones":      [ { "name": "root", "x": 0, "y": 0, "scaleX": 1, "scaleY": 1 }, ... ]   the first is the root;
//                   x, y: the bone's setup position in skeleton space (WorldX/WorldY; bones are not animated)
//     "slots":      [ { "name": "head", "attachment": "head", "path": "king/head" }, ... ]   in draw order; the
//                   slot's setup attachment, a region attachment of the default skin ("path" defaults to it;
//                   "attachment" empty: the slot shows nothing)
//     "skins":      [ "queen", ... ]   the skins besides "default" (they hold no attachments)
//     "animations": [ { "name": "idle", "duration": 1.5, "events": [ { "name": "spawn_landing", "time": 0.4 } ] }, ... ]
//   SkeletonData.Hash is the asset's name.
//   SpineAtlasAsset:
//     "materials": [ <reference to a Material>, ... ]
//     "regions":   [ "king/head", ... ]   the atlas' region names (what AtlasAttachmentLoader finds)
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		[Serializable] public class BoneInfo { public string name; public float x, y, scaleX = 1, scaleY = 1; }
		[Serializable] public class SlotInfo { public string name, attachment, path; }
		[Serializable] public class EventInfo { public string name; public float time; }
		[Serializable] public class AnimationInfo { public string name; public float duration; public List<EventInfo> events; }

		public AtlasAssetBase[] atlasAssets;
		public List<BoneInfo> bones;
		public List<SlotInfo> slots;
		public List<string> skins;
		public List<AnimationInfo> animations;

		SkeletonData _skeletonData;

		public SkeletonData GetSkeletonData(bool quiet) => _skeletonData ?? (_skeletonData = ReadSkeletonData());

		SkeletonData ReadSkeletonData()
		{
			var data = new SkeletonData { Hash = name };
			foreach (var bone in bones ?? new List<BoneInfo>())
				data._bones.Add(new Bone { _name = bone.name, WorldX = bone.x, WorldY = bone.y, ScaleX = bone.scaleX, ScaleY = bone.scaleY });
			var defaultSkin = new Skin("default");
			data.DefaultSkin = defaultSkin;
			data.Skins.Add(defaultSkin);
			foreach (var slot in slots ?? new List<SlotInfo>())
			{
				var attachment = string.IsNullOrEmpty(slot.attachment) ? null : slot.attachment;
				data._slots.Add(new SlotData { Name = slot.name, AttachmentName = attachment });
				if (attachment != null)
				{
					var path = string.IsNullOrEmpty(slot.path) ? attachment : slot.path;
					defaultSkin.AddAttachment(data._slots.Count - 1, attachment, new RegionAttachment(attachment) { Path = path });
				}
			}
			foreach (var skin in skins ?? new List<string>())
				if (data.FindSkin(skin) == null)
					data.Skins.Add(new Skin(skin));
			var eventData = new Dictionary<string, EventData>();
			foreach (var info in animations ?? new List<AnimationInfo>())
			{
				var events = new List<Event>();
				foreach (var e in info.events ?? new List<EventInfo>())
				{
					if (!eventData.TryGetValue(e.name, out var ed))
						eventData[e.name] = ed = new EventData(e.name);
					events.Add(new Event { Time = e.time, Data = ed });
				}
				var animation = new Animation { Name = info.name, Duration = info.duration };
				if (events.Count > 0)
					animation.Timelines.Add(new EventTimeline { Events = events.OrderBy(e => e.Time).ToArray() });
				data.Animations.Add(animation);
			}
			return data;
		}
	}

	public abstract class AtlasAssetBase : ScriptableObject
	{
		public abstract Atlas GetAtlas();
	}

	public class SpineAtlasAsset : AtlasAssetBase
	{
		public Material[] materials;
		public List<string> regions;

		Atlas _atlas;

		public override Atlas GetAtlas() => _atlas ?? (_atlas = new Atlas(regions ?? new List<string>()));
	}
}
