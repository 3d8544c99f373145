// Stand-in for MoreMountains.Tools.MMSoundManager (MoreMountains Tools): plays sounds on AudioSources it creates,
// and keeps each track's volume and on/off state in its settings (no mixer: track volumes are held, not applied to
// the sources). Fades are plain: the final volume is set at once.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class MMSoundManager : MMPersistentSingleton<MMSoundManager>, MMEventListener<MMSfxEvent>
    {
        public enum MMSoundManagerTracks { Sfx, Music, UI, Master, Other }

        [Tooltip("the settings of the tracks")]
        public MMSoundManagerSettingsSO settingsSo;

        protected override void Awake()
        {
            base.Awake();
            if (settingsSo == null)
            {
                settingsSo = ScriptableObject.CreateInstance<MMSoundManagerSettingsSO>();
            }
        }

        /// <summary>Plays the clip on a new AudioSource with the given options and returns it.</summary>
        public virtual AudioSource PlaySound(AudioClip audioClip, MMSoundManagerPlayOptions options)
        {
            if (audioClip == null)
            {
                return null;
            }
            GameObject host = new GameObject("MMAudioSourcePool_" + audioClip.name);
            host.transform.SetParent(transform);
            AudioSource source = host.AddComponent<AudioSource>();
            source.clip = audioClip;
            source.volume = options.Volume;
            source.pitch = options.Pitch;
            source.loop = options.Loop;
            source.Play();
            return source;
        }

        /// <summary>Stops the source and removes its object.</summary>
        public virtual void FreeSound(AudioSource source)
        {
            if (source == null)
            {
                return;
            }
            source.Stop();
            Destroy(source.gameObject);
        }

        /// <summary>Fades the source's volume from initialVolume to finalVolume; here the final volume is set at
        /// once, and the source is freed when freeAfterFade.</summary>
        public virtual void FadeSound(AudioSource source, float duration, float initialVolume, float finalVolume, MMTweenType tweenType, bool freeAfterFade = false)
        {
            if (source == null)
            {
                return;
            }
            source.volume = finalVolume;
            if (freeAfterFade)
            {
                FreeSound(source);
            }
        }

        /// <summary>Sets a track's volume (not below 0).</summary>
        public virtual void SetTrackVolume(MMSoundManagerTracks track, float volume)
        {
            volume = Mathf.Max(0f, volume);
            MMSoundManagerSettings settings = settingsSo.Settings;
            switch (track)
            {
                case MMSoundManagerTracks.Master:
                    settings.MasterVolume = volume;
                    break;
                case MMSoundManagerTracks.Music:
                    settings.MusicVolume = volume;
                    break;
                case MMSoundManagerTracks.Sfx:
                    settings.SfxVolume = volume;
                    break;
                case MMSoundManagerTracks.UI:
                    settings.UIVolume = volume;
                    break;
            }
        }

        /// <summary>A track's volume; with mutedVolume, the master track's volume from before it was muted.</summary>
        public virtual float GetTrackVolume(MMSoundManagerTracks track, bool mutedVolume)
        {
            MMSoundManagerSettings settings = settingsSo.Settings;
            switch (track)
            {
                case MMSoundManagerTracks.Master:
                    return mutedVolume ? settings.MutedMasterVolume : settings.MasterVolume;
                case MMSoundManagerTracks.Music:
                    return settings.MusicVolume;
                case MMSoundManagerTracks.Sfx:
                    return settings.SfxVolume;
                case MMSoundManagerTracks.UI:
                    return settings.UIVolume;
                default:
                    return 1f;
            }
        }

        public virtual void SetVolumeMusic(float newVolume)
        {
            SetTrackVolume(MMSoundManagerTracks.Music, newVolume);
        }

        /// <summary>Mutes the master track, keeping its volume for UnmuteMaster.</summary>
        public virtual void MuteMaster()
        {
            MMSoundManagerSettings settings = settingsSo.Settings;
            if (!settings.MasterOn)
            {
                return;
            }
            settings.MutedMasterVolume = settings.MasterVolume;
            settings.MasterVolume = 0f;
            settings.MasterOn = false;
        }

        /// <summary>Unmutes the master track, restoring the volume it had when muted.</summary>
        public virtual void UnmuteMaster()
        {
            MMSoundManagerSettings settings = settingsSo.Settings;
            if (settings.MasterOn)
            {
                return;
            }
            settings.MasterVolume = settings.MutedMasterVolume;
            settings.MasterOn = true;
        }

        public virtual void OnMMEvent(MMSfxEvent sfxEvent)
        {
            PlaySound(sfxEvent.ClipToPlay, MMSoundManagerPlayOptions.Default);
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<MMSfxEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMSfxEvent>();
        }
    }
}
