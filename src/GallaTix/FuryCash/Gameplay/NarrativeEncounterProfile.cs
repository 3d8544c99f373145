/*
 * Holds the data for one narrative encounter: the speaker's name and portrait, the soundtrack and
 * its volume, sound effects for appearing, attacking and disappearing, and the Animator trigger
 * phases.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [CreateAssetMenu(fileName = "NewNarrativeEncounterProfile", menuName = "Fury Cash/Narrative/Encounter Profile")]
    public class NarrativeEncounterProfile : ScriptableObject
    {
        [Header("Speaker")]
        public string speakerName;
        public Sprite speakerPortrait;

        [Header("Music")]
        public AudioClip narrativeSoundtrack;

        [Header("SFX")]
        public AudioClip appearSFX;
        public AudioClip attackSFX;
        public AudioClip disappearSFX;

        /// <summary>
        /// The defaults give three phases; the first has only its own trigger, while the attack and
        /// final poses each also name a transition trigger.
        /// </summary>
        [Header("Animator Triggers")]
        [Tooltip("Phases fired during the cutscene. Trigger names must match the antagonist's Animator Controller.")]
        public AnimatorPhase[] animatorPhases = new AnimatorPhase[]
        {
            new AnimatorPhase { name = "Appear",      trigger = "Appear" },
            new AnimatorPhase { name = "Attack Pose", trigger = "Attack",     transitionTrigger = "TransitionToAttack" },
            new AnimatorPhase { name = "Final Pose",  trigger = "FinalPose",  transitionTrigger = "TransitionToFinal" }
        };
        /// <summary>
        /// The inspector limits the soundtrack volume to 0 through 1.
        /// </summary>
        [Range(0f, 1f)]
        public float soundtrackVolume = 0.8f;
    }
}
