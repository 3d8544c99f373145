// Stand-in for MoreMountains.TopDownEngine.GameManager (MoreMountains TopDownEngine): the persistent game singleton.
// Pauses (time scale 0, pause screen) and unpauses on the Pause/UnPause/PauseNoMenu events, turns TogglePause into a
// Pause or UnPause event so every listener hears it, and keeps a persistent character across scenes.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class GameManager : MMPersistentSingleton<GameManager>, MMEventListener<TopDownEngineEvent>
    {
        protected bool _paused;
        protected float _timeScaleBeforePause = 1f;

        /// <summary>The character kept from scene to scene, if any.</summary>
        protected Character _persistentCharacter;

        public virtual void Pause(bool showMenu = true)
        {
            if (_paused)
            {
                return;
            }
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            _paused = true;
            if (showMenu && GUIManager.HasInstance)
            {
                GUIManager.Instance.SetPauseScreen(true);
            }
        }

        public virtual void UnPause()
        {
            if (!_paused)
            {
                return;
            }
            Time.timeScale = _timeScaleBeforePause;
            _paused = false;
            if (GUIManager.HasInstance)
            {
                GUIManager.Instance.SetPauseScreen(false);
            }
        }

        /// <summary>Keeps the character alive across scene loads.</summary>
        public virtual void SetPersistentCharacter(Character newCharacter)
        {
            if (newCharacter == null)
            {
                return;
            }
            DontDestroyOnLoad(newCharacter.gameObject);
            _persistentCharacter = newCharacter;
        }

        /// <summary>Destroys the persistent character.</summary>
        public virtual void DestroyPersistentCharacter()
        {
            if (_persistentCharacter != null)
            {
                Destroy(_persistentCharacter.gameObject);
            }
            _persistentCharacter = null;
        }

        public virtual void OnMMEvent(TopDownEngineEvent engineEvent)
        {
            switch (engineEvent.EventType)
            {
                case TopDownEngineEventTypes.Pause:
                    Pause(true);
                    break;
                case TopDownEngineEventTypes.PauseNoMenu:
                    Pause(false);
                    break;
                case TopDownEngineEventTypes.UnPause:
                    UnPause();
                    break;
                case TopDownEngineEventTypes.TogglePause:
                    TopDownEngineEvent.Trigger(_paused ? TopDownEngineEventTypes.UnPause : TopDownEngineEventTypes.Pause, null);
                    break;
            }
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<TopDownEngineEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<TopDownEngineEvent>();
        }
    }
}
