/*
 * Plays a list of clips in order on a required non-spatial AudioSource, moving to the next clip
 * once the current one stops. The volume it sets on the source is the base volume times a ducking
 * factor. Enabling the component restarts the list from the first playable clip. Update then polls
 * the source each frame to chain the tracks.
 */
using UnityEngine;
namespace ElraNix.Audio {
    [DisallowMultipleComponent, RequireComponent(typeof(AudioSource))]
    public sealed class BackgroundMusic:MonoBehaviour {
        [SerializeField] AudioClip[] tracks;
        [SerializeField, Range(0f,1f)] float volume=.6f;
        int trackIndex=-1;AudioSource source;bool started;float ducking=1f;
        public float Ducking=>ducking;
        public void SetDucking(float value){ducking=Mathf.Clamp01(value);if(source)source.volume=volume*ducking;}
        public float Volume=>volume;
        public void SetVolume(float value){volume=Mathf.Clamp01(value);if(source)source.volume=volume*ducking;}
        public int TrackIndex=>trackIndex;public AudioSource Source=>source;
        public void Configure(AudioClip[] playlist, float initialVolume){tracks=playlist;volume=Mathf.Clamp01(initialVolume);ApplySourceSettings();}
        void Awake()=>ApplySourceSettings();
        /// <summary>
        /// trackIndex is reset to -1 so the first PlayNext lands on index 0.
        /// </summary>
        void OnEnable(){ApplySourceSettings();trackIndex=-1;started=false;PlayNext();}
        void ApplySourceSettings(){if(!source)source=GetComponent<AudioSource>();source.playOnAwake=false;source.loop=false;source.spatialBlend=0f;source.volume=volume*ducking;source.priority=128;}
        /// <summary>
        /// Does nothing while the listener is paused, before any track has started, or while the
        /// clip is still loading, so a clip that has not begun yet is not skipped.
        /// </summary>
        void Update(){if(AudioListener.pause||!started||!source.clip)return;if(source.clip.loadState==AudioDataLoadState.Loading)return;if(!source.isPlaying)PlayNext();}
        /// <summary>
        /// Tries each slot at most once, wrapping with modulo and skipping null clips; e.g. with
        /// three tracks, index 2 and a null at 0, it plays index 1. If every slot is null, started
        /// stays false and Update stops polling.
        /// </summary>
        void PlayNext(){if(tracks==null||tracks.Length==0){started=false;return;}for(int attempt=0;attempt<tracks.Length;++attempt){trackIndex=(trackIndex+1)%tracks.Length;if(tracks[trackIndex]){source.clip=tracks[trackIndex];source.Play();started=true;return;}}started=false;}
        void OnDisable(){if(source)source.Stop();started=false;}
        /// <summary>
        /// Clamps the volume at edit time; the preview source gets the raw volume, without ducking.
        /// </summary>
        void OnValidate(){volume=Mathf.Clamp01(volume);AudioSource preview=GetComponent<AudioSource>();if(preview){preview.volume=volume;preview.playOnAwake=false;preview.loop=false;preview.spatialBlend=0f;}}
    }
}
