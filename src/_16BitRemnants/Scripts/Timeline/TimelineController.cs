/*
 * Plays a PlayableDirector timeline and reports when it ends, skipping a video already recorded as
 * watched. PlayTimeline subscribes the played and stopped handlers before calling Play. The played
 * handler checks the watched record and, if the video was seen, stops the director at once. The
 * stopped handler turns off Cinemachine cameras bound in the timeline, restores the HUD, records
 * the video as watched when it really played, and raises OnFinished. Each handler unsubscribes
 * itself, so each PlayTimeline call gets at most one of each callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Playables;

namespace _16BitRemnants.Scripts.Timeline
{
    public class TimelineController : MonoBehaviour
    {
        [SerializeField] private IntroVideosDataSO introVideosData;
        [SerializeField] private VideoReferenceSO videoReferenceSO;
        [SerializeField] private PlayableDirector director;
        /// <summary>
        /// TimelineManager compares this with the selected gender to pick which timeline plays.
        /// </summary>
        [SerializeField] private int gender;
        [SerializeField] private bool playsAtBeginning;
        [SerializeField] private bool checkVideoIsViewed = true;

        private readonly List<GameObject> _boundTimelineCameraObjects = new();
        private bool isWatched;
        /// <summary>
        /// True only when the played handler let playback continue; a timeline stopped as already
        /// watched leaves it false.
        /// </summary>
        private bool _shouldMarkWatchedOnStop;
        private bool _cachedBoundTimelineCameras;
        private bool _isPlaying;

        public event Action OnFinished;
        public bool IsPlaying => _isPlaying;
        public PlayableDirector Director => director;

        private void OnEnable()
        {
            if (playsAtBeginning)
            {
                PlayTimeline();
            }
        }

        private void OnDisable()
        {
            UnbindDirectorCallbacks();
            _isPlaying = false;
        }

        public void PlayTimeline()
        {
            if (director == null)
            {
                Debug.LogWarning($"{nameof(TimelineController)} on {name} is missing its director reference.", this);
                return;
            }

            // _isPlaying becomes true only in the played callback, so the director state also
            // guards the gap between Play and that callback.
            if (_isPlaying || director.state == PlayState.Playing)
            {
                return;
            }

            BindDirectorCallbacks();
            director.Play();
        }

        public int TimelineGender()
        {
            return gender;
        }

        private void OnPlayablePlayed(PlayableDirector director)
        {
            _isPlaying = true;
            // With checkVideoIsViewed off this is always false, so the timeline always plays and
            // is then marked watched.
            isWatched = checkVideoIsViewed && introVideosData.GetVideoWatched(videoReferenceSO);
            director.played -= OnPlayablePlayed;

            if (isWatched)
            {
                _shouldMarkWatchedOnStop = false;
                // Stopping here leads into OnPlayableStopped, so listeners still get OnFinished
                // for a skipped video.
                director.Stop();
                return;
            }

            _shouldMarkWatchedOnStop = true;
        }

        private void OnPlayableStopped(PlayableDirector director)
        {
            _isPlaying = false;
            director.stopped -= OnPlayableStopped;
            DisableBoundTimelineCameras();
            RestoreHudVisibility();

            if (_shouldMarkWatchedOnStop && videoReferenceSO != null)
            {
                introVideosData.SetVideoWatched(videoReferenceSO, true);
                _shouldMarkWatchedOnStop = false;
            }

            OnFinished?.Invoke();
        }

        private void BindDirectorCallbacks()
        {
            // Removing each handler before adding it keeps exactly one subscription each when
            // PlayTimeline runs again.
            director.played -= OnPlayablePlayed;
            director.stopped -= OnPlayableStopped;
            director.played += OnPlayablePlayed;
            director.stopped += OnPlayableStopped;
        }

        private void UnbindDirectorCallbacks()
        {
            if (director == null)
            {
                return;
            }

            director.played -= OnPlayablePlayed;
            director.stopped -= OnPlayableStopped;
        }

        private void DisableBoundTimelineCameras()
        {
            CacheBoundTimelineCameras();

            foreach (GameObject cameraObject in _boundTimelineCameraObjects)
            {
                if (cameraObject != null)
                {
                    cameraObject.SetActive(false);
                }
            }
        }

        private void CacheBoundTimelineCameras()
        {
            // Cameras are gathered once per component, so later changes to the asset's bindings
            // are not picked up.
            if (_cachedBoundTimelineCameras || director == null || director.playableAsset == null)
            {
                return;
            }

            foreach (PlayableBinding binding in director.playableAsset.outputs)
            {
                // A binding may be a GameObject, a Component or something else; anything else
                // resolves to null and is skipped.
                GameObject cameraObject = ResolveGameObject(director.GetGenericBinding(binding.sourceObject));
                if (cameraObject == null || !IsCinemachineVirtualCamera(cameraObject) || _boundTimelineCameraObjects.Contains(cameraObject))
                {
                    continue;
                }

                _boundTimelineCameraObjects.Add(cameraObject);
            }

            _cachedBoundTimelineCameras = true;
        }

        private static void RestoreHudVisibility()
        {
            // Does nothing when no GUI manager instance exists.
            if (!MMSingleton<GUIManagerExtended>.HasInstance)
            {
                return;
            }

            MMSingleton<GUIManagerExtended>.Instance.RestoreHUDVisibility();
        }

        private static GameObject ResolveGameObject(UnityEngine.Object boundObject)
        {
            if (boundObject is GameObject gameObjectBinding)
            {
                return gameObjectBinding;
            }

            if (boundObject is Component componentBinding)
            {
                return componentBinding.gameObject;
            }

            return null;
        }

        private static bool IsCinemachineVirtualCamera(GameObject candidate)
        {
            // Matches by type name only, so either camera type is found without referring to
            // Cinemachine types here.
            return candidate.GetComponents<Component>().Any(component =>
                component != null &&
                (component.GetType().Name == "CinemachineVirtualCamera" ||
                 component.GetType().Name == "CinemachineCamera"));
        }
    }
}
