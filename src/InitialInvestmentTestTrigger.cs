/*
 * A test hook that grants a fixed sum of money and then asks the invest controller to invest with
 * a named NPC. It runs when something tagged Player enters its 2D trigger, or when it is started
 * from the inspector context menu. Awake fills in an unassigned controller or money handler by
 * searching the scene. It also forces the collider into trigger mode, so entry events fire instead
 * of collisions. A private flag, set only after a completed run, blocks repeats while the
 * once-only option is on.
 */
using MoreMountains.InventoryEngine;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class InitialInvestmentTestTrigger : MonoBehaviour
{
    [Header("Test Setup")]
    [SerializeField] private string investmentNpcName = "Bobby";
    [SerializeField] private int moneyToGrantBeforeInvest = 40;
    [SerializeField] private bool triggerOnEnter = true;
    [SerializeField] private bool triggerOnlyOnce = true;

    [Header("Dependencies")]
    [SerializeField] private InvestController investController;
    [SerializeField] private GallaTix.FuryCash.Handlers.MoneyHandler moneyHandler;

    private bool _hasTriggered;

    private void Awake()
    {
        if (investController == null)
        {
            investController = FindObjectOfType<InvestController>();
        }

        if (moneyHandler == null)
        {
            moneyHandler = FindObjectOfType<GallaTix.FuryCash.Handlers.MoneyHandler>();
        }

        Collider2D triggerCollider = GetComponent<Collider2D>();
        if (triggerCollider != null)
        {
            // Forcing isTrigger lets OnTriggerEnter2D fire even when the collider was set up as
            // solid in the scene.
            triggerCollider.isTrigger = true;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!triggerOnEnter || !CanTrigger(other))
        {
            return;
        }

        TriggerInvestmentTest();
    }

    [ContextMenu("Trigger Investment Test")]
    public void TriggerInvestmentTest()
    {
        // The context menu path skips the triggerOnEnter check but still respects the once-only
        // flag.
        if (_hasTriggered && triggerOnlyOnce)
        {
            return;
        }

        if (investController == null)
        {
            // Returning before the flag is set leaves the trigger armed, so a later entry can run
            // once a controller exists.
            Debug.LogWarning($"[{nameof(InitialInvestmentTestTrigger)}] Missing {nameof(InvestController)} reference on '{name}'.", this);
            return;
        }

        // Money is granted first, so the balance already includes it when the investment call
        // runs. A missing handler, or an amount of zero or less, skips the grant but still
        // invests.
        if (moneyHandler != null && moneyToGrantBeforeInvest > 0)
        {
            moneyHandler.AddMoney(moneyToGrantBeforeInvest, ItemSourceType.Other);
        }

        investController.UserInvestMoneyCharacter(investmentNpcName);
        _hasTriggered = true;
    }

    private bool CanTrigger(Collider2D other)
    {
        if (_hasTriggered && triggerOnlyOnce)
        {
            return false;
        }

        if (other == null)
        {
            return false;
        }

        if (other.CompareTag("Player"))
        {
            return true;
        }

        if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag("Player"))
        {
            return true;
        }

        // Walks from the collider up through every ancestor, so a Player tag on any parent of a
        // child collider also counts.
        Transform current = other.transform;
        while (current != null)
        {
            if (current.CompareTag("Player"))
            {
                return true;
            }

            current = current.parent;
        }

        return false;
    }
}
