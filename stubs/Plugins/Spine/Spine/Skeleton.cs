// Stand-in for spine-csharp's skeleton model: Skeleton, SkeletonData, Bone, Slot, SlotData, Skin, attachments,
// Animation with its timelines, Event, EventData, ExposedList, Atlas and AtlasAttachmentLoader. Bones hold their
// setup pose (nothing is posed or drawn); animations carry their duration and events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items = new T[4];
		public int Count;

		internal void Add(T item)
		{
			if (Count == Items.Length)
				Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}

		internal void Clear()
		{
			Array.Clear(Items, 0, Items.Length);
			Count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class SkeletonData
	{
		internal readonly ExposedList<Bone> _bones = new ExposedList<Bone>();
		internal readonly ExposedList<SlotData> _slots = new ExposedList<SlotData>();

		public string Hash { get; internal set; }
		public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
		public Skin DefaultSkin { get; internal set; }
		public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

		public Animation FindAnimation(string animationName)
		{
			foreach (var animation in Animations)
				if (animation.Name == animationName)
					return animation;
			return null;
		}

		public int FindBoneIndex(string boneName)
		{
			for (int i = 0; i < _bones.Count; i++)
				if (_bones.Items[i]._name == boneName)
					return i;
			return -1;
		}

		internal Skin FindSkin(string skinName)
		{
			foreach (var skin in Skins)
				if (skin.Name == skinName)
					return skin;
			return null;
		}
	}

	public class Skeleton
	{
		internal Skeleton(SkeletonData data)
		{
			Data = data;
			foreach (var slotData in data._slots)
				Slots.Add(new Slot(slotData));
			SetSlotsToSetupPose();
		}

		public SkeletonData Data { get; }
		public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
		public Skin Skin { get; private set; }
		public Bone RootBone => Data._bones.Count == 0 ? null : Data._bones.Items[0];
		public float R { get; set; } = 1;
		public float G { get; set; } = 1;
		public float B { get; set; } = 1;
		public float A { get; set; } = 1;

		public Bone FindBone(string boneName)
		{
			int index = Data.FindBoneIndex(boneName);
			return index < 0 ? null : Data._bones.Items[index];
		}

		public int FindSlotIndex(string slotName)
		{
			for (int i = 0; i < Slots.Count; i++)
				if (Slots.Items[i].Data.Name == slotName)
					return i;
			return -1;
		}

		// From the current skin, else from the data's default skin.
		public Attachment GetAttachment(int slotIndex, string attachmentName)
		{
			if (attachmentName == null)
				throw new ArgumentNullException("attachmentName", "attachmentName cannot be null.");
			var attachment = Skin?.GetAttachment(slotIndex, attachmentName);
			return attachment ?? Data.DefaultSkin?.GetAttachment(slotIndex, attachmentName);
		}

		public void SetSkin(string skinName)
		{
			var skin = Data.FindSkin(skinName);
			if (skin == null)
				throw new ArgumentException("Skin not found: " + skinName, "skinName");
			SetSkin(skin);
		}

		// With a previous skin, swaps the attachments it had shown; else shows the new skin's setup attachments.
		public void SetSkin(Skin newSkin)
		{
			if (newSkin != null)
			{
				if (Skin != null)
					newSkin.AttachAll(this, Skin);
				else
					for (int i = 0; i < Slots.Count; i++)
					{
						var name = Slots.Items[i].Data.AttachmentName;
						var attachment = name == null ? null : newSkin.GetAttachment(i, name);
						if (attachment != null)
							Slots.Items[i].Attachment = attachment;
					}
			}
			Skin = newSkin;
		}

		// Bones never leave their setup pose here, so this resets the slots.
		public void SetToSetupPose() => SetSlotsToSetupPose();

		public void SetSlotsToSetupPose()
		{
			for (int i = 0; i < Slots.Count; i++)
			{
				var name = Slots.Items[i].Data.AttachmentName;
				Slots.Items[i].Attachment = name == null ? null : GetAttachment(i, name);
			}
		}
	}

	// A bone in its setup pose, shared by the skeletons of one SkeletonData (bones are not animated here).
	public class Bone
	{
		internal string _name;

		public float WorldX { get; internal set; }
		public float WorldY { get; internal set; }
		public float ScaleX { get; internal set; }
		public float ScaleY { get; internal set; }
	}

	public class SlotData
	{
		public string Name { get; internal set; }
		public string AttachmentName { get; internal set; }
	}

	public class Slot
	{
		internal Slot(SlotData data) => Data = data;

		public SlotData Data { get; }
		public Attachment Attachment { get; set; }
	}

	public class Skin
	{
		readonly Dictionary<(int slot, string name), Attachment> _attachments = new Dictionary<(int, string), Attachment>();

		public Skin(string name) => Name = name;

		public string Name { get; }

		public void AddAttachment(int slotIndex, string name, Attachment attachment)
		{
			_attachments[(slotIndex, name)] = attachment;
		}

		internal Attachment GetAttachment(int slotIndex, string name)
		{
			_attachments.TryGetValue((slotIndex, name), out var attachment);
			return attachment;
		}

		public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
		{
			foreach (var pair in _attachments)
				if (pair.Key.slot == slotIndex)
					attachments.Add(pair.Value);
		}

		// Where a slot shows an attachment of the old skin, shows this skin's attachment of that name, if any.
		internal void AttachAll(Skeleton skeleton, Skin oldSkin)
		{
			foreach (var pair in oldSkin._attachments)
			{
				var slot = skeleton.Slots.Items[pair.Key.slot];
				if (slot.Attachment == pair.Value && GetAttachment(pair.Key.slot, pair.Key.name) is Attachment attachment)
					slot.Attachment = attachment;
			}
		}

		public override string ToString() => Name;
	}

	public abstract class Attachment
	{
		internal Attachment(string name) => Name = name;

		public string Name { get; }
	}

	public class RegionAttachment : Attachment
	{
		internal RegionAttachment(string name) : base(name) { }

		public string Path { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float Width { get; set; }
		public float Height { get; set; }

		// Spine computes the quad's vertex offsets here; nothing is drawn, so there is nothing to compute.
		public void UpdateOffset() { }
	}

	public class Animation
	{
		public string Name { get; internal set; }
		public ExposedList<Timeline> Timelines { get; } = new ExposedList<Timeline>();
		public float Duration { get; internal set; }
	}

	public interface Timeline { }

	// Bone keys ((time, x, y) frames). The stand-in's skeleton data has no bone keys: animations never hold these.
	public abstract class CurveTimeline : Timeline
	{
		public int FrameCount { get; internal set; }
	}

	public class TranslateTimeline : CurveTimeline
	{
		public int BoneIndex { get; internal set; }
		public float[] Frames { get; internal set; }
	}

	public class ScaleTimeline : TranslateTimeline { }

	// Its events are sorted by time.
	public class EventTimeline : Timeline
	{
		public Event[] Events { get; internal set; }

		// Adds the events keyed after lastTime up to time; a wrapped loop (lastTime > time) also fires the tail.
		internal void Fire(float lastTime, float time, List<Event> fired)
		{
			if (lastTime > time)
			{
				Fire(lastTime, int.MaxValue, fired);
				lastTime = -1f;
			}
			foreach (var e in Events)
				if (e.Time > lastTime && e.Time <= time)
					fired.Add(e);
		}
	}

	public class EventData
	{
		internal EventData(string name) => Name = name;

		public string Name { get; }
	}

	public class Event
	{
		public EventData Data { get; internal set; }
		public float Time { get; internal set; }
	}

	// An atlas is known by its regions' names (nothing is drawn, so there are no pages or UVs).
	public class Atlas
	{
		internal readonly HashSet<string> _regions;

		internal Atlas(IEnumerable<string> regionNames) => _regions = new HashSet<string>(regionNames);
	}

	public class AtlasAttachmentLoader
	{
		readonly Atlas[] _atlases;

		public AtlasAttachmentLoader(params Atlas[] atlasArray) => _atlases = atlasArray;

		public RegionAttachment NewRegionAttachment(Skin skin, string name, string path)
		{
			if (!Array.Exists(_atlases, atlas => atlas._regions.Contains(path)))
				throw new ArgumentException(string.Format("Region not found in atlas: {0} (region attachment: {1})", path, name));
			return new RegionAttachment(name);
		}
	}
}
