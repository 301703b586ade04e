/*
 * Two AudioClip extensions that instantiate an audio prefab from Resources at the origin and load
 * the clip into its AudioSource without playing it. The sound-effect variant and the UI variant
 * differ only in which prefab they load.
 */
using UnityEngine;
using BravoNo;

public static class AudioHelperExtensions {

	public static AudioSource CreateSoundFXAudioSource (this AudioClip self) {
		GameObject soundFXTemplatePrefab = Resources.Load<GameObject>("Prefabs/Audio/SoundFX");
		GameObject soundFX = GameObject.Instantiate(soundFXTemplatePrefab, Vector3.zero, Quaternion.identity);
		AudioSource soundFXAudioSource = soundFX.GetComponent<AudioSource>();
		soundFXAudioSource.clip = self;
		return soundFXAudioSource;
	}

	public static AudioSource CreateUIFXAudioSource (this AudioClip self) {
		GameObject uifxTemplatePrefab = Resources.Load<GameObject>("Prefabs/Audio/UIFX");
		GameObject uifx = GameObject.Instantiate(uifxTemplatePrefab, Vector3.zero, Quaternion.identity);
		AudioSource uifxAudioSource = uifx.GetComponent<AudioSource>();
		uifxAudioSource.clip = self;
		return uifxAudioSource;
	}

}
