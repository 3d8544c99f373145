/*
 * Picks the first TimelineController whose gender matches the selected gender, plays it, and
 * forwards that controller's OnFinished as its own. With playOnlyOnce set, later calls only raise
 * OnFinished. ResetPlaybackGate reopens the gate and drops the chosen controller.
 */
using System;
using UnityEngine;

namespace _16BitRemnants.Scripts.Timeline
{
    public class TimelineManager : MonoBehaviour
    {
        [SerializeField] private bool playOnlyOnce = true;

        [SerializeField] private CharacterGenderSelectedSO mGenderSelectedSO;

        [SerializeField] private TimelineController[] timelineControllers;

        private bool _hasPlayed;
        private TimelineController _activeController;

        public event Action OnFinished;

        public void PlayTimelineAccordingGenre()
        {
            // A call while the chosen timeline is still playing is ignored and raises nothing.
            if (_activeController != null && _activeController.IsPlaying)
            {
                return;
            }

            if (playOnlyOnce && _hasPlayed)
            {
                OnFinished?.Invoke();
                return;
            }

            foreach (TimelineController timelineController in timelineControllers)
            {
                // Null entries are skipped, and the first match wins even if other entries share
                // its gender.
                if (timelineController == null || timelineController.TimelineGender() != mGenderSelectedSO.genderSelection)
                {
                    continue;
                }

                _activeController = timelineController;
                _hasPlayed = true;
                // Unsubscribing before subscribing keeps one handler on a controller that is
                // picked again.
                _activeController.OnFinished -= HandleControllerFinished;
                _activeController.OnFinished += HandleControllerFinished;
                timelineController.PlayTimeline();
                return;
            }

            // When no timeline matches, OnFinished is still raised, so listeners are not left
            // waiting.
            Debug.LogWarning($"{nameof(TimelineManager)} on {name} couldn't find a timeline for gender {mGenderSelectedSO.genderSelection}.", this);
            OnFinished?.Invoke();
        }

        private void HandleControllerFinished()
        {
            // Unsubscribing here forwards each play's finish only once.
            _activeController.OnFinished -= HandleControllerFinished;
            OnFinished?.Invoke();
        }

        public void ResetPlaybackGate()
        {
            if (_activeController != null)
            {
                _activeController.OnFinished -= HandleControllerFinished;
            }

            _hasPlayed = false;
            _activeController = null;
        }
    }
}
