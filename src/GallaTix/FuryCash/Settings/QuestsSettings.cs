/*
 * ScriptableObject asset type for quest settings, created from the Create Settings menu.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Settings
{
    [CreateAssetMenu(fileName = "Quests Settings", menuName = "Create Settings/Quest Settings")]
    public class QuestsSettings : ScriptableObject
    {
        
    }
}
