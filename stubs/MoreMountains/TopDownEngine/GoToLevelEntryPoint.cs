// Stand-in for MoreMountains.TopDownEngine.GoToLevelEntryPoint (MoreMountains TopDownEngine): a level exit that also
// names the entry point to use in the next level.
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class GoToLevelEntryPoint : FinishLevel
    {
        [Header("Points of Entry")]
        public int PointOfEntryIndex;
        public Character.FacingDirections FacingDirection;

        /// <summary>The entry point chosen by the last exit taken.</summary>
        public static int LastPointOfEntryIndex { get; protected set; }

        public override void GoToNextLevel()
        {
            LastPointOfEntryIndex = PointOfEntryIndex;
            base.GoToNextLevel();
        }
    }
}
