/*
 * Lets a scene object report quest progress: CompletedStep raises OnCompletedStep with itself,
 * Clear drops every subscriber, and Setup activates the object only when enableOnStart is set.
 */
using System;
using UnityEngine;

namespace GallaTix.FuryCash.Handlers
{
    public class QuestItem : MonoBehaviour
    {
        public event Action<QuestItem> OnCompletedStep;

        [SerializeField] private bool enableOnStart;

        void Start()
        {
        }

        public void CompletedStep()
        {
            OnCompletedStep?.Invoke(this);
        }

        public void Clear()
        {
            OnCompletedStep = null;
        }

        public void Setup()
        {
            if (enableOnStart) gameObject.SetActive(true);
        }
    }
}
