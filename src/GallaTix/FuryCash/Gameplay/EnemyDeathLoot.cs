/*
 * Drops loot once when the enemy's Health reports death through its OnDead event. The Health is
 * found on this object or a parent. A profile assigned directly is used first; otherwise the
 * profile set picks one by the active scene's name. With neither, nothing drops.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    [DisallowMultipleComponent]
    public class EnemyDeathLoot : MonoBehaviour
    {
        [SerializeField] private Health health;
        [SerializeField] private EnemyLootProfileSO lootProfile;
        [SerializeField] private EnemyLootProfileSetSO lootProfileSet;
        private bool _dropped;

        private void Awake()
        {
            if (health == null)
            {
                health = GetComponentInParent<Health>();
            }
        }

        private void OnEnable()
        {
            // OnDead is checked for null before subscribing, and the listener is removed again in
            // OnDisable.
            if (health != null && health.OnDead != null)
            {
                health.OnDead.AddListener(HandleDead);
            }
        }

        private void OnDisable()
        {
            if (health != null && health.OnDead != null)
            {
                health.OnDead.RemoveListener(HandleDead);
            }
        }

        private void HandleDead()
        {
            EnemyLootProfileSO resolvedLootProfile = ResolveLootProfile();

            // _dropped makes later death events no-ops. When no profile resolves, _dropped stays
            // false, so a later death can still drop loot.
            if (_dropped || resolvedLootProfile == null)
            {
                return;
            }

            _dropped = true;
            resolvedLootProfile.Drop(transform.position);
        }

        private EnemyLootProfileSO ResolveLootProfile()
        {
            if (lootProfile != null)
            {
                return lootProfile;
            }

            return lootProfileSet != null ? lootProfileSet.ResolveForActiveScene() : null;
        }
    }
}
