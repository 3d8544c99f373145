/*
 * Picks a loot profile for a level name. Spaces, underscores and hyphens are removed from both the
 * name and each entry's key, and the entry matches when its key appears anywhere inside the name,
 * ignoring case. The first match in array order wins. Otherwise, or when the name is blank, the
 * fallback profile is returned, and it may be null.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GallaTix.FuryCash.Gameplay
{
    [Serializable]
    public class EnemyLootProfileLevelEntry
    {
        public string levelKey;
        public EnemyLootProfileSO profile;
    }

    [CreateAssetMenu(menuName = "CashRPG/Enemies/Enemy Loot Profile Set", fileName = "EnemyLootProfileSet")]
    public class EnemyLootProfileSetSO : ScriptableObject
    {
        [SerializeField] private EnemyLootProfileSO fallbackProfile;
        [SerializeField] private EnemyLootProfileLevelEntry[] levelProfiles;

        public EnemyLootProfileSO ResolveForActiveScene()
        {
            return Resolve(SceneManager.GetActiveScene().name);
        }

        public EnemyLootProfileSO Resolve(string levelName)
        {
            string normalizedLevelName = NormalizeLevelKey(levelName);
            if (levelProfiles != null && !string.IsNullOrWhiteSpace(normalizedLevelName))
            {
                for (int i = 0; i < levelProfiles.Length; i++)
                {
                    EnemyLootProfileLevelEntry entry = levelProfiles[i];
                    // Entries with a blank key or no profile are skipped. A blank key would
                    // otherwise match every name, because an empty string is found at index 0.
                    if (entry == null || string.IsNullOrWhiteSpace(entry.levelKey) || entry.profile == null)
                    {
                        continue;
                    }

                    // For example, scene "Level_02-Boss" becomes "Level02Boss", and key "level 02"
                    // becomes "level02", which matches. With keys Level1 then Level10, scene
                    // Level10 matches Level1 first.
                    if (normalizedLevelName.IndexOf(NormalizeLevelKey(entry.levelKey), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return entry.profile;
                    }
                }
            }

            return fallbackProfile;
        }

        private static string NormalizeLevelKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return value.Replace(" ", string.Empty).Replace("_", string.Empty).Replace("-", string.Empty);
        }
    }
}
