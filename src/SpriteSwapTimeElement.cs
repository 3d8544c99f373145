/*
 * Plays either the day clip or the night clip on each listed Animator. Start derives the state
 * from the handler's clock, counting hours from 19 up to 6 as night. After that, TimeofDaySwitch
 * events drive the state, and Dusk is treated as night.
 */
using GallaTix.FuryCash.Handlers;
using UnityEngine;

// Add to any GameObject that has Animators to make them play day or night animations
public class SpriteSwapTimeElement : MonoBehaviour, ITimeOfDayEventElement
{
    [System.Serializable]
    public class AnimatedSpriteEntry
    {
        public Animator animator;
        public AnimationClip dayAnimation;
        public AnimationClip nightAnimation;
    }

    [Header("Entries")]
    [SerializeField] private AnimatedSpriteEntry[] entries;

    private void Start()
    {
        SyncToCurrentTime();
    }

    private void SyncToCurrentTime()
    {
        TimeOfDayHandler handler = FindObjectOfType<TimeOfDayHandler>();
        // With no handler present, Start applies nothing, and the Animators keep their current
        // state until the first switch event.
        if (handler == null) return;

        float hour = handler.ElapsedTime / 60f;
        // Night: 19 PM → 6 AM  |  Day: 6 AM → 19 PM
        bool isNight = hour >= 19f || hour < 6f;
        ApplyControllers(isNight);
    }

    public void TimeofDaySwitch(TimeOfDay timeofDay)
    {
        // Dusk counts as night here, so the night clips start at the Dusk event rather than at the
        // 19:00 boundary used in Start.
        bool isNight = timeofDay == TimeOfDay.Night || timeofDay == TimeOfDay.Dusk;
        ApplyControllers(isNight);
    }

    private void ApplyControllers(bool isNight)
    {
        foreach (var entry in entries)
        {
            if (entry.animator == null) continue;

            AnimationClip clip = isNight ? entry.nightAnimation : entry.dayAnimation;
            if (clip == null) continue;

            // The clip is played by name, so the Animator needs a state with that exact name.
            // Layer -1 plays the first state found with that name, and a normalized time of 0
            // restarts it.
            entry.animator.Play(clip.name, -1, 0f); // layer -1, start from beginning
        }
    }
}
