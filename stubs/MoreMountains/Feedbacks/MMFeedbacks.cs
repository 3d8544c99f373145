// Stand-in for MoreMountains.Feedbacks.MMFeedbacks (MoreMountains Feedbacks): a player of feedbacks (sounds, shakes,
// flashes). Nothing is rendered: PlayFeedbacks counts the play, raises Events.OnPlay, plays the feedbacks it holds
// and raises Events.OnComplete once their longest duration has passed (at the earliest on the next frame).
using System.Collections;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        [Tooltip("the events raised when the feedbacks start and complete")]
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        /// <summary>How many times PlayFeedbacks ran.</summary>
        public int PlayCount { get; protected set; }

        private Coroutine _completionCoroutine;

        public virtual void Initialization(GameObject owner)
        {
        }

        public virtual void PlayFeedbacks()
        {
            PlayFeedbacks(transform.position, 1f, false);
        }

        public virtual void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1.0f, bool forceRevert = false)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            PlayCount++;
            Events?.OnPlay?.Invoke();
            PlayAllFeedbacks(position, feedbacksIntensity);
            if (_completionCoroutine != null)
            {
                StopCoroutine(_completionCoroutine);
            }
            _completionCoroutine = StartCoroutine(CompleteAfter(TotalDuration));
        }

        /// <summary>How long a play lasts, in seconds.</summary>
        public virtual float TotalDuration => 0f;

        protected virtual void PlayAllFeedbacks(Vector3 position, float feedbacksIntensity)
        {
        }

        private IEnumerator CompleteAfter(float duration)
        {
            yield return null;
            for (float timer = Time.deltaTime; timer < duration; timer += Time.deltaTime)
            {
                yield return null;
            }
            _completionCoroutine = null;
            Events?.OnComplete?.Invoke();
        }
    }
}
