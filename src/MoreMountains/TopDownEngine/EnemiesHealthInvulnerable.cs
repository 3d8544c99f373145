/*
 * Turns a Health component's Invulnerable and ImmuneToDamage flags on or off together. Both flags
 * are mirrored into inspector fields every frame for debugging.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
    public class EnemiesHealthInvulnerable : MonoBehaviour
    {
        protected Health _enemyHealth;
        
        [Header("Debug")]
        [MMReadOnly][SerializeField] private bool _isInvulnerable;
        [SerializeField] private bool _isImmuneToDamage;
        
        private void Update()
        {
            // Nothing is mirrored until one of the setters has fetched Health, because the
            // reference is only resolved there.
            if (_enemyHealth == null) 
                return;
            
            _isImmuneToDamage = _enemyHealth.ImmuneToDamage;
            _isInvulnerable = _enemyHealth.Invulnerable;
        }

        protected void GetEnemyHealth()
        {
            if(_enemyHealth == null)
            {
                _enemyHealth = GetComponent<Health>();
            }
        }
        public void SetEnemyDamageEnable()
        {
            GetEnemyHealth();
            // Both flags are written together, so they match after either setter.
            _enemyHealth.Invulnerable = false;
            _enemyHealth.ImmuneToDamage = false;
        }
        
        public void SetEnemyDamageDisable()
        {
            GetEnemyHealth();
            _enemyHealth.Invulnerable = true;
            _enemyHealth.ImmuneToDamage = true;
        }
    }
}
