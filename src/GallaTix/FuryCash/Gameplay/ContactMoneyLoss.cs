/*
 * While a collider tagged Player stays inside this object's trigger, coins are taken from the
 * player through Handlers.MoneyHandler. This happens at most once per cooldown window, and only
 * while this object and the player both have health above zero.
 */
namespace GallaTix.FuryCash.Gameplay
{
    using MoreMountains.InventoryEngine;
    using MoreMountains.TopDownEngine;
    using UnityEngine;

    public class ContactMoneyLoss : MonoBehaviour
    {
        [SerializeField] private int coinsLostOnContact = 1;
        [SerializeField] private float cooldown = 1f;
        [SerializeField] private ItemSourceType source = ItemSourceType.Startup;

        private Health _health;
        /// <summary>
        /// Starting at negative infinity lets the very first contact pass the cooldown check at
        /// once.
        /// </summary>
        private float _lastMoneyLossTime = float.NegativeInfinity;

        private void Awake()
        {
            _health = GetComponent<Health>();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (_health != null && _health.CurrentHealth <= 0f) return;
            if (Time.time < _lastMoneyLossTime + cooldown) return;
            if (!other.CompareTag("Player")) return;

            var playerHealth = other.GetComponent<Health>();
            if (playerHealth == null || playerHealth.CurrentHealth <= 0f) return;

            if (Handlers.MoneyHandler.instance == null || coinsLostOnContact <= 0) return;
            // The loss is clamped to the player's current coin count. A player holding 0 coins
            // loses nothing, and the cooldown timer is not reset.
            int lossAmount = Mathf.Min(coinsLostOnContact, Handlers.MoneyHandler.instance.CoinsQuantity);
            if (lossAmount <= 0) return;

            Handlers.MoneyHandler.LessMoneyToPlayer(lossAmount, source);
            _lastMoneyLossTime = Time.time;
        }
    }
}
