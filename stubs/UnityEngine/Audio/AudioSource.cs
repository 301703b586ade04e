// Stand-in for Unity's AudioSource, AudioClip, UnityEngine.Audio.AudioMixer and AudioMixerGroup (nothing is heard):
// a source plays for its clip's length in unscaled time (a placeholder clip is 0 s long).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip _clip;
		[SerializeField] AudioMixerGroup _outputAudioMixerGroup;
		[SerializeField] bool _mute, _loop;
		[SerializeField] float _volume = 1f, _panStereo, _spatialBlend;
		[NonSerialized] bool _playing;
		[NonSerialized] double _playStart;

		public AudioClip clip { get => _clip; set => _clip = value; }
		public AudioMixerGroup outputAudioMixerGroup { get => _outputAudioMixerGroup; set => _outputAudioMixerGroup = value; }
		public bool mute { get => _mute; set => _mute = value; }
		public bool loop { get => _loop; set => _loop = value; }
		public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
		public float panStereo { get => _panStereo; set => _panStereo = Mathf.Clamp(value, -1f, 1f); }
		public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }

		public bool isPlaying => _playing && _clip != null && isActiveAndEnabled
			&& (_loop || Time.s_unscaledTime < _playStart + _clip.length);

		public void Play()
		{
			_playing = true;
			_playStart = Time.s_unscaledTime;
		}
	}

	public sealed class AudioClip : Object
	{
		[SerializeField] internal float _length;

		internal AudioClip() { }

		public float length => _length;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		[SerializeField] List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
		[NonSerialized] Dictionary<string, float> _values = new Dictionary<string, float>();

		internal AudioMixer() { }

		/// <summary>
		/// Any name is stored here and the call gives true, unlike Unity, which returns false for a
		/// name that is not an exposed parameter of the mixer.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			_values[name] = value;
			return true;
		}

		/// <summary>
		/// Only names set earlier through SetFloat are found in this stub; Unity reads the current
		/// value of any exposed parameter.
		/// </summary>
		public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);

		// Groups whose path contains the sub path.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			var found = new List<AudioMixerGroup>();
			foreach (var g in _groups)
				if (string.IsNullOrEmpty(subPath) || g._path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
					found.Add(g);
			return found.ToArray();
		}
	}

	public class AudioMixerGroup : Object
	{
		[SerializeField] internal AudioMixer _audioMixer;
		[SerializeField] internal string _path = "";

		internal AudioMixerGroup() { }
	}
}
