/*
 * Keeps one persistent audio object that plays background music and short-lived UI sound effects.
 * The first instance becomes the shared Instance and survives scene loads. After every scene
 * transition it picks the music: a random clip for the level's theme in community gameplay scenes
 * that have theme clips, and otherwise the clip the background source started with. Asking for the
 * clip that is already loaded leaves playback running, so music carries across scenes. Each UI
 * effect gets its own source object, which is destroyed once it stops playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using BravoNo;

public class AudioHelper : MonoBehaviour {
	public static AudioHelper Instance;

	public static AudioMixer MasterMixer {
		get {
			return Instance.masterMixer;
		}
	}

	public AudioMixer masterMixer;

	public AudioSource backgroundAudioSource;

	public AudioClip[] forestThemeBackgroundClips;

	AudioClip _defaultBackgroundAudioMusic;
	/// <summary>
	/// Only Forest is filled in Awake, so any other theme falls back to the default clip.
	/// </summary>
	Dictionary<Level.Theme, AudioClip[]> _backgroundAudioByTheme = new Dictionary<Level.Theme, AudioClip[]>();

	void Awake () {
		// A second copy removes itself at once, so only the first instance plays music and listens
		// for transitions.
		if (AudioHelper.Instance != null) {
			DestroyImmediate(gameObject);
			return;
		}

		AudioHelper.Instance = this;

		DontDestroyOnLoad(gameObject);
		// Captured before any switch, so the clip first assigned on the source can always be
		// restored.
		_defaultBackgroundAudioMusic = backgroundAudioSource.clip;
		_backgroundAudioByTheme[Level.Theme.Forest] = forestThemeBackgroundClips;
		SceneTransitioner.OnSceneDidTransition += PlayDefaultBackgroundMusicIfNeeded;
	}

	void OnDestroy () {
		// This check keeps a duplicate that was destroyed in Awake from clearing the live
		// instance.
		if (this == AudioHelper.Instance) {
			AudioHelper.Instance = null;
		}
	}

	void PlayDefaultBackgroundMusicIfNeeded (Scene oldScene, Scene newScene) {
		GameplayScene gameplayScene = FindObjectOfType<GameplayScene>();
		if (gameplayScene != null && !_backgroundAudioByTheme.IsEmpty()) {
			// Matches CommunityPlayScene and any subclass of it; other gameplay scenes get the
			// default music.
			if (gameplayScene.GetType() == typeof(CommunityPlayScene) || gameplayScene.GetType().IsSubclassOf(typeof(CommunityPlayScene))) {
				Level level = gameplayScene.level;
				AudioClip[] themeBackgroundClips;
				if (_backgroundAudioByTheme.TryGetValue(level.Theme_, out themeBackgroundClips)) {
					PlayBackgroundMusic(themeBackgroundClips.RandomObject());
				} else {
					PlayDefaultBackgroundMusic();
				}
			} else {
				PlayDefaultBackgroundMusic();
			}
		} else {
			PlayDefaultBackgroundMusic();
		}
	}

	public AudioSource PlayBackgroundMusic (AudioClip audioClip) {
		// When the clip is the same, playback is not restarted, so the music plays on without a
		// break.
		if (audioClip == backgroundAudioSource.clip) {
			return backgroundAudioSource;
		}

		backgroundAudioSource.clip = audioClip;
		backgroundAudioSource.Play();

		return backgroundAudioSource;
	}

	public AudioSource PlayDefaultBackgroundMusic () {
		return PlayBackgroundMusic(_defaultBackgroundAudioMusic);
	}

	public AudioSource PlayUISoundEffect(AudioClip audioClip, Action Completion = null) {
		AudioSource audioSource = audioClip.CreateUIFXAudioSource();
		// Parenting the effect under this persistent object keeps it alive through a scene load.
		audioSource.gameObject.transform.SetParent(transform);
		audioSource.Play();
		RemoveOnComplete(audioSource, Completion);
		return audioSource;
	}

	public void RemoveOnComplete (AudioSource audioSource, Action Completion = null) {
		StartCoroutine(RemoveOnCompleteRoutine(audioSource, Completion));
	}

	IEnumerator RemoveOnCompleteRoutine (AudioSource audioSource, Action Completion) {
		// Stops waiting once the clip ends, or once the source or its object has been destroyed
		// elsewhere.
		yield return new WaitWhile(() => (audioSource != null && audioSource.gameObject != null) && audioSource.isPlaying);
		RemoveAudioSource(audioSource);
		Completion?.Invoke();
	}

	public void RemoveAudioSource (AudioSource audioSource) {
		if ((audioSource != null) && (audioSource.gameObject != null)) {
			Destroy(audioSource.gameObject);
		}
	}
}
