/*
 * Runs an NPC offer that the player triggers by walking into its 2D collider and releasing the
 * interact key. Trigger callbacks track whether the player is inside. Update polls input and
 * shared state each frame to show or hide a bouncing bubble and a subtitle prompt, then opens a
 * confirmation panel. The panel calls back into ApplyTransaction, which sends the offer to one Try
 * method per kind (item buy/sell, investment, property, shoe upgrade, repair). Each Try method
 * checks money and inventory or target state, then moves money through MoneyHandler. Prices come
 * from ApplyOfferPricing, which can switch to the alternate currency and inflate by the in-game
 * day taken from TimeOfDayEvent. After a successful one-shot offer, _consumed makes the NPC show
 * only the completed prompt.
 */
using GallaTix.FuryCash.Gameplay.InventoryInteractions;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Gameplay
{
    /// <summary>
    /// The required collider sets the proximity area that OnTriggerEnter2D/Exit2D turn into
    /// _playerInside. The TimeOfDayEvent listener only records the current day for pricing.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class NPCOfferInteractable : MonoBehaviour, MMEventListener<TimeOfDayEvent>
    {
        /// <summary>
        /// Last fallback in ResolveNPCOfferDecisionPanel, used when no panel is assigned and the
        /// panel singleton has no instance.
        /// </summary>
        private const string DecisionPanelObjectName = "DecisionPanel-NPC";
        /// <summary>
        /// The same id is checked in TutorialPanelSeenState, marked there and sent to
        /// TutorialPanelEvent, so the tutorial panel shows at most once after it is marked seen.
        /// </summary>
        private const string Level1InvestmentTutorialId = "LVL1_Investment";
        /// <summary>
        /// Compared ordinally, so case matters, against the active scene's name in IsLevel1Scene.
        /// </summary>
        private const string Level1SceneName = "FuryCash_Dev_Level1";

        [Header("Offer")]
        [SerializeField]
        private NPCOfferType offerType;

        [Header("Offer Currency Override")]
        [SerializeField]
        private bool overrideOfferCurrency;
        [SerializeField]
        private MoneyType offerCurrency;
        [SerializeField]
        private bool applyInflationToOfferPrice;
        [SerializeField]
        private InflationProfileSO inflationProfile;
        [SerializeField]
        private Sprite orcCurrencyIcon;
        /// <summary>
        /// This and the next two multipliers reach only
        /// Level3InflationPriceCalculator.GetLegacyPrice, which runs when
        /// Level3InflationController.TryGetPrice gives no configured price.
        /// </summary>
        [SerializeField, Min(0f)]
        private float offerInflationMultiplier = 0.25f;
        [SerializeField, Min(1)]
        private int orcItemPrizeMultiplier = 2;
        [SerializeField, Min(1)]
        private int itemScalizationMultiplier = 100;
        /// <summary>
        /// A blank format falls back to "{0}" in FormatCurrency. A malformed placeholder makes
        /// FormatMessage return the template unchanged.
        /// </summary>
        [SerializeField]
        private string commonCurrencyFormat = "${0}";
        [SerializeField]
        private string orcCurrencyFormat = "{0} Orc";

        /// <summary>
        /// Units added or removed by BuyItem/SellItem. Above 1 it adds an "Nx" prefix to titles and
        /// display names. Shoe purchases in TryUpgradeShoes always use 1.
        /// </summary>
        [SerializeField]
        private int quantity = 1;

        [Header("Item Offer (Buy / Sell)")]
        [SerializeField]
        private InventoryItem item;
        /// <summary>
        /// Base price for both BuyItem (charged) and SellItem (paid to the player), before
        /// ApplyOfferPricing.
        /// </summary>
        [SerializeField]
        private int price = 0;
        /// <summary>
        /// {0} is the offer display name and {1} the price from GetPriceMessageArgument.
        /// </summary>
        [SerializeField, TextArea]
        private string buyItemNotEnoughMoneyMessage = "No tienes dinero suficiente para comprar {0}. Necesitas ${1}.";

        [Header("Shoe Upgrade Offer")]
        [SerializeField]
        private ShoeInventory requiredShoes;
        [SerializeField]
        private ShoeInventory upgradedShoes;
        /// <summary>
        /// Lets an UpgradeShoes offer sell the level-1 required shoes when the player owns neither
        /// pair. That sale then stands in for the upgrade in the price, title, icon and name.
        /// </summary>
        [SerializeField]
        private bool sellMissingStarterShoes = true;
        [SerializeField]
        private int shoeUpgradePrice = 0;
        /// <summary>
        /// A positive value is used as is. Zero or below falls back to the required shoes'
        /// PrizeInStore, clamped at 0.
        /// </summary>
        [SerializeField]
        private int missingStarterShoesPrice = 100;
        [SerializeField, TextArea]
        private string missingStarterShoesDecisionTitle = "Comprar zapatos?";
        [SerializeField, TextArea]
        private string shoeUpgradeMissingItemMessage = "Necesitas {0} para mejorar tus zapatos.";
        [SerializeField, TextArea]
        private string shoeUpgradeNotEnoughMoneyMessage = "No tienes dinero suficiente para mejorar {0}. Necesitas ${1}.";
        [SerializeField, TextArea]
        private string shoeUpgradeAlreadyOwnedMessage = "Ya tienes {0}.";

        [Header("Investment Offer")]
        [SerializeField]
        private InvestmentItem investmentItem;
        [SerializeField]
        private NPCInvestSO investmentNPC;
        [Tooltip("Legacy fallback. Used only when the investment item/storage data cannot be resolved.")]
        [SerializeField]
        private int investmentPrice = 0;
        /// <summary>
        /// Once a storage is found, it is written back into this field so later calls skip the
        /// scene search.
        /// </summary>
        [Tooltip("Optional. If left empty the script finds an InvestmentsStorage in the scene.")]
        [SerializeField]
        private InvestmentsStorage investmentsStorage;
        [SerializeField, TextArea]
        private string investmentNotEnoughMoneyMessage = "No tienes dinero suficiente para invertir en {0}. Necesitas ${1}.";
        [SerializeField]
        private bool showInvestmentYieldOnOffer = true;
        [SerializeField]
        private string investmentYieldMessage = "Rendimiento esperado: ${0}/día";

        [Header("Property Offer")]
        [SerializeField]
        private FarmUpgradeManager propertyManager;
        [Tooltip("Optional override. Use -1 to use the acquisition cost on the property settings.")]
        [SerializeField]
        private int propertyPriceOverride = -1;
        [Tooltip("Optional scene object to enable after the property purchase success alert closes, usually the FarmInvestInteractable for this property.")]
        [SerializeField]
        private GameObject propertyObjectToActivateOnPurchase;
        [SerializeField]
        private bool showPropertyBaseYieldOnOffer = true;
        [SerializeField]
        private string propertyBaseYieldMessage = "Rendimiento base: ${0}/día";
        [SerializeField, TextArea]
        private string propertyPurchaseNotEnoughMoneyMessage = "No tienes dinero suficiente para comprar {0}. Necesitas ${1}.";
        [SerializeField, TextArea]
        private string propertyAlreadyOwnedMessage = "Ya compraste {0}.";
        [SerializeField]
        private AudioSource propertyPurchaseAudioSource;
        [SerializeField]
        private AudioClip propertyPurchaseSfx;

        [Header("Property Purchase Feedback")]
        [FormerlySerializedAs("propertyPurchaseConfirmationDuration")]
        [SerializeField]
        private float propertyPurchaseSuccessAlertDuration = 3f;
        /// <summary>
        /// Given to the property panel as the success text. The property name is passed as a
        /// separate argument.
        /// </summary>
        [SerializeField, TextArea]
        private string propertyPurchaseSuccessMessage = "Acabas de comprar";
        [Header("Property Decision Panel")]
        [SerializeField]
        private PropertyPurchaseDecisionPanel propertyDecisionPanelPrefab;

        [Header("Repair Offer")]
        [SerializeField]
        private NPCRepairOfferTarget repairTarget;
        [SerializeField]
        private int repairPrice = 0;
        [SerializeField]
        private string repairDisplayName = "el muelle";
        [SerializeField, TextArea]
        private string repairNotEnoughMoneyMessage = "No tienes dinero suficiente para reparar {0}. Necesitas ${1}.";
        [SerializeField, TextArea]
        private string repairAlreadyCompletedMessage = "{0} ya está reparado.";

        [Header("Dialogue Prompt (Proximity)")]
        [SerializeField, TextArea]
        private string promptMessage = "Presiona X para ver la oferta";
        [Tooltip("BuyInvestment only. Optional follow-up prompts shown after the main prompt before the offer opens. Max 2, for 3 prompts total.")]
        [SerializeField, TextArea]
        private string[] investmentFollowUpPromptMessages = new string[0];
        [SerializeField]
        private string speakerName;
        [SerializeField]
        private Sprite speakerPortrait;
        /// <summary>
        /// Replaces every other prompt once _consumed is true.
        /// </summary>
        [SerializeField, TextArea]
        private string completedPromptMessage = "Ya completaste esta oferta.";

        [Header("Decision Panel")]
        [SerializeField]
        private NPCOfferDecisionPanel decisionPanel;
        [SerializeField, TextArea]
        private string decisionTitle;
        [SerializeField]
        private float decisionSuccessAlertDuration = 3f;

        [Header("Bubble (Optional)")]
        [SerializeField]
        private SpriteRenderer bubbleSprite;
        /// <summary>
        /// ShowBubble sets one full cycle to 1 / max(bounceSpeed, 0.1) seconds and each ping-pong
        /// leg to 0.3 of that. bounceSpeed 1 gives a 0.3 s rise of bounceHeight.
        /// </summary>
        [SerializeField]
        private float bounceHeight = 0.15f;
        [SerializeField]
        private float bounceSpeed = 1f;

        [Header("Behavior")]
        [SerializeField]
        private bool oneShot = true;
        [SerializeField]
        private KeyCode interactKey = KeyCode.X;
        /// <summary>
        /// Even when enabled, the tutorial also needs a BuyInvestment offer in the Level 1 scene
        /// with one of three fixed NPC names.
        /// </summary>
        [SerializeField]
        private bool triggerLevel1InvestmentTutorialOnFirstEnter = true;

        private bool _playerInside;
        private bool _isShowingPrompt;
        /// <summary>
        /// Set whenever a release is acted on. Update then ignores input until IsInteractHeld
        /// reports false, so one release cannot count in two steps.
        /// </summary>
        private bool _waitingForInteractRelease;
        /// <summary>
        /// Becomes true only while oneShot is true. No path in this class sets it back to false
        /// while oneShot stays true.
        /// </summary>
        private bool _consumed;
        /// <summary>
        /// 0 means the main prompt. 1 or 2 selects that non-blank follow-up in
        /// investmentFollowUpPromptMessages.
        /// </summary>
        private int _investmentPromptIndex;
        private Vector3 _bubbleInitialPos;
        private Collider2D _playerCollider;
        private PropertyPurchaseDecisionPanel _propertyDecisionPanel;
        /// <summary>
        /// Marks that the last UpgradeShoes success sold the missing starter shoes.
        /// CompleteNPCOfferSuccessFlow then keeps the offer open for the real upgrade.
        /// </summary>
        private bool _lastShoeTransactionBoughtMissingStarterShoes;
        /// <summary>
        /// Cleared by OnConfirm before each NPC-panel attempt and set by money failures. The panel
        /// reads it through the GetLastFailureAlertMessage delegate.
        /// </summary>
        private string _lastFailureAlertMessage;
        /// <summary>
        /// Day passed to the inflation pricing. Stays 0 until the first Night event arrives while
        /// the component is enabled.
        /// </summary>
        private int _currentDay;
        /// <summary>
        /// Static, so all instances share it. The first qualifying enter in a session blocks the
        /// tutorial for every other NPC.
        /// </summary>
        private static bool _level1InvestmentTutorialTriggeredThisSession;

        private void Awake()
        {
            // Caches the bubble's local rest position, which ShowBubble and HideBubble reset to.
            // The bubble is then hidden until the player comes near.
            if (bubbleSprite != null)
            {
                _bubbleInitialPos = bubbleSprite.transform.localPosition;
                bubbleSprite.gameObject.SetActive(false);
            }
        }

        private void OnEnable()
        {
            // Paired with MMEventStopListening in OnDisable, so a disabled NPC misses Night events
            // and keeps its last day.
            EventRegister.MMEventStartListening(this);
        }

        private void Update()
        {
            // Runs first so that shoes or a repair gained elsewhere switch this NPC to the
            // completed prompt in the same frame.
            RefreshConsumedStateFromInventory();

            // A consumed offer only keeps the bubble and completed prompt visible. Input is never
            // read, so the panel cannot reopen.
            if (_consumed)
            {
                // The bubble's active state doubles as a "shown" flag. Re-showing here depends on
                // bubbleSprite being assigned.
                if (_playerInside && bubbleSprite != null && !bubbleSprite.gameObject.activeSelf)
                {
                    ShowBubble();
                    ShowPrompt();
                }

                return;
            }

            // While either panel is open, the bubble and prompt are hidden every frame and input
            // is ignored, so presses meant for the panel do not reach this NPC.
            if (IsAnyDecisionOpen())
            {
                HidePrompt();
                HideBubble();
                return;
            }

            // Brings the bubble and prompt back after a panel closes, because the bubble was
            // deactivated while it was open.
            if (_playerInside && bubbleSprite != null && !bubbleSprite.gameObject.activeSelf)
            {
                ShowBubble();
                ShowPrompt();
            }

            if (_waitingForInteractRelease)
            {
                if (!IsInteractHeld())
                {
                    _waitingForInteractRelease = false;
                }

                return;
            }

            // Investment offers step through follow-up prompts first. With two non-blank
            // follow-ups the count is 3: the first two releases move the index to 1 and 2, and the
            // third opens the panel.
            if (_playerInside && WasInteractReleased())
            {
                _waitingForInteractRelease = true;
                if (TryAdvanceInvestmentPrompt())
                {
                    ShowPrompt();
                    return;
                }

                // Resets the index before opening, so the next approach after a decline or close
                // starts from the main prompt.
                ResetInvestmentPromptSequence();
                HidePrompt();
                HideBubble();
                OpenDecisionPanel();
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision))
                return;

            _playerInside = true;
            _playerCollider = collision;
            // Refreshes consumption before choosing between the completed prompt and the offer
            // prompt.
            RefreshConsumedStateFromInventory();
            // Checked on every enter, but the static flag and seen-state let it fire at most once.
            TryTriggerLevel1InvestmentTutorial();

            if (_consumed)
            {
                ShowBubble();
                ShowPrompt();
                return;
            }

            // If a panel is already open, nothing is shown now. Update re-shows the bubble and
            // prompt once the panel closes.
            if (IsAnyDecisionOpen())
                return;

            ShowBubble();
            ShowPrompt();
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!IsPlayerCollider(collision))
                return;

            _playerInside = false;
            // Clears the input guard and prompt index so the next approach starts fresh.
            _waitingForInteractRelease = false;
            ResetInvestmentPromptSequence();

            // Clears the cache only if the exiting collider is the stored one. Exits of other
            // player-tagged colliders keep the collider ResolvePlayerObject relies on.
            if (_playerCollider == collision)
                _playerCollider = null;

            HideBubble();
            HidePrompt();
        }

        private void OnDisable()
        {
            EventRegister.MMEventStopListening(this);
            // Presence and input state are reset so that re-enabling waits for a fresh trigger
            // enter.
            _playerInside = false;
            HidePrompt();
            _waitingForInteractRelease = false;
            ResetInvestmentPromptSequence();
            _playerCollider = null;
        }

        private bool IsPlayerCollider(Collider2D collision)
        {
            if (collision == null)
                return false;

            if (collision.CompareTag("Player"))
                return true;

            // Also accepts colliders whose attached Rigidbody2D is tagged Player, so untagged
            // child colliders on the player body count.
            return collision.attachedRigidbody != null && collision.attachedRigidbody.CompareTag("Player");
        }

        private void TryTriggerLevel1InvestmentTutorial()
        {
            // Every condition must pass. The cheap flag and seen-state checks come first, before
            // the scene and NPC-name lookups.
            if (!triggerLevel1InvestmentTutorialOnFirstEnter
                || _level1InvestmentTutorialTriggeredThisSession
                || TutorialPanelSeenState.HasSeen(Level1InvestmentTutorialId)
                || offerType != NPCOfferType.BuyInvestment
                || !IsLevel1Scene()
                || !IsLevel1StarterInvestmentNpc())
            {
                return;
            }

            // Marked seen before the panel is shown, so the tutorial does not repeat even if
            // nothing displays it.
            _level1InvestmentTutorialTriggeredThisSession = true;
            TutorialPanelSeenState.MarkSeen(Level1InvestmentTutorialId);
            TutorialPanelEvent.Show(Level1InvestmentTutorialId);
        }

        private bool IsLevel1Scene()
        {
            return string.Equals(
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                Level1SceneName,
                System.StringComparison.Ordinal);
        }

        private bool IsLevel1StarterInvestmentNpc()
        {
            // Takes the NPC name from investmentNPC first, then from the assigned item's
            // investData. The match against the three names ignores case.
            string investmentNpcName = investmentNPC != null ? investmentNPC.npcName : null;
            if (string.IsNullOrEmpty(investmentNpcName) && investmentItem != null
                && investmentItem.investData != null
                && investmentItem.investData.npc != null)
            {
                investmentNpcName = investmentItem.investData.npc.npcName;
            }

            return string.Equals(investmentNpcName, "Luma", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(investmentNpcName, "Sisa", System.StringComparison.OrdinalIgnoreCase)
                || string.Equals(investmentNpcName, "Tano", System.StringComparison.OrdinalIgnoreCase);
        }

        private void OpenDecisionPanel()
        {
            // Property offers use their own panel and their own confirm and success callbacks.
            if (offerType == NPCOfferType.BuyProperty)
            {
                OpenPropertyDecisionPanel();
                return;
            }

            if (decisionPanel == null)
            {
                // The resolved panel is stored in the serialized field, so later opens and
                // IsAnyDecisionOpen use it.
                decisionPanel = ResolveNPCOfferDecisionPanel();
                if (decisionPanel == null)
                {
                    Debug.LogWarning(name + ": No NPCOfferDecisionPanel referenced and no " + DecisionPanelObjectName + " found in the scene.");
                    return;
                }
            }

            // All texts are built when the panel opens, using the current _currentDay.
            // ApplyTransaction works out the price again at confirm time.
            string title = BuildDecisionTitle();
            string priceText = FormatCurrency(GetEffectivePrice());
            bool showItemRequirement = ShouldShowItemRequirement();
            // Icon and item name are filled only for item, investment and shoe offers. Repair
            // shows only title and price.
            Sprite icon = showItemRequirement ? GetOfferIcon() : null;
            string itemName = showItemRequirement ? BuildOfferDisplayName() : string.Empty;
            // For investments the quantity line gets the plain name, because BuildOfferDisplayName
            // may return the yield text instead.
            string quantityText = offerType == NPCOfferType.BuyInvestment ? GetOfferName() : BuildOfferDisplayName();

            // OnConfirm's bool reports success, and CompleteNPCOfferSuccessFlow runs the success
            // follow-up. GetLastFailureAlertMessage is passed as a delegate, so the panel reads
            // the message set during the confirm attempt, not a value captured now.
            decisionPanel.Show(
                title,
                priceText,
                icon,
                itemName,
                OnConfirm,
                OnDecline,
                BuildSuccessAlertMessage(),
                quantityText,
                decisionSuccessAlertDuration,
                CompleteNPCOfferSuccessFlow,
                GetLastFailureAlertMessage,
                GetCostIconOverride());
        }

        private NPCOfferDecisionPanel ResolveNPCOfferDecisionPanel()
        {
            // Lookup order: serialized reference, then the singleton, then a scene search by
            // DecisionPanelObjectName. Null when all three fail.
            if (decisionPanel != null)
            {
                return decisionPanel;
            }

            if (NPCOfferDecisionPanel.Instance != null)
            {
                return NPCOfferDecisionPanel.Instance;
            }

            GameObject panelObject = GameObject.Find(DecisionPanelObjectName);
            if (panelObject != null && panelObject.TryGetComponent(out NPCOfferDecisionPanel foundPanel))
            {
                return foundPanel;
            }

            return null;
        }

        private void OpenPropertyDecisionPanel()
        {
            // May instantiate the prefab. The result is cached in _propertyDecisionPanel, which
            // IsAnyDecisionOpen also reads.
            PropertyPurchaseDecisionPanel panel = ResolvePropertyDecisionPanel();
            if (panel == null)
            {
                Debug.LogWarning(name + ": No PropertyPurchaseDecisionPanel referenced and no prefab assigned.");
                return;
            }

            string title = string.IsNullOrEmpty(decisionTitle) ? BuildDefaultTitle() : decisionTitle;
            // Shows GetPropertyPrice with a fixed dollar template. This is the same amount
            // TryBuyProperty checks against common coins.
            string iconText = string.Format("${0}", GetPropertyPrice());

            panel.Show(
                title,
                iconText,
                BuildYieldDisplayText(),
                propertyPurchaseSuccessMessage,
                GetOfferName(),
                OnPropertyConfirm,
                OnDecline,
                propertyPurchaseSuccessAlertDuration,
                CompletePropertyPurchaseSuccessFlow);
        }

        private bool OnConfirm()
        {
            // Cleared so a message from an earlier failed attempt is not reported for this one.
            _lastFailureAlertMessage = null;
            return ApplyTransaction();
        }

        private void CompleteNPCOfferSuccessFlow()
        {
            // A starter-shoe sale leaves the offer open and shows the prompt again. The next
            // confirm then performs the actual upgrade at the upgrade price.
            if (_lastShoeTransactionBoughtMissingStarterShoes)
            {
                _lastShoeTransactionBoughtMissingStarterShoes = false;

                if (_playerInside)
                {
                    ShowBubble();
                    ShowPrompt();
                }

                return;
            }

            if (!oneShot)
            {
                return;
            }

            // Resetting the index here means the completed prompt is not tied to a follow-up
            // index.
            ResetInvestmentPromptSequence();
            _consumed = true;

            if (_playerInside)
            {
                ShowBubble();
                ShowPrompt();
            }
        }

        private bool OnPropertyConfirm()
        {
            // Unlike OnConfirm, no failure message is cleared here. Property failures are shown
            // through ShowOfferMessage instead.
            return ApplyTransaction();
        }

        private void CompletePropertyPurchaseSuccessFlow()
        {
            if (propertyObjectToActivateOnPurchase != null)
            {
                // The linked object is enabled first. For one-shot offers this NPC is then
                // deactivated, which runs OnDisable and removes the prompt.
                propertyObjectToActivateOnPurchase.SetActive(true);
            }

            if (oneShot)
            {
                _consumed = true;
                gameObject.SetActive(false);
            }
        }

        private void OnDecline()
        {
            // After a decline the main prompt shows again if the player is still inside.
            ResetInvestmentPromptSequence();
            if (_playerInside)
            {
                ShowBubble();
                ShowPrompt();
            }
        }

        private bool IsAnyDecisionOpen()
        {
            // Only the panel references this component holds are checked. The property panel
            // counts only after ResolvePropertyDecisionPanel has set it.
            return (decisionPanel != null && decisionPanel.IsOpen) ||
                   (_propertyDecisionPanel != null && _propertyDecisionPanel.IsOpen);
        }

        private void RefreshConsumedStateFromInventory()
        {
            // Polled every frame. It does nothing for repeatable offers or offers already
            // consumed.
            if (_consumed || !oneShot)
            {
                return;
            }

            // Non-shoe offers can only become consumed here through a repaired repair target.
            if (!IsShoeOffer())
            {
                RefreshConsumedStateFromRepairTarget();
                return;
            }

            // The completion item is only used to find the player inventory by its target
            // inventory name.
            InventoryItem offerItem = GetShoeOfferCompletionItem();
            if (offerItem == null)
            {
                return;
            }

            Inventory inventory = FindItemInventory(offerItem);
            if (inventory == null)
            {
                return;
            }

            // The offer counts as done when the player's best shoe level reaches the offered
            // level, even if those shoes came from elsewhere.
            if (IsShoeOfferAlreadySatisfied(inventory))
            {
                _consumed = true;
                ResetInvestmentPromptSequence();
            }
        }

        private bool ApplyTransaction()
        {
            // Each Try method returns true only after the item, target or state change and the
            // money movement both happened. Unknown types fail.
            switch (offerType)
            {
                case NPCOfferType.BuyItem:
                    return TryBuyItem();
                case NPCOfferType.SellItem:
                    return TrySellItem();
                case NPCOfferType.BuyInvestment:
                    return TryBuyInvestment();
                case NPCOfferType.BuyProperty:
                    return TryBuyProperty();
                case NPCOfferType.UpgradeShoes:
                    return TryUpgradeShoes();
                case NPCOfferType.Repair:
                    return TryRepair();
                default:
                    return false;
            }
        }

        private bool TryBuyItem()
        {
            if (item == null)
                return false;

            if (MoneyHandler.instance == null)
                return false;

            Inventory inventory = FindItemInventory(item);
            if (inventory == null)
                return false;

            // For non-shoe items this check returns false unless the offer type is UpgradeShoes,
            // so it blocks only shoe items the player already outclasses.
            if (IsShoeOfferAlreadySatisfied(inventory))
            {
                // Sets consumed only for one-shot offers. The notice goes through
                // ShowOfferMessage, not the panel failure text.
                _consumed = oneShot;
                ShowOfferMessage(
                    FormatMessage(shoeUpgradeAlreadyOwnedMessage, item.ItemName)
                );
                return false;
            }

            int priceToPay = GetEffectivePrice();
            if (!HasEnoughOfferMoney(priceToPay))
            {
                SetFailureAlertMessage(
                    FormatMessage(buyItemNotEnoughMoneyMessage, BuildOfferDisplayName(), GetPriceMessageArgument(priceToPay))
                );
                return false;
            }

            // The item is added before money is taken, so a failed AddItem (for example a full
            // inventory) costs nothing.
            if (!inventory.AddItem(item, quantity))
                return false;

            TakeOfferMoney(priceToPay);
            // Equips purchased shoes immediately. Other item types are ignored by
            // ApplyShoesIfNeeded.
            ApplyShoesIfNeeded(item);
            return true;
        }

        private bool TrySellItem()
        {
            if (item == null)
                return false;

            Inventory inventory = FindItemInventory(item);
            if (inventory == null)
                return false;

            // The quantity is checked before removal, so the player never gets partial sales.
            if (inventory.GetQuantity(item.ItemID) < quantity)
                return false;

            if (!inventory.RemoveItemByID(item.ItemID, quantity))
                return false;

            // Credits only after RemoveItemByID succeeds. The payment uses the same
            // ApplyOfferPricing as purchases.
            AddOfferMoney(GetEffectivePrice());
            return true;
        }

        private bool TryBuyInvestment()
        {
            // The item is resolved first because its investData.npc takes precedence over the
            // serialized investmentNPC.
            InvestmentItem itemToResolve = ResolveInvestmentItem();
            NPCInvestSO npcToResolve = ResolveInvestmentNPC(itemToResolve);

            if (npcToResolve == null)
            {
                Debug.LogWarning("[NPCOffer] Investment purchase failed: missing investmentNPC. offer=" + name, this);
                return false;
            }

            if (MoneyHandler.instance == null)
            {
                Debug.LogWarning("[NPCOffer] Investment purchase failed: missing MoneyHandler. npc=" + npcToResolve.npcName + " offer=" + name, this);
                return false;
            }

            InvestmentsStorage storageToResolve = ResolveInvestmentsStorage();
            if (storageToResolve == null)
            {
                Debug.LogWarning("[NPCOffer] Investment purchase failed: no InvestmentsStorage. npc=" + npcToResolve.npcName + " offer=" + name, this);
                return false;
            }

            // Storage data is keyed by the NPC's npcName string, so the asset's name must match
            // the map key exactly.
            if (!storageToResolve.InvestDataMap.TryGetValue(npcToResolve.npcName, out InvestData data))
            {
                Debug.LogWarning("[NPCOffer] Investment purchase failed: npc not in storage map npc=" + npcToResolve.npcName + " storage=" + storageToResolve.name + " instance=" + storageToResolve.GetInstanceID() + " offer=" + name, this);
                return false;
            }

            // Starter investments skip both the money check and the debit. Their price is still
            // computed for the log.
            bool isFreeStarterInvestment = data.IsStarterInvestment;
            // The price comes from the item's own investData first, then the storage entry, then
            // the investmentPrice field, clamped at 0 and then passed through ApplyOfferPricing.
            int priceToResolve = ApplyOfferPricing(GetInvestmentPrice(data, itemToResolve));
            if (!isFreeStarterInvestment && !HasEnoughOfferMoney(priceToResolve))
            {
                Debug.Log("[NPCOffer] Investment purchase blocked by money npc=" + npcToResolve.npcName + " price=" + priceToResolve + " current=" + MoneyHandler.instance.CoinsQuantity + " offer=" + name, this);
                SetFailureAlertMessage(
                    FormatMessage(investmentNotEnoughMoneyMessage, GetOfferName(), GetPriceMessageArgument(priceToResolve))
                );
                return false;
            }

            // The ownership check runs after the money check, so an owned investment with too
            // little money reports the money failure.
            if (data.InvestState == InvestStates.Bought || data.InvestState == InvestStates.Mortgaged)
            {
                Debug.Log("[NPCOffer] Investment already owned npc=" + npcToResolve.npcName + " state=" + data.InvestState + " storage=" + storageToResolve.name + " instance=" + storageToResolve.GetInstanceID() + " offer=" + name, this);
                return false;
            }

            if (!isFreeStarterInvestment)
            {
                // Money is taken before the state is set to Bought. Every check that can fail has
                // already passed at this point.
                TakeOfferMoney(priceToResolve);
            }
            storageToResolve.SetInvestmentState(npcToResolve, InvestStates.Bought, 0);
            Debug.Log("[NPCOffer] Bought investment npc=" + npcToResolve.npcName + " price=" + priceToResolve + " freeStarter=" + isFreeStarterInvestment + " currentInvestments=" + storageToResolve.DisplayCurrentInvestments().Count + " storage=" + storageToResolve.name + " instance=" + storageToResolve.GetInstanceID() + " offer=" + name, this);
            return true;
        }

        private bool TryBuyProperty()
        {
            if (propertyManager == null)
                return false;

            // A repeat purchase is stopped here with a message before any money check.
            if (propertyManager.IsOwned)
            {
                ShowOfferMessage(
                    FormatMessage(propertyAlreadyOwnedMessage, GetOfferName())
                );
                return false;
            }

            if (MoneyHandler.instance == null)
                return false;

            int cost = GetPropertyPrice();
            // Always compares the common coin balance with the raw property price, whatever the
            // currency override says.
            if (MoneyHandler.instance.CoinsQuantity < cost)
            {
                ShowOfferMessage(
                    FormatMessage(propertyPurchaseNotEnoughMoneyMessage, GetOfferName(), cost)
                );
                return false;
            }

            // This method takes no money itself. The cost goes to PurchaseProperty, and the sound
            // plays only when it reports success.
            bool purchased = propertyManager.PurchaseProperty(cost);
            if (purchased)
            {
                PlayPropertyPurchaseFeedback();
            }

            return purchased;
        }

        private bool TryUpgradeShoes()
        {
            // Reset at the start so only a starter-shoe sale in this attempt leaves it true.
            _lastShoeTransactionBoughtMissingStarterShoes = false;

            if (requiredShoes == null || upgradedShoes == null)
            {
                Debug.LogWarning("[NPCOffer] Shoe upgrade failed: missing required or upgraded shoe item. offer=" + name, this);
                return false;
            }

            if (MoneyHandler.instance == null)
                return false;

            Inventory inventory = FindItemInventory(upgradedShoes);
            if (inventory == null)
                return false;

            // This checks for the exact upgraded item. RefreshConsumedStateFromInventory instead
            // compares shoe levels.
            if (inventory.GetQuantity(upgradedShoes.ItemID) > 0)
            {
                ShowOfferMessage(
                    FormatMessage(shoeUpgradeAlreadyOwnedMessage, upgradedShoes.ItemName)
                );
                return false;
            }

            if (inventory.GetQuantity(requiredShoes.ItemID) < 1)
            {
                // ShouldSellMissingStarterShoes checks both counts again and the level-1
                // requirement. Otherwise the player is told which shoes are needed.
                if (ShouldSellMissingStarterShoes(inventory))
                {
                    return TryBuyMissingStarterShoes(inventory);
                }

                ShowOfferMessage(
                    FormatMessage(shoeUpgradeMissingItemMessage, requiredShoes.ItemName)
                );
                return false;
            }

            // Because the required shoes are owned here, IsOfferingMissingStarterShoesPurchase is
            // false and GetEffectivePrice gives the upgrade price.
            int priceToPay = GetEffectivePrice();
            if (!HasEnoughOfferMoney(priceToPay))
            {
                ShowOfferMessage(
                    FormatMessage(shoeUpgradeNotEnoughMoneyMessage, upgradedShoes.ItemName, GetPriceMessageArgument(priceToPay))
                );
                return false;
            }

            // The swap removes the old shoes first. If adding the upgrade then fails, the old pair
            // is put back and no money is taken.
            if (!inventory.RemoveItemByID(requiredShoes.ItemID, 1))
                return false;

            if (!inventory.AddItem(upgradedShoes, 1))
            {
                inventory.AddItem(requiredShoes, 1);
                return false;
            }

            TakeOfferMoney(priceToPay);
            ApplyShoesIfNeeded(upgradedShoes);

            return true;
        }

        private bool TryRepair()
        {
            if (repairTarget == null)
            {
                Debug.LogWarning("[NPCOffer] Repair failed: missing repair target. offer=" + name, this);
                return false;
            }

            // An already repaired target consumes a one-shot offer and shows a notice, without
            // charging.
            if (repairTarget.IsRepaired)
            {
                _consumed = oneShot;
                ShowOfferMessage(
                    FormatMessage(repairAlreadyCompletedMessage, GetOfferName())
                );
                return false;
            }

            int priceToPay = GetEffectivePrice();
            if (!HasEnoughOfferMoney(priceToPay))
            {
                SetFailureAlertMessage(
                    FormatMessage(repairNotEnoughMoneyMessage, GetOfferName(), GetPriceMessageArgument(priceToPay))
                );
                return false;
            }

            // A failed Repair call also consumes a one-shot offer, and no money is taken.
            if (!repairTarget.Repair())
            {
                _consumed = oneShot;
                return false;
            }

            TakeOfferMoney(priceToPay);
            return true;
        }

        private bool TryBuyMissingStarterShoes(Inventory inventory)
        {
            if (inventory == null || requiredShoes == null || MoneyHandler.instance == null)
                return false;

            // Uses the starter-shoe price, not the upgrade price, through the same currency
            // pricing.
            int missingShoesPrice = GetEffectiveMissingStarterShoesPrice();
            if (!HasEnoughOfferMoney(missingShoesPrice))
            {
                ShowOfferMessage(
                    FormatMessage(shoeUpgradeNotEnoughMoneyMessage, requiredShoes.ItemName, GetPriceMessageArgument(missingShoesPrice))
                );
                return false;
            }

            if (!inventory.AddItem(requiredShoes, 1))
                return false;

            TakeOfferMoney(missingShoesPrice);
            ApplyShoesIfNeeded(requiredShoes);
            // Set only after the shoes are added and paid for, so CompleteNPCOfferSuccessFlow
            // keeps the upgrade offer available.
            _lastShoeTransactionBoughtMissingStarterShoes = true;

            return true;
        }

        private bool ShouldSellMissingStarterShoes(Inventory inventory)
        {
            // Both counts are read from the upgraded shoes' target inventory. The sale applies
            // only for level-1 required shoes when the player owns neither pair.
            return offerType == NPCOfferType.UpgradeShoes
                   && sellMissingStarterShoes
                   && requiredShoes != null
                   && requiredShoes.shoeLevel == 1
                   && upgradedShoes != null
                   && inventory != null
                   && inventory.GetQuantity(requiredShoes.ItemID) < 1
                   && inventory.GetQuantity(upgradedShoes.ItemID) < 1;
        }

        private bool IsShoeOffer()
        {
            // True for BuyItem/SellItem offers whose item is a ShoeInventory, and for every
            // UpgradeShoes offer.
            return item is ShoeInventory || offerType == NPCOfferType.UpgradeShoes;
        }

        private InventoryItem GetShoeOfferCompletionItem()
        {
            if (offerType == NPCOfferType.UpgradeShoes)
            {
                // Prefers the upgraded shoes. It only serves to find the inventory.
                return upgradedShoes != null ? upgradedShoes : requiredShoes;
            }

            return item;
        }

        private bool IsShoeOfferAlreadySatisfied(Inventory inventory)
        {
            if (inventory == null)
            {
                return false;
            }

            if (item is ShoeInventory singleShoeOffer)
            {
                // Example: an offer of level-2 shoes is already satisfied when the player owns
                // level-3 shoes.
                return GetBestOwnedShoeLevel(inventory) >= singleShoeOffer.shoeLevel;
            }

            return offerType == NPCOfferType.UpgradeShoes
                   && upgradedShoes != null
                   && GetBestOwnedShoeLevel(inventory) >= upgradedShoes.shoeLevel;
        }

        private int GetBestOwnedShoeLevel(Inventory inventory)
        {
            if (inventory == null || inventory.Content == null)
            {
                return 0;
            }

            int bestLevel = 0;
            // Scans every slot. Empty slots and non-shoe items fail the pattern match, so an
            // inventory with no shoes gives level 0.
            for (int i = 0; i < inventory.Content.Length; i++)
            {
                if (inventory.Content[i] is ShoeInventory ownedShoes && ownedShoes.shoeLevel > bestLevel)
                {
                    bestLevel = ownedShoes.shoeLevel;
                }
            }

            return bestLevel;
        }

        private InvestmentsStorage ResolveInvestmentsStorage()
        {
            if (investmentsStorage != null)
            {
                return investmentsStorage;
            }

            // A failed search leaves the field null, so the scene is searched again on the next
            // call.
            investmentsStorage = FindObjectOfType<InvestmentsStorage>();
            return investmentsStorage;
        }

        private Inventory FindItemInventory(InventoryItem inventoryItem)
        {
            // Only the first registered player's ID is used. Callers must pass a non-null item,
            // because its TargetInventoryName is read without a check.
            LevelManager levelManager = MMSingleton<LevelManager>.Instance;
            if (levelManager == null || levelManager.Players == null || levelManager.Players.Count == 0)
            {
                return null;
            }

            string playerId = levelManager.Players[0].PlayerID;
            if (string.IsNullOrEmpty(playerId))
            {
                return null;
            }

            return Inventory.FindInventory(inventoryItem.TargetInventoryName, playerId);
        }

        private int GetEffectivePrice()
        {
            return ApplyOfferPricing(GetBaseEffectivePrice());
        }

        private int GetBaseEffectivePrice()
        {
            // Base price by offer kind. Properties and investments read their own data, and all
            // kinds fall back to the price field.
            if (offerType == NPCOfferType.BuyInvestment)
            {
                return GetInvestmentPrice();
            }

            if (offerType == NPCOfferType.BuyProperty)
            {
                return GetPropertyPrice();
            }

            if (offerType == NPCOfferType.UpgradeShoes)
            {
                // While the starter-shoe sale applies, the UpgradeShoes offer is priced as that
                // sale.
                if (IsOfferingMissingStarterShoesPurchase())
                {
                    return GetMissingStarterShoesPrice();
                }

                return shoeUpgradePrice;
            }

            if (offerType == NPCOfferType.Repair)
            {
                return repairPrice;
            }

            return price;
        }

        private int GetEffectiveMissingStarterShoesPrice()
        {
            return ApplyOfferPricing(GetMissingStarterShoesPrice());
        }

        private int ApplyOfferPricing(int basePrice)
        {
            // Negative base prices become 0. Without the currency override that clamped value is
            // the final price, so a base of 120 stays 120.
            int normalizedBasePrice = Mathf.Max(0, basePrice);

            if (!overrideOfferCurrency)
            {
                return normalizedBasePrice;
            }

            // A price configured in Level3InflationController wins. The legacy calculator with
            // this component's multipliers is the fallback.
            if (Level3InflationController.TryGetPrice(normalizedBasePrice, offerCurrency, applyInflationToOfferPrice, inflationProfile, _currentDay, out int configuredPrice))
            {
                return configuredPrice;
            }

            return Level3InflationPriceCalculator.GetLegacyPrice(
                normalizedBasePrice,
                _currentDay,
                offerCurrency,
                applyInflationToOfferPrice,
                offerInflationMultiplier,
                orcItemPrizeMultiplier,
                itemScalizationMultiplier);
        }

        private MoneyType GetTransactionCurrency()
        {
            // Currency for every money check, debit, credit and format. It is common unless the
            // override is on.
            return overrideOfferCurrency ? offerCurrency : MoneyType.Common;
        }

        private bool HasEnoughOfferMoney(int amount)
        {
            if (MoneyHandler.instance == null)
            {
                return false;
            }

            // Checks only the balance of the transaction currency. Without MoneyHandler the answer
            // is always "not enough".
            return GetTransactionCurrency() == MoneyType.Orc
                ? MoneyHandler.instance.OrcCoinsQuantity >= amount
                : MoneyHandler.instance.CoinsQuantity >= amount;
        }

        private void TakeOfferMoney(int amount)
        {
            if (GetTransactionCurrency() == MoneyType.Orc)
            {
                // Orc debits go through the instance and do nothing when it is missing. Common
                // debits use the static helper.
                MoneyHandler.instance?.LessOrcMoney(amount, ItemSourceType.NPCDialogue);
                return;
            }

            MoneyHandler.LessMoneyToPlayer(amount, ItemSourceType.NPCDialogue);
        }

        private void AddOfferMoney(int amount)
        {
            if (GetTransactionCurrency() == MoneyType.Orc)
            {
                MoneyHandler.instance?.AddOrcMoney(amount, ItemSourceType.NPCDialogue);
                return;
            }

            MoneyHandler.AddMoneyToPlayer(amount, ItemSourceType.NPCDialogue);
        }

        private string FormatCurrency(int amount)
        {
            // Example: common currency with "${0}" and 150 gives "$150".
            string format = GetTransactionCurrency() == MoneyType.Orc ? orcCurrencyFormat : commonCurrencyFormat;
            if (string.IsNullOrWhiteSpace(format))
            {
                format = "{0}";
            }

            return FormatMessage(format, amount);
        }

        private Sprite GetCostIconOverride()
        {
            // A custom cost icon is supplied only for Orc prices. Otherwise null is passed.
            return GetTransactionCurrency() == MoneyType.Orc ? orcCurrencyIcon : null;
        }

        private object GetPriceMessageArgument(int amount)
        {
            // Without the override the raw number goes into the message, so the "$" already in the
            // template applies. With it, the currency-formatted string is passed.
            return overrideOfferCurrency ? FormatCurrency(amount) : amount;
        }

        private Sprite GetOfferIcon()
        {
            if (offerType == NPCOfferType.BuyInvestment)
            {
                // Investment icons come from the resolved InvestmentItem. Properties and repairs
                // have no icon.
                InvestmentItem resolvedInvestmentItem = ResolveInvestmentItem();
                return resolvedInvestmentItem != null ? resolvedInvestmentItem.Icon : null;
            }

            if (offerType == NPCOfferType.BuyProperty)
            {
                return null;
            }

            if (offerType == NPCOfferType.Repair)
            {
                return null;
            }

            if (offerType == NPCOfferType.UpgradeShoes)
            {
                // Shows the starter shoes while that sale applies, otherwise the upgraded pair.
                ShoeInventory offeredShoes = IsOfferingMissingStarterShoesPurchase() ? requiredShoes : upgradedShoes;
                return offeredShoes != null ? offeredShoes.Icon : null;
            }

            return item != null ? item.Icon : null;
        }

        private bool ShouldShowItemRequirement()
        {
            return offerType == NPCOfferType.BuyItem || offerType == NPCOfferType.SellItem || offerType == NPCOfferType.BuyInvestment || offerType == NPCOfferType.UpgradeShoes;
        }

        private string GetOfferName()
        {
            // Investment names fall back from the item's name to the NPC's npcName, and then to an
            // empty string.
            if (offerType == NPCOfferType.BuyInvestment)
            {
                InvestmentItem resolvedInvestmentItem = ResolveInvestmentItem();
                if (resolvedInvestmentItem != null && !string.IsNullOrWhiteSpace(resolvedInvestmentItem.ItemName))
                {
                    return resolvedInvestmentItem.ItemName;
                }

                NPCInvestSO resolvedInvestmentNpc = ResolveInvestmentNPC(resolvedInvestmentItem);
                return resolvedInvestmentNpc != null ? resolvedInvestmentNpc.npcName : string.Empty;
            }

            if (offerType == NPCOfferType.BuyProperty)
            {
                return propertyManager != null ? propertyManager.PropertyName : string.Empty;
            }

            if (offerType == NPCOfferType.UpgradeShoes)
            {
                ShoeInventory offeredShoes = IsOfferingMissingStarterShoesPurchase() ? requiredShoes : upgradedShoes;
                return offeredShoes != null ? offeredShoes.ItemName : string.Empty;
            }

            if (offerType == NPCOfferType.Repair)
            {
                if (!string.IsNullOrWhiteSpace(repairDisplayName))
                {
                    return repairDisplayName;
                }

                // A blank repairDisplayName falls back to this GameObject's name.
                return name;
            }

            return item != null ? item.ItemName : string.Empty;
        }

        private int GetMissingStarterShoesPrice()
        {
            // Example: 100 gives 100. With 0 and a store prize of 80 the result is 80. A negative
            // store prize gives 0.
            if (missingStarterShoesPrice > 0)
            {
                return missingStarterShoesPrice;
            }

            if (requiredShoes == null)
            {
                return 0;
            }

            return Mathf.Max(0, requiredShoes.PrizeInStore);
        }

        private int GetPropertyPrice()
        {
            // -1 by default, so PurchaseCost is used. 0 or more overrides it, and 0 makes the
            // property free.
            if (propertyPriceOverride >= 0)
            {
                return propertyPriceOverride;
            }

            if (propertyManager == null)
            {
                return 0;
            }

            return propertyManager.PurchaseCost;
        }

        private int GetInvestmentPrice()
        {
            InvestmentItem resolvedInvestmentItem = ResolveInvestmentItem();
            // May scan Resources and search the scene for the storage, because both resolvers are
            // lazy.
            InvestData resolvedInvestData = ResolveInvestmentData();
            return GetInvestmentPrice(resolvedInvestData, resolvedInvestmentItem);
        }

        private int GetInvestmentPrice(InvestData data, InvestmentItem resolvedItem)
        {
            // The item's own investData wins over the storage entry, and the legacy
            // investmentPrice is the last fallback. Every branch is clamped at 0.
            if (resolvedItem != null && resolvedItem.investData != null)
            {
                return Mathf.Max(0, resolvedItem.investData.investMoney);
            }

            if (data != null)
            {
                return Mathf.Max(0, data.investMoney);
            }

            return Mathf.Max(0, investmentPrice);
        }

        private string BuildDefaultTitle()
        {
            switch (offerType)
            {
                case NPCOfferType.BuyItem:
                    // Example: quantity 3 gives "¿Comprar 3x <name>?". Quantities of 0 or 1 omit
                    // the prefix.
                    return quantity <= 1 ? "¿Comprar " + GetOfferName() + "?" : $"¿Comprar {quantity}x {GetOfferName()}?";
                case NPCOfferType.SellItem:
                    return quantity <= 1 ? "¿Vender " + GetOfferName() + "?" : $"¿Vender {quantity}x {GetOfferName()}?";
                case NPCOfferType.BuyInvestment:
                    return "¿Invertir en " + GetOfferName() + "?";
                case NPCOfferType.BuyProperty:
                    return "¿Comprar " + GetOfferName() + "?";
                case NPCOfferType.UpgradeShoes:
                    return "¿Mejorar a " + GetOfferName() + "?";
                case NPCOfferType.Repair:
                    return "¿Reparar " + GetOfferName() + "?";
                default:
                    return string.Empty;
            }
        }

        private string BuildDecisionTitle()
        {
            // While the starter shoes are sold, their title takes precedence over decisionTitle.
            if (offerType == NPCOfferType.UpgradeShoes && IsOfferingMissingStarterShoesPurchase())
            {
                return string.IsNullOrEmpty(missingStarterShoesDecisionTitle)
                    ? "¿Comprar " + GetOfferName() + "?"
                    : missingStarterShoesDecisionTitle;
            }

            // A custom decisionTitle replaces the generated one for every other case.
            return string.IsNullOrEmpty(decisionTitle) ? BuildDefaultTitle() : decisionTitle;
        }

        private string BuildOfferDisplayName()
        {
            string offerName = GetOfferName();
            if (string.IsNullOrEmpty(offerName))
            {
                return string.Empty;
            }

            // With yield display on, investment offers show the yield text instead of the name.
            // The name is kept if the yield text is blank.
            if (offerType == NPCOfferType.BuyInvestment && showInvestmentYieldOnOffer)
            {
                string yieldText = BuildInvestmentYieldDisplayText();
                if (!string.IsNullOrWhiteSpace(yieldText))
                {
                    return yieldText;
                }
            }

            if ((offerType == NPCOfferType.BuyItem || offerType == NPCOfferType.SellItem) && quantity > 1)
            {
                return $"{quantity}x {offerName}";
            }

            return offerName;
        }

        private string BuildSuccessAlertMessage()
        {
            // Prefix for the panel's success alert. Property offers use
            // propertyPurchaseSuccessMessage on their own panel.
            switch (offerType)
            {
                case NPCOfferType.BuyItem:
                    return "Acabas de comprar";
                case NPCOfferType.SellItem:
                    return "Acabas de vender";
                case NPCOfferType.BuyInvestment:
                    return "Acabas de invertir en";
                case NPCOfferType.UpgradeShoes:
                    return IsOfferingMissingStarterShoesPurchase() ? "Acabas de comprar" : "Acabas de mejorar a";
                case NPCOfferType.Repair:
                    return "Acabas de reparar";
                default:
                    return "Transacción exitosa";
            }
        }

        private void RefreshConsumedStateFromRepairTarget()
        {
            // Only Repair offers with a target are checked. Called from the per-frame refresh when
            // the offer is not a shoe offer.
            if (offerType != NPCOfferType.Repair || repairTarget == null)
            {
                return;
            }

            if (repairTarget.IsRepaired)
            {
                _consumed = true;
                ResetInvestmentPromptSequence();
            }
        }

        private void ApplyShoesIfNeeded(InventoryItem inventoryItem)
        {
            // Non-shoe items are ignored, and nothing is applied when no player object can be
            // found.
            if (inventoryItem is not ShoeInventory shoeInventory)
                return;

            GameObject receiver = ResolvePlayerObject();
            if (receiver == null)
                return;

            shoeInventory.ApplyTo(receiver);

            // After applying the bought pair, the progression applier, if present, recomputes from
            // the best owned shoes.
            PlayerShoeProgressionApplier progressionApplier = receiver.GetComponent<PlayerShoeProgressionApplier>();
            if (progressionApplier != null)
            {
                progressionApplier.ApplyBestOwnedShoes();
            }
        }

        private bool IsOfferingMissingStarterShoesPurchase()
        {
            if (offerType != NPCOfferType.UpgradeShoes || requiredShoes == null || upgradedShoes == null)
                return false;

            // Reads inventory counts on every call, so price, title, icon and name switch as soon
            // as the player's shoes change.
            Inventory inventory = FindItemInventory(upgradedShoes);
            return ShouldSellMissingStarterShoes(inventory);
        }

        private GameObject ResolvePlayerObject()
        {
            // Prefers the body of the collider that entered the trigger. The first LevelManager
            // player is the fallback.
            if (_playerCollider != null)
            {
                return _playerCollider.attachedRigidbody != null
                    ? _playerCollider.attachedRigidbody.gameObject
                    : _playerCollider.gameObject;
            }

            LevelManager levelManager = MMSingleton<LevelManager>.Instance;
            if (levelManager == null || levelManager.Players == null || levelManager.Players.Count == 0)
                return null;

            return levelManager.Players[0] != null ? levelManager.Players[0].gameObject : null;
        }

        private string BuildYieldDisplayText()
        {
            // Empty unless this is a property offer with yield display on and a manager assigned.
            if (offerType != NPCOfferType.BuyProperty || !showPropertyBaseYieldOnOffer || propertyManager == null)
            {
                return string.Empty;
            }

            return FormatMessage(propertyBaseYieldMessage, GetPropertyBaseYield());
        }

        private string BuildInvestmentYieldDisplayText()
        {
            if (offerType != NPCOfferType.BuyInvestment || !showInvestmentYieldOnOffer)
            {
                return string.Empty;
            }

            // Uses storage data when available, so the estimate comes from
            // GetProjectedReturnEstimate on the live storage entry.
            InvestData resolvedInvestData = ResolveInvestmentData();
            if (resolvedInvestData == null)
            {
                return string.Empty;
            }

            return FormatMessage(investmentYieldMessage, resolvedInvestData.GetProjectedReturnEstimate());
        }

        private int GetPropertyBaseYield()
        {
            if (propertyManager == null)
            {
                return 0;
            }

            FarmSettingsSO settings = propertyManager.Settings;
            // The settings' base daily amount is used when settings exist, otherwise the manager's
            // CurrentYield.
            return settings != null ? settings.baseDailyEarned : propertyManager.CurrentYield;
        }

        private InvestData ResolveInvestmentData()
        {
            // Without a storage, or when the NPC is missing from its map, falls back to the item's
            // own investData.
            InvestmentsStorage storage = ResolveInvestmentsStorage();
            if (storage == null)
            {
                return ResolveInvestmentItem()?.investData;
            }

            NPCInvestSO resolvedNpc = ResolveInvestmentNPC(ResolveInvestmentItem());
            if (resolvedNpc == null)
            {
                return ResolveInvestmentItem()?.investData;
            }

            return storage.InvestDataMap.TryGetValue(resolvedNpc.npcName, out InvestData data)
                ? data
                : ResolveInvestmentItem()?.investData;
        }

        private NPCInvestSO ResolveInvestmentNPC(InvestmentItem resolvedItem)
        {
            // The item's NPC takes precedence over the serialized investmentNPC.
            if (resolvedItem != null && resolvedItem.investData != null && resolvedItem.investData.npc != null)
            {
                return resolvedItem.investData.npc;
            }

            return investmentNPC;
        }

        private InvestmentItem ResolveInvestmentItem()
        {
            if (investmentItem != null)
                return investmentItem;

            if (investmentNPC == null)
                return null;

            // Scans every InvestmentItem under the Resources "Items" path, matching by reference
            // or by case-insensitive npcName.
            InvestmentItem[] resolvedItems = Resources.LoadAll<InvestmentItem>("Items");
            for (int i = 0; i < resolvedItems.Length; i++)
            {
                InvestmentItem candidate = resolvedItems[i];
                if (candidate == null || candidate.investData == null || candidate.investData.npc == null)
                    continue;

                if (candidate.investData.npc == investmentNPC || string.Equals(candidate.investData.npc.npcName, investmentNPC.npcName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The match is cached in the serialized field, so later calls skip the scan.
                    // With no match every call scans again.
                    investmentItem = candidate;
                    return investmentItem;
                }
            }

            return null;
        }

        private string FormatMessage(string template, params object[] args)
        {
            // A blank template gives an empty string, which ShowOfferMessage and ShowPrompt then
            // skip.
            if (string.IsNullOrWhiteSpace(template))
                return string.Empty;

            try
            {
                return string.Format(template, args);
            }
            catch (System.FormatException)
            {
                // Example: "{1}" with a single argument throws FormatException, so the template is
                // returned unchanged.
                return template;
            }
        }

        private void ShowOfferMessage(string message)
        {
            // Blank messages are dropped, so a missing template never sends an empty notice.
            if (string.IsNullOrWhiteSpace(message))
                return;

            InvestmentMessageEvent.Trigger(message, speakerPortrait);
        }

        private void SetFailureAlertMessage(string message)
        {
            _lastFailureAlertMessage = message;
        }

        private string GetLastFailureAlertMessage()
        {
            return _lastFailureAlertMessage;
        }

        private PropertyPurchaseDecisionPanel ResolvePropertyDecisionPanel()
        {
            if (_propertyDecisionPanel != null)
            {
                return _propertyDecisionPanel;
            }

            // Lookup order: cached reference, then the singleton, then a new instance of the
            // prefab. A created instance is cached, so each component creates at most one.
            _propertyDecisionPanel = PropertyPurchaseDecisionPanel.Instance;
            if (_propertyDecisionPanel != null)
            {
                return _propertyDecisionPanel;
            }

            if (propertyDecisionPanelPrefab == null)
            {
                return null;
            }

            _propertyDecisionPanel = Instantiate(propertyDecisionPanelPrefab);
            return _propertyDecisionPanel;
        }

        private void PlayPropertyPurchaseFeedback()
        {
            if (propertyPurchaseSfx == null)
            {
                return;
            }

            // Plays on the assigned source, then on an AudioSource on this object. Without either
            // it uses PlayClipAtPoint at the NPC's position.
            AudioSource source = propertyPurchaseAudioSource != null ? propertyPurchaseAudioSource : GetComponent<AudioSource>();
            if (source != null)
            {
                source.PlayOneShot(propertyPurchaseSfx);
            }
            else
            {
                AudioSource.PlayClipAtPoint(propertyPurchaseSfx, transform.position);
            }
        }

        /// <summary>
        /// Only Night events, which start a new day, are used. The stored day feeds ApplyOfferPricing, so inflated prices
        /// change once per in-game day. Before the first Night arrives, the day is 0.
        /// </summary>
        public void OnMMEvent(TimeOfDayEvent eventType)
        {
            if (eventType.EventType == TimeOfDay.Night)
            {
                _currentDay = eventType.CurrentDay;
            }
        }

        private bool WasInteractReleased()
        {
            // The InputManager's ButtonUp is checked first. The raw key is still accepted when
            // that check fails, so either source can trigger.
            if (MMSingleton<InputManager>.Instance != null && MMSingleton<InputManager>.Instance.InteractButton != null
                && MMSingleton<InputManager>.Instance.InteractButton.State.CurrentState == MMInput.ButtonStates.ButtonUp)
            {
                return true;
            }

            return Input.GetKeyUp(interactKey);
        }

        private bool IsInteractHeld()
        {
            // When the InputManager button exists, only its state counts. The raw key is read only
            // without it.
            if (MMSingleton<InputManager>.Instance != null && MMSingleton<InputManager>.Instance.InteractButton != null)
            {
                MMInput.ButtonStates currentState = MMSingleton<InputManager>.Instance.InteractButton.State.CurrentState;
                return currentState == MMInput.ButtonStates.ButtonDown || currentState == MMInput.ButtonStates.ButtonPressed;
            }

            return Input.GetKey(interactKey);
        }

        private void ShowBubble()
        {
            if (bubbleSprite == null)
                return;

            bubbleSprite.gameObject.SetActive(true);
            bubbleSprite.transform.localPosition = _bubbleInitialPos;

            // Cancels running tweens first so repeated calls do not stack loops, and restarts from
            // the rest position.
            LeanTween.cancel(bubbleSprite.gameObject);
            float duration = 1f / Mathf.Max(bounceSpeed, 0.1f);
            LeanTween.moveLocalY(bubbleSprite.gameObject, _bubbleInitialPos.y + bounceHeight, duration * 0.3f)
                .setEaseOutQuad()
                .setLoopPingPong();
        }

        private void HideBubble()
        {
            if (bubbleSprite == null)
                return;

            // Cancels the loop and restores the rest position before hiding, so the next show
            // starts from the same point.
            LeanTween.cancel(bubbleSprite.gameObject);
            bubbleSprite.transform.localPosition = _bubbleInitialPos;
            bubbleSprite.gameObject.SetActive(false);
        }

        private void ShowPrompt()
        {
            // The subtitle is shown only if ConversationRuntimeGuard accepts it. The flag lets
            // HidePrompt hide only a subtitle this component showed.
            string message = _consumed ? completedPromptMessage : GetCurrentPromptMessage();
            if (string.IsNullOrEmpty(message))
                return;

            if (ConversationRuntimeGuard.Instance.TryShowManualSubtitle(this, "NPCOfferInteractable", speakerName, speakerPortrait, message))
            {
                _isShowingPrompt = true;
            }
        }

        private string GetCurrentPromptMessage()
        {
            // Index 0, and every non-investment offer, uses promptMessage. A blank follow-up also
            // falls back to it.
            if (offerType != NPCOfferType.BuyInvestment || _investmentPromptIndex <= 0)
            {
                return promptMessage;
            }

            string followUpPrompt = GetInvestmentFollowUpPrompt(_investmentPromptIndex - 1);
            return string.IsNullOrWhiteSpace(followUpPrompt) ? promptMessage : followUpPrompt;
        }

        private bool TryAdvanceInvestmentPrompt()
        {
            if (offerType != NPCOfferType.BuyInvestment)
            {
                return false;
            }

            int promptCount = GetInvestmentPromptCount();
            // Advances until the index reaches count - 1. With no follow-ups the count is 1 and it
            // never advances.
            if (_investmentPromptIndex >= promptCount - 1)
            {
                return false;
            }

            _investmentPromptIndex++;
            return true;
        }

        private int GetInvestmentPromptCount()
        {
            // Counts the main prompt plus non-blank entries among the first two follow-ups, so the
            // result is 1 to 3.
            int count = 1;
            int followUpCount = Mathf.Min(2, investmentFollowUpPromptMessages != null ? investmentFollowUpPromptMessages.Length : 0);

            for (int i = 0; i < followUpCount; i++)
            {
                if (!string.IsNullOrWhiteSpace(investmentFollowUpPromptMessages[i]))
                {
                    count++;
                }
            }

            return count;
        }

        private string GetInvestmentFollowUpPrompt(int nonEmptyFollowUpIndex)
        {
            if (investmentFollowUpPromptMessages == null)
            {
                return string.Empty;
            }

            int currentNonEmptyIndex = 0;
            int followUpCount = Mathf.Min(2, investmentFollowUpPromptMessages.Length);

            // Maps a position among non-blank entries to the array. For ["", "B"], index 0 returns
            // "B".
            for (int i = 0; i < followUpCount; i++)
            {
                string followUpPrompt = investmentFollowUpPromptMessages[i];
                if (string.IsNullOrWhiteSpace(followUpPrompt))
                {
                    continue;
                }

                if (currentNonEmptyIndex == nonEmptyFollowUpIndex)
                {
                    return followUpPrompt;
                }

                currentNonEmptyIndex++;
            }

            return string.Empty;
        }

        private void ResetInvestmentPromptSequence()
        {
            _investmentPromptIndex = 0;
        }

        private void HidePrompt()
        {
            // Does nothing unless this component's own subtitle is showing.
            if (!_isShowingPrompt)
                return;

            ConversationRuntimeGuard.Instance.HideManualSubtitle(this);
            _isShowingPrompt = false;
        }
    }
}
