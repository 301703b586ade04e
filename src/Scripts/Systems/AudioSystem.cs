/*
 * Mixes level entity sound effects into a small number of shared, non-spatial AudioSources whose
 * volume and pan follow the entities' positions relative to the main camera. Each looping clip
 * gets one source, shared by every entity playing it, and its level is refreshed on each synced
 * update. One-off clips are queued by clip and played on the next synced update, in batches of up
 * to six entities per new source; each batch source is destroyed when it finishes. The extension
 * methods route an entity's playback through its environment's system when there is one, and
 * otherwise create standalone sources.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BravoNo;

public class AudioSystem : MonoBehaviour, ISyncedUpdatableSystem {

    /// <summary>
    /// The most entities merged into one batched one-off source; for example, 14 entities queuing
    /// the same clip play through three sources of 6, 6 and 2.
    /// </summary>
    const int BATCHED_ONE_OFF_GROUP_SIZE = 6;

    public Transform listener;
    public Transform audioSources;

    /// <summary>
    /// One looping source per clip, shared by every entity currently playing that clip.
    /// </summary>
    private Dictionary<AudioClip, EntityAudioSource> _entityAudioSourceByAudioClip   = new Dictionary<AudioClip, EntityAudioSource>();
    /// <summary>
    /// Reverse index from each entity to the shared looping sources it contributes to, used when
    /// releasing them.
    /// </summary>
    private Dictionary<LevelEntity, List<EntityAudioSource>> _entityAudioSourcesByEntity = new Dictionary<LevelEntity, List<EntityAudioSource>>();
    /// <summary>
    /// One-off requests gathered since the last synced update; a set, so an entity that queues the
    /// same clip twice counts once.
    /// </summary>
    private Dictionary<AudioClip, HashSet<LevelEntity>> _entitiesByQueuedOneOffClip = new Dictionary<AudioClip, HashSet<LevelEntity>>();

    private UnityEngine.Audio.AudioMixerGroup _soundFxGroup;
    private float _maxDistanceForVolume;
    private float _maxXDiffForPan;

    void Start() {
        _soundFxGroup            = AudioHelper.MasterMixer.FindMatchingGroups("Sound FX")[0];
        int            ppu       = Camera.main.GetComponent<KRCamera>().assetsPPU;
        
        // Volume reaches zero at 1.1 times the half-screen diagonal in world units. For example, a
        // 1920x1080 screen at 100 PPU gives sqrt(960²+540²) ≈ 1101.5 px, times 1.1 ≈ 1211.6,
        // divided by 100 ≈ 12.1 units.
        _maxDistanceForVolume   = Mathf.Sqrt( Mathf.Pow((Screen.width / 2), 2) + Mathf.Pow((Screen.height / 2), 2) ) * 1.1f / ppu;
        // Uses integer division throughout, e.g. 1920 / 2 / 100 gives 9 units.
        _maxXDiffForPan         = Screen.width / 2 / ppu;
        // Always replaced by the main camera's transform, overriding any value set in the
        // inspector.
        listener                = Camera.main.transform;
    }

    #region ISyncedUpdatableSystem

    void ISyncedUpdatableSystem.ResetSystem() {
        // Stops pending RemoveOnComplete routines before the sources they wait on are destroyed
        // below.
        StopAllCoroutines();
        foreach(var child in audioSources.transform.Children()) Destroy(child);
        foreach(var audioSource in audioSources.GetComponents<AudioSource>()) Destroy(audioSource);
        _entityAudioSourceByAudioClip.Clear();
        _entityAudioSourcesByEntity.Clear();
        _entitiesByQueuedOneOffClip.Clear();
    }

    void ISyncedUpdatableSystem.SyncedUpdate() {        
        // Looping sources are re-leveled every update so that they follow their moving entities.
        foreach(var kvp in _entityAudioSourceByAudioClip) {
            EntityAudioSource        entityAudioSource      = kvp.Value;
            AudioSourceData  sourceData             = AudioSourceDataForEntities(entityAudioSource.entities);
            entityAudioSource.audioSource.volume    = sourceData.volume;
            entityAudioSource.audioSource.panStereo = sourceData.pan;
        }

        foreach(var kvp in _entitiesByQueuedOneOffClip) {
            AudioClip               audioClip = kvp.Key;
            List<LevelEntity>   entities  = kvp.Value.ToList();
            // Each batch gets a new 2D source whose volume sums its entities' contributions and
            // whose pan follows the nearest entity in the batch.
            for(int i = 0; i < entities.Count; i += BATCHED_ONE_OFF_GROUP_SIZE) {
                IEnumerable<LevelEntity> entitiesToQueue    = entities.Skip(i).Take(BATCHED_ONE_OFF_GROUP_SIZE);
                AudioSource batchedAudioSource              = audioClip.CreateSoundFXAudioSource();
                if(Application.isEditor) batchedAudioSource.gameObject.name    = audioClip.name.Bracketed();
                batchedAudioSource.gameObject.transform.parent = audioSources;
                batchedAudioSource.spatialBlend                = 0;
                AudioSourceData  sourceData                    = AudioSourceDataForEntities(entitiesToQueue);
                batchedAudioSource.volume                      = sourceData.volume;
                batchedAudioSource.panStereo                   = sourceData.pan;
                batchedAudioSource.Play();
                // Passing no entity means the finished source is just destroyed, because it sits
                // under audioSources.
                RemoveOnComplete(batchedAudioSource, null);
            }
        }

        // Cleared after playback so that each queued request sounds exactly once.
        _entitiesByQueuedOneOffClip.Clear();
    }

    private struct AudioSourceData {
        public float volume;
        public float pan;
    }

    /// <summary>
    /// Volume adds up every entity's distance-based volume and clamps the total to 1, so two
    /// entities at 0.4 and 0.7 give 1.0; pan depends only on the nearest entity.
    /// </summary>
    private AudioSourceData AudioSourceDataForEntities(IEnumerable<LevelEntity> entities) {
        Vector2    averagePosition   = Vector2.zero;
        float      totalVolume       = 0.0f;
        
        float      nearestDistance   = Mathf.Infinity;
        LevelEntity nearestEntity     = null;

        foreach(LevelEntity entity in entities) {
            Vector2  entityPosition     = entity.WorldCenter();
            float    distance           = Vector2.Distance(entityPosition, listener.position);
            if(distance < nearestDistance) {
                nearestDistance = distance;
                nearestEntity   = entity;
            }
            totalVolume     += VolumeAtPosition(entityPosition);
        }

        return new AudioSourceData {
            volume  = Mathf.Clamp(totalVolume, 0.0f, 1.0f),
            pan     = PanAtPosition(nearestEntity.WorldCenter())
        };
    }

    #endregion

    /// <summary>
    /// Detaches the entity from its shared source; the source is unmapped and destroyed only when
    /// its last entity leaves. A source parented under audioSources has its GameObject destroyed in
    /// every case.
    /// </summary>
    public void RemoveEntityAudioSource(LevelEntity entity, UnityEngine.AudioSource audioSource) {
        if(this._entityAudioSourcesByEntity.ContainsKey(entity)) {
            var entityAudioSources = this._entityAudioSourcesByEntity[entity];
            // Iterates over a copy because matching entries are removed from the list inside the
            // loop.
            foreach(var entityAudioSource in entityAudioSources.ToArray()) {
                if(entityAudioSource.audioSource == audioSource) {
                    entityAudioSource.entities.Remove(entity);
                    if(entityAudioSource.entities.IsEmpty()) {
                        this._entityAudioSourceByAudioClip.Remove(entityAudioSource.audioSource.clip);
                        GameObject.Destroy(entityAudioSource.audioSource);
                    }
                    entityAudioSources.Remove(entityAudioSource);
                }
            }
            if(entityAudioSources.IsEmpty()) {
                this._entityAudioSourcesByEntity.Remove(entity);
            }
        }
        if(audioSource.transform.parent == this.audioSources) Destroy(audioSource.gameObject);  
    }

    /// <summary>
    /// The clip's looping source starts on its first use. Later entities join the source that is
    /// already playing, so they all share one playback position.
    /// </summary>
    public EntityAudioSource AddLoopingClip(LevelEntity entity, AudioClip clip) {
        this.Log("AddLoopingClip: " + entity.Description + " - " + clip.name); 
        if(!this._entityAudioSourceByAudioClip.ContainsKey(clip)) {
            AudioSource audioSource = AddAudioSource(clip);
            audioSource.loop        = true;
            audioSource.Play();            
            this._entityAudioSourceByAudioClip[clip] = new EntityAudioSource {
                entities    = new HashSet<LevelEntity>(),
                audioSource = audioSource
            };
        }
        EntityAudioSource entityAudioSource = this._entityAudioSourceByAudioClip[clip];
        entityAudioSource.entities.Add(entity);

        if(this._entityAudioSourcesByEntity.ContainsKey(entity)) {
            this._entityAudioSourcesByEntity[entity].Add(entityAudioSource);
        } else {
            this._entityAudioSourcesByEntity[entity] = new List<EntityAudioSource>{ entityAudioSource };
        }
        
        return entityAudioSource;
    }

    /// <summary>
    /// Queued clips play on the next synced update, not immediately.
    /// </summary>
    public void QueueOneOffClip(LevelEntity entity, AudioClip clip) {
        if(this._entitiesByQueuedOneOffClip.ContainsKey(clip)) {
            this._entitiesByQueuedOneOffClip[clip].Add(entity);
        } else {
            this._entitiesByQueuedOneOffClip[clip] = new HashSet<LevelEntity>{ entity };
        }
    }

    #region Remove On Complete

    private void RemoveOnComplete(AudioSource audioSource, LevelEntity entity) {
        StartCoroutine(RemoveOnCompleteRoutine(audioSource, entity));
    }

    /// <summary>
    /// Waits until the source stops playing or is destroyed. It then detaches the source through
    /// the entity's environment, or destroys its GameObject if it sits under audioSources.
    /// </summary>
    IEnumerator RemoveOnCompleteRoutine(AudioSource audioSource, LevelEntity entity) {
        yield return new WaitWhile(delegate() {
            return (audioSource != null && audioSource.gameObject != null && audioSource.isPlaying);
        });
        if(entity?.environment != null) {
            entity.environment.audioSystem.RemoveEntityAudioSource(entity, audioSource);
        } else if(audioSource.transform.parent == this.audioSources) {
            Destroy(audioSource.gameObject);             
        }
    }

    #endregion

    /// <summary>
    /// Adds the source as a component on the audioSources object itself, whereas batched sources
    /// get their own child GameObject. spatialBlend 0 makes the source 2D, so only this system sets
    /// its volume and pan.
    /// </summary>
    private AudioSource AddAudioSource(AudioClip clip) {
        var audioSource                 = this.audioSources.gameObject.AddComponent<UnityEngine.AudioSource>();
        audioSource.clip                = clip;
        audioSource.spatialBlend        = 0.0f;
        audioSource.outputAudioMixerGroup = _soundFxGroup;
        return audioSource;
    }
    
    public float VolumeAtPosition(Vector2 position) {
        float   distance    = Vector2.Distance(position, listener.position);
        return VolumeAtDistance(distance);
    }

    private float VolumeAtDistance(float distance) {
        // Linear falloff: 1 at the listener, 0.5 at half of _maxDistanceForVolume, and 0 at or
        // beyond it.
        return Mathf.Clamp( (_maxDistanceForVolume - distance) / _maxDistanceForVolume, 0.0f, 1.0f);
    }

    public float PanAtPosition(Vector2 position) {
        float   diffX      = position.x - listener.position.x;
        // With a _maxXDiffForPan of 9, a source 4.5 units to the right pans to 0.5, and anything
        // beyond 7.2 units is clamped at 0.8.
        return Mathf.Clamp(diffX / _maxXDiffForPan, -0.8f, 0.8f);
    }

}

public static class AudioSystemExtensions {

    /// <summary>
    /// Does nothing for an empty array; otherwise plays one randomly chosen clip.
    /// </summary>
    public static void PlayRandomOneOffSoundEffect(this LevelEntity self, AudioClip[] audioClips) {
        if(audioClips.Length == 0) return;
        AudioClip        audioClip = audioClips.RandomObject();
        self.PlayOneOffSoundEffect(audioClip);
    }

    /// <summary>
    /// Without an environment, the clip plays at once on its own source, which is handed to
    /// AudioHelper for cleanup when it exists; with an environment, the clip is queued for
    /// batching.
    /// </summary>
    public static void PlayOneOffSoundEffect(this LevelEntity self, AudioClip audioClip) {
        if(self.environment == null) {
            AudioSource audioSource = self.CreateSoundFXAudioSource(audioClip);
            audioSource.Play();
            AudioHelper.Instance?.RemoveOnComplete(audioSource, null);            
        } else {
            self.environment.audioSystem.QueueOneOffClip(self, audioClip);
        }
    }

    /// <summary>
    /// With an environment, this returns the shared looping source, so stopping it directly would
    /// silence every entity sharing the clip; RemoveAudioSource detaches a single entity.
    /// </summary>
    public static AudioSource PlayLoopingSoundEffect(this LevelEntity self, AudioClip audioClip) {
        if(self.environment != null) {
            return self.environment.audioSystem.AddLoopingClip(self, audioClip).audioSource;
        }
        AudioSource audioSource = self.CreateSoundFXAudioSource(audioClip);
        audioSource.loop        = true;
        audioSource.Play();            
        return audioSource;
    }

    public static AudioSource CreateSoundFXAudioSource(this LevelEntity self, AudioClip audioClip) {
        AudioSource audioSource = audioClip.CreateSoundFXAudioSource();
        GameObject  gameObject  = audioSource.gameObject;

        if(Application.isEditor) gameObject.name = self.tileObject.ShortId.Bracketed() + self.entityName.Bracketed() + audioClip.name.Bracketed();
        // Parenting under audioSources lets ResetSystem and RemoveEntityAudioSource destroy the
        // GameObject later.
        if(self.environment != null) gameObject.transform.parent = self.environment.audioSystem.audioSources;

        return audioSource;
    }

    /// <summary>
    /// Mirrors the play methods: sources managed by an environment are detached through its system,
    /// and all others go to AudioHelper.
    /// </summary>
    public static void RemoveAudioSource(this LevelEntity self, AudioSource audioSource) {
        if(self.environment != null) {
            self.environment.audioSystem.RemoveEntityAudioSource(self, audioSource);
        } else {
            AudioHelper.Instance?.RemoveAudioSource(audioSource);
        }
    }
}
