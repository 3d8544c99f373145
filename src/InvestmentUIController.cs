/*
 * Builds an investment menu panel from two sources: the list it is handed plus the investments of
 * every active InvestmentsStorage in the scene, merged without npc-name duplicates. It spawns one
 * card per investment from a template and shows the selected investment's stats. It also shows a
 * financial overview that adds owned properties, farm task debts and scene loan-shark loans.
 * SelectInvestment is the hub: it closes prompts, highlights the matching card and refreshes
 * stats, overview and buttons. Visibility depends on CanvasGroup alpha, and Update hides or
 * restores two shared inventory objects when it changes. Unassigned references are found by child
 * name, and callbacks are added on enable and removed on disable.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Inherits the money value it checks (_currentMoney) and the base OnDisable from
/// InventoryInvestmentUIController; everything else the panel needs is held in the fields below,
/// either assigned in the inspector or filled in by AutoResolveReferences.
/// </summary>
public class InvestmentUIController : InventoryInvestmentUIController
{
	/// <summary>
	/// Cards are cloned from investmentCardTemplate into investmentGrid; the template itself is
	/// kept inactive so it never shows as a card.
	/// </summary>
	[Header("Investment Grid")]
	[SerializeField] private Transform investmentGrid;
	[SerializeField] private GameObject investmentCardTemplate;
	[SerializeField] private TextMeshProUGUI emptyGridText;
	/// <summary>
	/// When true, grid population and each scene storage's investment count are written to the
	/// console.
	/// </summary>
	[SerializeField] private bool debugGridPopulation = true;

	/// <summary>
	/// Text and image targets for the selected investment; any left unassigned are searched for by
	/// name under the Investment_InfoSection child.
	/// </summary>
	[Header("Stats")]
	[SerializeField] private GameObject statsPanel;
	[SerializeField] private TextMeshProUGUI investmentNameText;
	[SerializeField] private TextMeshProUGUI descriptionText;
	[SerializeField] private TextMeshProUGUI currentYieldValueText;
	[SerializeField] private TextMeshProUGUI currentReturnValueText;
	[SerializeField] private TextMeshProUGUI totalReturnValueText;
	[SerializeField] private TextMeshProUGUI sellValueText;
	[SerializeField] private TextMeshProUGUI volatilityText;
	[SerializeField] private TextMeshProUGUI marketStateText;
	[SerializeField] private Image volatilityBackgroundImage;
	[SerializeField] private Image marketStateBackgroundImage;
	[SerializeField] private TextMeshProUGUI investmentProgressText;
	[SerializeField] private Image investmentIconImage;
	[SerializeField] private Image investmentProgressBar;

	/// <summary>
	/// Each value text is searched for inside a same-named container under this panel when not
	/// assigned.
	/// </summary>
	[Header("Financial Overview")]
	[SerializeField] private TextMeshProUGUI totalAssetsValueText;
	[SerializeField] private TextMeshProUGUI totalIncomeValueText;
	[SerializeField] private TextMeshProUGUI netWorthValueText;
	[SerializeField] private TextMeshProUGUI dailyDebtValueText;
	[SerializeField] private TextMeshProUGUI totalDebtValueText;
	/// <summary>
	/// Multiplier applied to a completed farm task's coin and material value when the task's own
	/// valuationPremiumMultiplier is negative; a negative value here counts as zero.
	/// </summary>
	[SerializeField] private float propertyTaskValuationPremium = 1.25f;
	/// <summary>
	/// Flat value for a completed task whose only requirement is materials worth nothing in store,
	/// used when the task's itemOnlyValuationPremium is negative.
	/// </summary>
	[SerializeField] private int itemOnlyTaskValuationPremium = 25;
	/// <summary>
	/// Resolved lazily through PropertiesStorage.GetOrCreate when not assigned; supplies owned
	/// properties, their settings and their saved state.
	/// </summary>
	[SerializeField] private PropertiesStorage propertiesStorage;
	/// <summary>
	/// When present and reporting a positive DailyDebt, its figure replaces the daily debt summed
	/// from mortgaged investments in the overview.
	/// </summary>
	[SerializeField] private MoneyInvestmentManager investmentManager;

	/// <summary>
	/// moneyFormat and percentFormat are composite format strings with a single {0} slot; with the
	/// defaults, 150 becomes "$ 150" and 2.5f becomes "2.50%".
	/// </summary>
	[Header("Formatting")]
	[SerializeField] private string moneyFormat = "$ {0}";
	[SerializeField] private string percentFormat = "{0:0.00}%";
	[SerializeField] private string emptyNameText = "Sin inversiones";
	[SerializeField] private string emptyDescriptionText = "haz tu primera inversión para activar este menú";
	[SerializeField] private string emptyGridMessage = "haz tu primera inversión para activar este menú";
	/// <summary>
	/// When true, a refresh that loses the current selection, and a sale, select the first
	/// investment in the list instead of leaving nothing selected.
	/// </summary>
	[SerializeField] private bool selectFirstInvestmentOnRefresh = true;
	/// <summary>
	/// Volatility backgrounds blend from the image's original color through the mid color at 50
	/// percent to the high color at 100 percent.
	/// </summary>
	[SerializeField] private Color volatilityMidColor = Color.yellow;
	[SerializeField] private Color volatilityHighColor = Color.red;

	/// <summary>
	/// Each action has a uGUI Button and a BaseElementInteractable; the interactable is only
	/// listened to and shown when its Button is missing.
	/// </summary>
	[Header("Action Buttons")]
	[SerializeField] private Button contributeButton;
	[SerializeField] private Button sellButton;
	[SerializeField] private BaseElementInteractable contributeInteractable;
	[SerializeField] private BaseElementInteractable sellInteractable;

	[Header("Contribute Prompt")]
	[SerializeField] private GameObject contributePrompt;
	[SerializeField] private TMP_InputField contributeInputField;
	[SerializeField] private TextMeshProUGUI contributeProgressText;
	[SerializeField] private TextMeshProUGUI contributePromptInvestmentNameText;
	[SerializeField] private Image contributeProgressBar;
	[SerializeField] private Button confirmContributeButton;
	[SerializeField] private Button cancelContributeButton;
	[SerializeField] private BaseElementInteractable confirmContributeInteractable;
	[SerializeField] private BaseElementInteractable cancelContributeInteractable;

	[Header("Sell Prompt")]
	[SerializeField] private GameObject sellPrompt;
	[SerializeField] private TextMeshProUGUI sellPromptInvestmentNameText;
	[SerializeField] private Button confirmSellButton;
	[SerializeField] private Button cancelSellButton;
	[SerializeField] private BaseElementInteractable confirmSellInteractable;
	[SerializeField] private BaseElementInteractable cancelSellInteractable;

	/// <summary>
	/// Objects outside this panel that are turned off while the panel is visible and returned to
	/// their earlier active state afterwards.
	/// </summary>
	[Header("Shared Inventory UI")]
	[SerializeField] private GameObject informationObjectToHide;
	[SerializeField] private GameObject cashProfileObjectToHide;

	/// <summary>
	/// Cards spawned for the current list, kept so they can be destroyed on rebuild and have their
	/// highlight updated on selection.
	/// </summary>
	private readonly List<InvestmentCardView> _spawnedCards = new List<InvestmentCardView>();
	/// <summary>
	/// The merged investment list shown in the grid and summed in the overview; it is rebuilt on
	/// each ShowInvestmentInventory and shrunk by a sale.
	/// </summary>
	private readonly List<InvestData> _investments = new List<InvestData>();
	private CanvasGroup _canvasGroup;
	private InvestData _selectedInvestment;
	/// <summary>
	/// Last visibility seen by Update, so shared objects are hidden or restored only on a change
	/// and not every frame.
	/// </summary>
	private bool _isMenuSectionVisible;
	/// <summary>
	/// Each shared object has a pair of flags: whether its prior state was captured and what that
	/// state was, so restoring only happens after a hide.
	/// </summary>
	private bool _hasStoredInformationState;
	private bool _informationWasActive;
	private bool _hasStoredCashProfileState;
	private bool _cashProfileWasActive;
	/// <summary>
	/// The volatility image's own color captured before any tint, used as the low end of the
	/// volatility gradient.
	/// </summary>
	private Color _volatilityBaseColor;
	private bool _hasVolatilityBaseColor;
	private const string Level1InvestmentPanelTutorialId = "LVL1_Investment_Panel";
	private const string Level1SceneName = "FuryCash_Dev_Level1";
	/// <summary>
	/// Static, so the tutorial fires at most once per run across all instances of this panel, in
	/// addition to the persisted seen state.
	/// </summary>
	private static bool _level1InvestmentPanelTutorialTriggeredThisSession;

	/// <summary>
	/// Totals computed by CalculateFinancialOverview; totalAssets is a count of items, while the
	/// others are money amounts.
	/// </summary>
	private struct FinancialOverviewData
	{
		public int totalAssets;
		public int grossIncome;
		/// <summary>
		/// grossIncome minus dailyDebt; it can go negative when daily debt exceeds income.
		/// </summary>
		public int totalIncome;
		public int netWorth;
		public int dailyDebt;
		public int totalDebt;
	}

	/// <summary>
	/// Captures the volatility color before anything tints it and hides both prompts and the
	/// template, so only bound clones appear in the grid.
	/// </summary>
	protected virtual void Awake()
	{
		AutoResolveReferences();
		CacheVolatilityBaseColor();
		SetPromptActive(contributePrompt, false);
		SetPromptActive(sellPrompt, false);

		if (investmentCardTemplate != null)
		{
			investmentCardTemplate.SetActive(false);
		}
	}

	/// <summary>
	/// Resolves references before registering, so buttons found by name get their listeners.
	/// Resetting the visibility flag makes the next Update treat a visible panel as newly shown and
	/// hide the shared objects again.
	/// </summary>
	protected virtual void OnEnable()
	{
		AutoResolveReferences();
		RegisterCallbacks();
		_isMenuSectionVisible = false;
		RefreshSelection();
	}

	/// <summary>
	/// Shared objects are restored here because Update stops running once the panel is disabled and
	/// would never see the panel become hidden.
	/// </summary>
	protected override void OnDisable()
	{
		UnregisterCallbacks();
		RestoreInformationVisibility();
		base.OnDisable();
	}

	/// <summary>
	/// Edge detection: work happens only on the frame visibility changes, such as alpha being set
	/// by SetCanvasActive, hiding shared objects and refreshing on show, restoring them on hide.
	/// </summary>
	protected virtual void Update()
	{
		bool visibleNow = IsVisible();
		if (visibleNow == _isMenuSectionVisible)
		{
			return;
		}

		_isMenuSectionVisible = visibleNow;
		ApplyInformationVisibility(visibleNow);
		if (visibleNow)
		{
			RefreshSelection();
		}
	}

	/// <summary>
	/// Rebuilds the list from scratch each call: the passed items first, then scene storage
	/// investments not already present by npc name. Then it shows the canvas and rebuilds the
	/// cards, and keeps the current selection only if it is still in the new list.
	/// </summary>
	public override void ShowInvestmentInventory(List<InvestData> items)
	{
		AutoResolveReferences();
		_investments.Clear();
		if (items != null)
		{
			_investments.AddRange(items);
		}

		AddSceneInvestments(_investments);

		if (debugGridPopulation)
		{
			Debug.Log($"[InvestmentUI] ShowInvestmentInventory items={(items != null ? items.Count : -1)} merged={_investments.Count} grid={(investmentGrid != null ? investmentGrid.name : "null")} template={(investmentCardTemplate != null ? investmentCardTemplate.name : "null")} emptyText={(emptyGridText != null ? emptyGridText.name : "null")}", this);
		}

		SetCanvasActive(true);
		PopulateInvestmentGrid();
		TryTriggerLevel1InvestmentPanelTutorial();
		if (_selectedInvestment == null || !_investments.Contains(_selectedInvestment))
		{
			// With the flag off, or with an empty list, nothing is selected and the stats show the
			// empty placeholders.
			_selectedInvestment = selectFirstInvestmentOnRefresh && _investments.Count > 0 ? _investments[0] : null;
		}

		PopulateFinancialOverview();
		SelectInvestment(_selectedInvestment);
	}

	/// <summary>
	/// Money changes can enable or disable the contribute buttons and lower the allowed maximum, so
	/// any amount already typed is clamped again to the new limit.
	/// </summary>
	public override void SetCurrentMoney(int currentMoney)
	{
		_currentMoney = currentMoney;
		RefreshActionState();
		ClampContributionInput();
	}

	/// <summary>
	/// Lets outside code push new data without opening the panel; when hidden the call is ignored
	/// and the list is rebuilt on the next ShowInvestmentInventory.
	/// </summary>
	public void RefreshInventoryIfVisible(List<InvestData> items)
	{
		if (!IsVisible())
		{
			return;
		}

		ShowInvestmentInventory(items);
	}

	/// <summary>
	/// Hides through alpha only, so the object stays active; the next Update sees the alpha drop
	/// and restores the shared objects.
	/// </summary>
	public override void CloseInventory()
	{
		SetCanvasActive(false);
		SetPromptActive(contributePrompt, false);
		SetPromptActive(sellPrompt, false);
		SelectInvestment(null);
	}

	/// <summary>
	/// Destroys the old cards first, then clones the template once per non-null investment, adding
	/// an InvestmentCardView when the clone lacks one. Each card is bound with
	/// HandleInvestmentCardSelected as its click callback. With no grid or template the empty
	/// message is shown and no cards exist.
	/// </summary>
	private void PopulateInvestmentGrid()
	{
		ClearInvestmentCards();

		if (investmentGrid == null || investmentCardTemplate == null)
		{
			if (debugGridPopulation)
			{
				Debug.LogWarning($"[InvestmentUI] Cannot populate grid. grid={(investmentGrid != null ? investmentGrid.name : "null")} template={(investmentCardTemplate != null ? investmentCardTemplate.name : "null")} investments={_investments.Count}", this);
			}

			SetGridEmptyState(true);
			return;
		}

		for (int i = 0; i < _investments.Count; i++)
		{
			InvestData investment = _investments[i];
			if (investment == null)
			{
				continue;
			}

			GameObject cardObject = Instantiate(investmentCardTemplate, investmentGrid);
			// Clones of an inactive template start inactive, so each one has to be turned on
			// explicitly.
			cardObject.SetActive(true);

			InvestmentCardView card = cardObject.GetComponent<InvestmentCardView>();
			if (card == null)
			{
				card = cardObject.AddComponent<InvestmentCardView>();
			}

			card.Bind(investment, HandleInvestmentCardSelected);
			_spawnedCards.Add(card);
		}

		if (debugGridPopulation)
		{
			Debug.Log($"[InvestmentUI] PopulateInvestmentGrid spawned={_spawnedCards.Count} sourceInvestments={_investments.Count}", this);
		}

		// Null entries produce no card, so the empty message follows the spawned count rather than
		// the list count.
		SetGridEmptyState(_spawnedCards.Count == 0);
	}

	/// <summary>
	/// Fires the tutorial only when all of these hold: not yet fired this run, not already seen,
	/// the active scene is the level-1 scene, at least one card exists, and at least one investment
	/// is bought or mortgaged. It is marked seen before being shown, so a reopen cannot trigger it
	/// twice.
	/// </summary>
	private void TryTriggerLevel1InvestmentPanelTutorial()
	{
		if (_level1InvestmentPanelTutorialTriggeredThisSession || TutorialPanelSeenState.HasSeen(Level1InvestmentPanelTutorialId) || !IsLevel1Scene() || _spawnedCards.Count == 0 || !HasActiveInvestment())
		{
			return;
		}

		_level1InvestmentPanelTutorialTriggeredThisSession = true;
		TutorialPanelSeenState.MarkSeen(Level1InvestmentPanelTutorialId);
		TutorialPanelEvent.Show(Level1InvestmentPanelTutorialId);
	}

	private bool IsLevel1Scene()
	{
		// Ordinal comparison, so the scene name must match exactly, including case.
		return string.Equals(SceneManager.GetActiveScene().name, Level1SceneName, System.StringComparison.Ordinal);
	}

	private bool HasActiveInvestment()
	{
		for (int i = 0; i < _investments.Count; i++)
		{
			InvestData investment = _investments[i];
			if (investment != null && (investment.InvestState == InvestStates.Bought || investment.InvestState == InvestStates.Mortgaged))
			{
				return true;
			}
		}

		return false;
	}

	private void HandleInvestmentCardSelected(InvestmentCardView card)
	{
		SelectInvestment(card != null ? card.Item : null);
	}

	/// <summary>
	/// Passing null clears the selection. Every selection change closes both prompts, so a prompt
	/// never stays open for a different investment than the one it names.
	/// </summary>
	private void SelectInvestment(InvestData investment)
	{
		_selectedInvestment = investment;
		SetPromptActive(contributePrompt, false);
		SetPromptActive(sellPrompt, false);

		for (int i = 0; i < _spawnedCards.Count; i++)
		{
			// Cards are highlighted by matching their bound item, so with a null selection every
			// card is unselected.
			_spawnedCards[i].SetSelected(_spawnedCards[i].Item == _selectedInvestment);
		}

		PopulateStats();
		PopulateFinancialOverview();
		RefreshActionState();
	}

	/// <summary>
	/// The stats panel is kept active even with nothing selected; it then shows the empty name and
	/// description, blanks every value, resets the backgrounds and empties both progress bars.
	/// </summary>
	private void PopulateStats()
	{
		bool hasInvestment = _selectedInvestment != null;

		if (statsPanel != null)
		{
			statsPanel.SetActive(true);
		}

		if (!hasInvestment)
		{
			SetText(investmentNameText, emptyNameText);
			SetText(descriptionText, emptyDescriptionText);
			SetText(currentYieldValueText, string.Empty);
			SetText(currentReturnValueText, string.Empty);
			SetText(totalReturnValueText, string.Empty);
			SetText(sellValueText, string.Empty);
			SetText(volatilityText, string.Empty);
			SetText(marketStateText, string.Empty);
			SetVolatilityBackground(0f);
			SetMarketStateBackground(InvestmentMarketState.Base);
			SetText(investmentProgressText, string.Empty);
			SetText(contributeProgressText, string.Empty);
			SetText(contributePromptInvestmentNameText, string.Empty);
			SetText(sellPromptInvestmentNameText, string.Empty);
			SetIcon(null);
			SetProgress(0f);
			SetPromptProgress(0f);
			return;
		}

		string contributionProgress = FormatContributionProgress(_selectedInvestment);

		SetText(investmentNameText, _selectedInvestment.ItemName);
		SetText(descriptionText, _selectedInvestment.ItemLongDescription);
		SetText(currentYieldValueText, FormatMoney(_selectedInvestment.GetDailyEarnedContributed()));
		// Shown as a percentage figure: a GrossPercentage of 2 with a market multiplier of 1.5
		// gives 3, displayed as "3.00%" with the default format.
		SetText(currentReturnValueText, FormatPercent(_selectedInvestment.GrossPercentage * _selectedInvestment.GetCurrentMarketMultiplierPercent()));
		SetText(totalReturnValueText, FormatMoney(_selectedInvestment.GetProjectedReturnEstimate()));
		SetText(sellValueText, FormatMoney(_selectedInvestment.GetSellValue()));
		SetText(volatilityText, FormatVolatilityLabel(_selectedInvestment.VolatilityPercent));
		SetText(marketStateText, _selectedInvestment.GetCurrentStateLabel());
		// VolatilityPercent is on a 0–100 scale, so 40 becomes 0.4 for the color gradient.
		SetVolatilityBackground(_selectedInvestment.VolatilityPercent / 100f);
		SetMarketStateBackground(_selectedInvestment.MarketState);
		SetText(investmentProgressText, contributionProgress);
		SetText(contributeProgressText, contributionProgress);
		SetText(contributePromptInvestmentNameText, _selectedInvestment.ItemName);
		SetText(sellPromptInvestmentNameText, _selectedInvestment.ItemName);
		SetIcon(_selectedInvestment.ItemSprite);
		SetProgress(GetContributionProgress(_selectedInvestment));
		SetPromptProgress(GetContributionProgress(_selectedInvestment));
	}

	/// <summary>
	/// Clears any leftover amount and focuses the input, so typing starts fresh each time the
	/// prompt opens.
	/// </summary>
	private void OpenContributePrompt()
	{
		if (!CanContribute())
		{
			return;
		}

		SetPromptActive(sellPrompt, false);
		SetPromptActive(contributePrompt, true);

		if (contributeInputField != null)
		{
			contributeInputField.text = string.Empty;
			contributeInputField.ActivateInputField();
		}
	}

	/// <summary>
	/// The amount comes from the clamped input, so it never exceeds current money or the day's
	/// remaining allowance. Zero, empty or unparsable input does nothing and leaves the prompt
	/// open.
	/// </summary>
	private void ConfirmContribution()
	{
		if (_selectedInvestment == null)
		{
			return;
		}

		int amount = GetContributionInputValue();
		if (amount <= 0)
		{
			return;
		}

		// The same amount is passed to both setters before the bank event is raised with the
		// updated investment.
		_selectedInvestment.SetDailyContribute(amount);
		_selectedInvestment.SetSingleDayContribute(amount);
		BankEvent.Trigger(BankTransactionsTypes.Contribute, _selectedInvestment);
		SetPromptActive(contributePrompt, false);
		PopulateStats();
		PopulateFinancialOverview();
		RefreshActionState();
	}

	private void OpenSellPrompt()
	{
		if (!CanSell())
		{
			return;
		}

		SetPromptActive(contributePrompt, false);
		SetPromptActive(sellPrompt, true);
	}

	/// <summary>
	/// CanSell is checked again because the selection or its state can change between opening the
	/// prompt and confirming.
	/// </summary>
	private void ConfirmSell()
	{
		if (!CanSell())
		{
			return;
		}

		InvestData investment = _selectedInvestment;
		// The sell event is raised before RestartInvestment, so any handler that runs during
		// Trigger still sees the investment's values before the restart.
		BankEvent.Trigger(BankTransactionsTypes.SellInvestment, investment);
		investment.RestartInvestment();
		_investments.Remove(investment);

		PopulateInvestmentGrid();
		PopulateFinancialOverview();
		// Reselecting also refreshes the overview and closes the sell prompt, since
		// SelectInvestment closes both prompts.
		SelectInvestment(selectFirstInvestmentOnRefresh && _investments.Count > 0 ? _investments[0] : null);
	}

	/// <summary>
	/// Used on enable and on becoming visible: a kept selection is reapplied in full, which also
	/// closes any open prompt, and without one the empty stats, overview and buttons are drawn.
	/// </summary>
	private void RefreshSelection()
	{
		if (_selectedInvestment != null)
		{
			SelectInvestment(_selectedInvestment);
			return;
		}

		PopulateStats();
		PopulateFinancialOverview();
		RefreshActionState();
	}

	/// <summary>
	/// Cancel buttons are always usable; confirm buttons follow the same rules as the buttons that
	/// open their prompts.
	/// </summary>
	private void RefreshActionState()
	{
		bool canContribute = CanContribute();
		bool canSell = CanSell();

		SetButtonActive(contributeButton, contributeInteractable, canContribute);
		SetButtonActive(sellButton, sellInteractable, canSell);
		SetButtonActive(confirmContributeButton, confirmContributeInteractable, canContribute);
		SetButtonActive(confirmSellButton, confirmSellInteractable, canSell);
		SetButtonActive(cancelContributeButton, cancelContributeInteractable, true);
		SetButtonActive(cancelSellButton, cancelSellInteractable, true);
	}

	/// <summary>
	/// Only a bought investment accepts contributions, and only while there is positive money and
	/// some of today's allowance left; mortgaged investments cannot be contributed to or sold.
	/// </summary>
	private bool CanContribute()
	{
		if (_selectedInvestment == null || _selectedInvestment.InvestState != InvestStates.Bought)
		{
			return false;
		}

		return _currentMoney > 0 && GetRemainingContribution(_selectedInvestment) > 0;
	}

	private bool CanSell()
	{
		return _selectedInvestment != null && _selectedInvestment.InvestState == InvestStates.Bought;
	}

	/// <summary>
	/// A failed parse leaves value at 0. The result is clamped to the smaller of money and
	/// remaining allowance: with money 500, a maximum of 300 and 120 already contributed, the cap
	/// is 180, so typing 250 yields 180.
	/// </summary>
	private int GetContributionInputValue()
	{
		if (_selectedInvestment == null || contributeInputField == null)
		{
			return 0;
		}

		int value = 0;
		int.TryParse(contributeInputField.text, out value);

		int maxAllowed = Mathf.Min(_currentMoney, GetRemainingContribution(_selectedInvestment));
		return Mathf.Clamp(value, 0, maxAllowed);
	}

	/// <summary>
	/// An empty field is left alone so the player can clear it while typing. Otherwise the text is
	/// rewritten to the clamped amount, and zero or unparsable input becomes empty. Writing text
	/// can raise onValueChanged again, but the second pass computes the same text.
	/// </summary>
	private void ClampContributionInput()
	{
		if (contributeInputField == null || _selectedInvestment == null || string.IsNullOrEmpty(contributeInputField.text))
		{
			return;
		}

		int clampedValue = GetContributionInputValue();
		contributeInputField.text = clampedValue > 0 ? clampedValue.ToString() : string.Empty;
	}

	/// <summary>
	/// The part of today's maximum not yet contributed, floored at zero when DailyContribute
	/// already exceeds the maximum.
	/// </summary>
	private int GetRemainingContribution(InvestData investment)
	{
		if (investment == null)
		{
			return 0;
		}

		return Mathf.Max(0, investment.maxDailyContribute - investment.DailyContribute);
	}

	/// <summary>
	/// Fraction for the progress bars: 120 of 300 gives 0.4. A maximum of zero or less yields 0
	/// instead of dividing by zero, and overshoot is clamped to 1.
	/// </summary>
	private float GetContributionProgress(InvestData investment)
	{
		if (investment == null || investment.maxDailyContribute <= 0)
		{
			return 0f;
		}

		return Mathf.Clamp01((float)investment.DailyContribute / investment.maxDailyContribute);
	}

	private string FormatContributionProgress(InvestData investment)
	{
		if (investment == null)
		{
			return string.Empty;
		}

		return string.Format("{0}/{1}", investment.DailyContribute, investment.maxDailyContribute);
	}

	/// <summary>
	/// Asset count is shown as a bare number while the other figures use the money format.
	/// </summary>
	private void PopulateFinancialOverview()
	{
		FinancialOverviewData overview = CalculateFinancialOverview();
		SetText(totalAssetsValueText, overview.totalAssets.ToString());
		SetText(totalIncomeValueText, FormatMoney(overview.totalIncome));
		SetText(netWorthValueText, FormatMoney(overview.netWorth));
		SetText(dailyDebtValueText, FormatMoney(overview.dailyDebt));
		SetText(totalDebtValueText, FormatMoney(overview.totalDebt));
	}

	/// <summary>
	/// Sums investments and owned properties into one overview. Mortgaged investments add daily and
	/// outstanding debt. A property adds its yield to income when non-negative, or its absolute
	/// value to daily debt when negative. Maintenance debt, farm task debts and scene loan-shark
	/// loans are added after. Net worth adds sell and property values without subtracting debt.
	/// </summary>
	private FinancialOverviewData CalculateFinancialOverview()
	{
		FinancialOverviewData overview = new FinancialOverviewData();

		int investmentDailyDebt = 0;
		int dailyDebt = 0;
		for (int i = 0; i < _investments.Count; i++)
		{
			InvestData investment = _investments[i];
			if (investment == null)
			{
				continue;
			}

			overview.totalAssets++;
			overview.grossIncome += investment.GetProjectedReturnEstimate();
			overview.netWorth += investment.GetSellValue();

			if (investment.InvestState == InvestStates.Mortgaged)
			{
				investmentDailyDebt += GetDailyInvestmentDebt(investment);
				overview.totalDebt += GetOutstandingInvestmentDebt(investment);
			}
		}

		List<PropertyDataSave> ownedProperties = GetOwnedProperties();
		for (int i = 0; i < ownedProperties.Count; i++)
		{
			PropertyDataSave save = ownedProperties[i];
			if (save == null || save.state == null)
			{
				continue;
			}

			overview.totalAssets++;
			overview.netWorth += GetPropertyValue(save.propertyId);

			// Example: yields of 40 and -15 add 40 to gross income and 15 to daily debt.
			if (save.state.currentDailyYield >= 0)
			{
				overview.grossIncome += save.state.currentDailyYield;
			}
			else
			{
				dailyDebt += Mathf.Abs(save.state.currentDailyYield);
			}

			overview.totalDebt += Mathf.Max(0, save.state.unpaidMaintenanceDebt);
			AddFarmTaskDebt(save.state, ref dailyDebt, ref overview.totalDebt);
		}

		// The manager's figure, when positive, overrides only the mortgage part; property and farm
		// task daily debt are still added on top of it.
		if (investmentManager != null && investmentManager.DailyDebt > 0)
		{
			investmentDailyDebt = investmentManager.DailyDebt;
		}

		// Loan-shark installments are added after this, so totalIncome includes them: gross 500,
		// mortgage 40, property debt 10 and an installment of 25 give daily debt 75 and income
		// 425.
		overview.dailyDebt = investmentDailyDebt + dailyDebt;
		AddLoanSharkDebt(ref overview);
		overview.totalIncome = overview.grossIncome - overview.dailyDebt;
		return overview;
	}

	/// <summary>
	/// FindObjectsOfTypeAll also returns inactive objects and loaded assets, so each result is
	/// filtered to a real scene object with an active loan before its installment and remaining
	/// balance are added.
	/// </summary>
	private void AddLoanSharkDebt(ref FinancialOverviewData overview)
	{
		LoanSharkLoanManager[] loanManagers = Resources.FindObjectsOfTypeAll<LoanSharkLoanManager>();
		for (int i = 0; i < loanManagers.Length; i++)
		{
			LoanSharkLoanManager loanManager = loanManagers[i];
			if (!IsSceneLoanSharkManager(loanManager) || !loanManager.HasActiveLoan)
			{
				continue;
			}

			overview.dailyDebt += loanManager.CurrentInstallmentAmount;
			overview.totalDebt += loanManager.RemainingBalance;
		}
	}

	/// <summary>
	/// Prefab assets have no valid scene, and objects flagged HideInHierarchy are excluded too, so
	/// only managers placed in a loaded scene count.
	/// </summary>
	private bool IsSceneLoanSharkManager(LoanSharkLoanManager loanManager)
	{
		return loanManager != null
			&& loanManager.gameObject.scene.IsValid()
			&& (loanManager.hideFlags & HideFlags.HideInHierarchy) == 0;
	}

	/// <summary>
	/// Fully paid or null debts are skipped. Each installment counts at least 1 but never more than
	/// what remains: an installment of 0 with 50 left counts 1, and an installment of 80 with 30
	/// left counts 30.
	/// </summary>
	private void AddFarmTaskDebt(FarmDataSave state, ref int dailyDebt, ref int totalDebt)
	{
		if (state == null || state.activeTaskDebts == null)
		{
			return;
		}

		for (int i = 0; i < state.activeTaskDebts.Count; i++)
		{
			FarmTaskDebtSave debt = state.activeTaskDebts[i];
			if (debt == null || debt.remainingBalance <= 0)
			{
				continue;
			}

			dailyDebt += Mathf.Min(Mathf.Max(1, debt.dailyInstallment), debt.remainingBalance);
			totalDebt += debt.remainingBalance;
		}
	}

	/// <summary>
	/// Resolves the storage lazily and caches it in the field, which GetPropertyValue relies on
	/// afterwards; with no storage an empty list is returned so the overview still completes.
	/// </summary>
	private List<PropertyDataSave> GetOwnedProperties()
	{
		propertiesStorage = propertiesStorage != null ? propertiesStorage : PropertiesStorage.GetOrCreate();
		if (propertiesStorage == null)
		{
			return new List<PropertyDataSave>();
		}

		return propertiesStorage.GetOwnedProperties();
	}

	/// <summary>
	/// Only active InvestmentsStorage objects are found. Items from each storage are added unless
	/// an entry with the same npc name is already in the target, including items added from earlier
	/// storages.
	/// </summary>
	private void AddSceneInvestments(List<InvestData> target)
	{
		InvestmentsStorage[] storages = FindObjectsOfType<InvestmentsStorage>();
		for (int storageIndex = 0; storageIndex < storages.Length; storageIndex++)
		{
			InvestmentsStorage storage = storages[storageIndex];
			if (storage == null)
			{
				continue;
			}

			List<InvestData> items = storage.DisplayCurrentInvestments();
			if (debugGridPopulation)
			{
				Debug.Log($"[InvestmentUI] Storage '{storage.name}' instance={storage.GetInstanceID()} currentInvestments={(items != null ? items.Count : -1)}", storage);
			}

			if (items == null)
			{
				continue;
			}

			for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
			{
				InvestData item = items[itemIndex];
				if (item != null && !ContainsInvestment(target, item))
				{
					target.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// Duplicates are decided by npc name, ignoring case; an investment with no npc is never
	/// considered a duplicate, and entries without an npc are skipped when comparing.
	/// </summary>
	private bool ContainsInvestment(List<InvestData> investments, InvestData investment)
	{
		if (investments == null || investment == null || investment.npc == null)
		{
			return false;
		}

		for (int i = 0; i < investments.Count; i++)
		{
			InvestData existingInvestment = investments[i];
			if (existingInvestment == null || existingInvestment.npc == null)
			{
				continue;
			}

			if (string.Equals(existingInvestment.npc.npcName, investment.npc.npcName, System.StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A property's worth is its acquisition cost plus the valuation of its completed tasks,
	/// floored at zero; an unknown property id counts as 0.
	/// </summary>
	private int GetPropertyValue(string propertyId)
	{
		FarmSettingsSO settings = propertiesStorage != null ? propertiesStorage.GetSettings(propertyId) : null;
		if (settings == null)
		{
			return 0;
		}

		FarmDataSave state = null;
		if (propertiesStorage != null)
		{
			propertiesStorage.TryGetState(settings, out state, true);
		}

		return Mathf.Max(0, settings.acquisitionCost + GetCompletedTaskValuation(settings, state));
	}

	/// <summary>
	/// Completed task ids that no longer match a task in the settings are skipped and add nothing.
	/// </summary>
	private int GetCompletedTaskValuation(FarmSettingsSO settings, FarmDataSave state)
	{
		if (settings == null || state == null || state.completedTaskIds == null || settings.allTasks == null)
		{
			return 0;
		}

		int valuation = 0;
		for (int i = 0; i < state.completedTaskIds.Count; i++)
		{
			FarmTaskSO task = FindTaskById(settings, state.completedTaskIds[i]);
			if (task == null)
			{
				continue;
			}

			valuation += GetTaskValuation(task);
		}

		return valuation;
	}

	/// <summary>
	/// Tasks with a positive coin-and-material value are scaled by the premium: 100 coins plus two
	/// materials priced 30 make 160, and times 1.25 that gives 200. Tasks whose required materials
	/// are worth nothing get the flat item-only value, and tasks with neither requirement add 0.
	/// </summary>
	private int GetTaskValuation(FarmTaskSO task)
	{
		if (task == null)
		{
			return 0;
		}

		int nominalValue = Mathf.Max(0, task.coinsCost) + GetTaskMaterialNominalValue(task);
		if (nominalValue > 0)
		{
			return Mathf.RoundToInt(nominalValue * GetTaskValuationPremium(task));
		}

		if (task.HasMaterialRequirement())
		{
			return Mathf.Max(0, GetTaskItemOnlyValuationPremium(task));
		}

		return 0;
	}

	/// <summary>
	/// A negative multiplier on the task means "use the panel default", so a task can set its own
	/// premium including zero.
	/// </summary>
	private float GetTaskValuationPremium(FarmTaskSO task)
	{
		if (task != null && task.valuationPremiumMultiplier >= 0f)
		{
			return task.valuationPremiumMultiplier;
		}

		return Mathf.Max(0f, propertyTaskValuationPremium);
	}

	/// <summary>
	/// The panel default is returned without flooring; GetTaskValuation floors the result at zero.
	/// </summary>
	private int GetTaskItemOnlyValuationPremium(FarmTaskSO task)
	{
		if (task != null && task.itemOnlyValuationPremium >= 0)
		{
			return task.itemOnlyValuationPremium;
		}

		return itemOnlyTaskValuationPremium;
	}

	/// <summary>
	/// Sums store price times quantity over valid materials: prices below zero count as zero and
	/// non-positive quantities are skipped.
	/// </summary>
	private int GetTaskMaterialNominalValue(FarmTaskSO task)
	{
		if (task == null || task.materials == null)
		{
			return 0;
		}

		int value = 0;
		for (int i = 0; i < task.materials.Count; i++)
		{
			FarmTaskMaterial material = task.materials[i];
			if (material == null || material.item == null || material.quantity <= 0)
			{
				continue;
			}

			value += Mathf.Max(0, material.item.PrizeInStore) * material.quantity;
		}

		return value;
	}

	/// <summary>
	/// Returns the first task whose id matches exactly, case-sensitive, or null.
	/// </summary>
	private FarmTaskSO FindTaskById(FarmSettingsSO settings, string taskId)
	{
		if (settings == null || settings.allTasks == null || string.IsNullOrEmpty(taskId))
		{
			return null;
		}

		for (int i = 0; i < settings.allTasks.Count; i++)
		{
			FarmTaskSO task = settings.allTasks[i];
			if (task != null && task.taskId == taskId)
			{
				return task;
			}
		}

		return null;
	}

	/// <summary>
	/// Without a day count the whole mortgaged expense is outstanding. Otherwise it is the
	/// rounded-up daily share times the days left: an expense of 1000 over 30 days is 34 a day, so
	/// 10 days left gives 340.
	/// </summary>
	private int GetOutstandingInvestmentDebt(InvestData investment)
	{
		if (investment == null || investment.InvestState != InvestStates.Mortgaged)
		{
			return 0;
		}

		if (investment.InitialDaysInDebt <= 0)
		{
			return investment.GetMortgagedExpense();
		}

		int dailyDebt = GetDailyInvestmentDebt(investment);
		return dailyDebt * Mathf.Max(0, investment.DaysInDebt);
	}

	/// <summary>
	/// Rounded up, so the daily share times the initial days can exceed the expense: 34 × 30 is
	/// 1020 for a 1000 expense.
	/// </summary>
	private int GetDailyInvestmentDebt(InvestData investment)
	{
		if (investment == null || investment.InvestState != InvestStates.Mortgaged)
		{
			return 0;
		}

		int totalDebt = investment.GetMortgagedExpense();
		if (investment.InitialDaysInDebt <= 0)
		{
			return totalDebt;
		}

		return Mathf.CeilToInt((float)totalDebt / investment.InitialDaysInDebt);
	}

	private string FormatMoney(int value)
	{
		return string.Format(moneyFormat, value);
	}

	private string FormatPercent(float value)
	{
		return string.Format(percentFormat, value);
	}

	/// <summary>
	/// Every subscription here has a matching removal in UnregisterCallbacks. The loan-shark event
	/// is static and would keep this instance referenced after disable if it were not removed.
	/// </summary>
	private void RegisterCallbacks()
	{
		LoanSharkLoanManager.LoanSharkDebtChanged += HandleLoanSharkDebtChanged;

		if (contributeButton != null)
		{
			contributeButton.onClick.AddListener(OpenContributePrompt);
		}

		if (sellButton != null)
		{
			sellButton.onClick.AddListener(OpenSellPrompt);
		}

		if (confirmContributeButton != null)
		{
			confirmContributeButton.onClick.AddListener(ConfirmContribution);
		}

		if (cancelContributeButton != null)
		{
			cancelContributeButton.onClick.AddListener(CloseContributePrompt);
		}

		if (confirmSellButton != null)
		{
			confirmSellButton.onClick.AddListener(ConfirmSell);
		}

		if (cancelSellButton != null)
		{
			cancelSellButton.onClick.AddListener(CloseSellPrompt);
		}

		// Interactables are subscribed only when their Button is missing, matching
		// SetButtonActive, which shows an interactable only in that case.
		RegisterInteractableFallback(contributeButton, contributeInteractable, HandleContributeInteractableClicked);
		RegisterInteractableFallback(sellButton, sellInteractable, HandleSellInteractableClicked);
		RegisterInteractableFallback(confirmContributeButton, confirmContributeInteractable, HandleConfirmContributeInteractableClicked);
		RegisterInteractableFallback(cancelContributeButton, cancelContributeInteractable, HandleCancelContributeInteractableClicked);
		RegisterInteractableFallback(confirmSellButton, confirmSellInteractable, HandleConfirmSellInteractableClicked);
		RegisterInteractableFallback(cancelSellButton, cancelSellInteractable, HandleCancelSellInteractableClicked);

		if (contributeInputField != null)
		{
			contributeInputField.onValueChanged.AddListener(HandleContributionInputChanged);
		}
	}

	private void UnregisterCallbacks()
	{
		LoanSharkLoanManager.LoanSharkDebtChanged -= HandleLoanSharkDebtChanged;

		if (contributeButton != null)
		{
			contributeButton.onClick.RemoveListener(OpenContributePrompt);
		}

		if (sellButton != null)
		{
			sellButton.onClick.RemoveListener(OpenSellPrompt);
		}

		if (confirmContributeButton != null)
		{
			confirmContributeButton.onClick.RemoveListener(ConfirmContribution);
		}

		if (cancelContributeButton != null)
		{
			cancelContributeButton.onClick.RemoveListener(CloseContributePrompt);
		}

		if (confirmSellButton != null)
		{
			confirmSellButton.onClick.RemoveListener(ConfirmSell);
		}

		if (cancelSellButton != null)
		{
			cancelSellButton.onClick.RemoveListener(CloseSellPrompt);
		}

		UnregisterInteractableFallback(contributeButton, contributeInteractable, HandleContributeInteractableClicked);
		UnregisterInteractableFallback(sellButton, sellInteractable, HandleSellInteractableClicked);
		UnregisterInteractableFallback(confirmContributeButton, confirmContributeInteractable, HandleConfirmContributeInteractableClicked);
		UnregisterInteractableFallback(cancelContributeButton, cancelContributeInteractable, HandleCancelContributeInteractableClicked);
		UnregisterInteractableFallback(confirmSellButton, confirmSellInteractable, HandleConfirmSellInteractableClicked);
		UnregisterInteractableFallback(cancelSellButton, cancelSellInteractable, HandleCancelSellInteractableClicked);

		if (contributeInputField != null)
		{
			contributeInputField.onValueChanged.RemoveListener(HandleContributionInputChanged);
		}
	}

	private void RegisterInteractableFallback(Button button, BaseElementInteractable interactable, BaseElementInteractable.ButtonClickedHandler handler)
	{
		if (button == null && interactable != null)
		{
			interactable.OnButtonClicked += handler;
		}
	}

	private void UnregisterInteractableFallback(Button button, BaseElementInteractable interactable, BaseElementInteractable.ButtonClickedHandler handler)
	{
		if (button == null && interactable != null)
		{
			interactable.OnButtonClicked -= handler;
		}
	}

	private void HandleContributeInteractableClicked(BaseElementInteractable sender)
	{
		OpenContributePrompt();
	}

	private void HandleSellInteractableClicked(BaseElementInteractable sender)
	{
		OpenSellPrompt();
	}

	private void HandleConfirmContributeInteractableClicked(BaseElementInteractable sender)
	{
		ConfirmContribution();
	}

	private void HandleCancelContributeInteractableClicked(BaseElementInteractable sender)
	{
		CloseContributePrompt();
	}

	private void HandleConfirmSellInteractableClicked(BaseElementInteractable sender)
	{
		ConfirmSell();
	}

	private void HandleCancelSellInteractableClicked(BaseElementInteractable sender)
	{
		CloseSellPrompt();
	}

	private void HandleContributionInputChanged(string value)
	{
		ClampContributionInput();
	}

	/// <summary>
	/// Only the overview depends on loan-shark debt, and it is redrawn only while the panel is
	/// visible.
	/// </summary>
	private void HandleLoanSharkDebtChanged()
	{
		if (IsVisible())
		{
			PopulateFinancialOverview();
		}
	}

	private void CloseContributePrompt()
	{
		SetPromptActive(contributePrompt, false);
	}

	private void CloseSellPrompt()
	{
		SetPromptActive(sellPrompt, false);
	}

	/// <summary>
	/// Resolves the CanvasGroup first because visibility is expressed only through its alpha,
	/// interactability and raycast blocking; without a CanvasGroup the call changes nothing.
	/// </summary>
	private void SetCanvasActive(bool active)
	{
		AutoResolveReferences();

		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = active ? 1f : 0f;
			_canvasGroup.interactable = active;
			_canvasGroup.blocksRaycasts = active;
		}
	}

	private void SetPromptActive(GameObject prompt, bool active)
	{
		if (prompt != null)
		{
			prompt.SetActive(active);
		}
	}

	/// <summary>
	/// The Button's interactable flag carries the state; a companion interactable is enabled only
	/// when it replaces a missing Button, so both never act for the same control.
	/// </summary>
	private void SetButtonActive(Button button, BaseElementInteractable interactable, bool active)
	{
		if (button != null)
		{
			button.interactable = active;
		}

		if (interactable != null)
		{
			interactable.SetActive(button == null && active);
		}
	}

	/// <summary>
	/// The image is turned off for a null sprite so an empty icon slot does not render.
	/// </summary>
	private void SetIcon(Sprite icon)
	{
		if (investmentIconImage == null)
		{
			return;
		}

		investmentIconImage.sprite = icon;
		investmentIconImage.enabled = icon != null;
		investmentIconImage.preserveAspect = true;
	}

	private void SetProgress(float progress)
	{
		if (investmentProgressBar != null)
		{
			investmentProgressBar.fillAmount = progress;
		}
	}

	private void SetPromptProgress(float progress)
	{
		if (contributeProgressBar != null)
		{
			contributeProgressBar.fillAmount = progress;
		}
	}

	/// <summary>
	/// Two-part blend: 0.25 lands halfway from the base color to the mid color, and 0.75 halfway
	/// from the mid color to the high color. Input outside 0–1 is clamped.
	/// </summary>
	private void SetVolatilityBackground(float normalizedVolatility)
	{
		if (volatilityBackgroundImage == null)
		{
			return;
		}

		CacheVolatilityBaseColor();
		float clampedVolatility = Mathf.Clamp01(normalizedVolatility);
		volatilityBackgroundImage.color = clampedVolatility <= 0.5f
			? Color.Lerp(_volatilityBaseColor, volatilityMidColor, clampedVolatility * 2f)
			: Color.Lerp(volatilityMidColor, volatilityHighColor, (clampedVolatility - 0.5f) * 2f);
	}

	/// <summary>
	/// Bear is tinted red, Bull green, and every other state, including Base, white.
	/// </summary>
	private void SetMarketStateBackground(InvestmentMarketState marketState)
	{
		if (marketStateBackgroundImage == null)
		{
			return;
		}

		switch (marketState)
		{
			case InvestmentMarketState.Bear:
				marketStateBackgroundImage.color = Color.red;
				break;
			case InvestmentMarketState.Bull:
				marketStateBackgroundImage.color = Color.green;
				break;
			default:
				marketStateBackgroundImage.color = Color.white;
				break;
		}
	}

	/// <summary>
	/// Three bands after clamping to 0–100: below 25, from 25 to below 60, and 60 or more.
	/// </summary>
	private string FormatVolatilityLabel(int volatilityPercent)
	{
		int clampedPercent = Mathf.Clamp(volatilityPercent, 0, 100);
		if (clampedPercent < 25)
		{
			return "BAJA";
		}

		if (clampedPercent < 60)
		{
			return "MEDIA";
		}

		return "ALTA";
	}

	/// <summary>
	/// Captured once; later calls keep the first color so an already tinted image never becomes the
	/// base. It is retried lazily in case the image was resolved after Awake.
	/// </summary>
	private void CacheVolatilityBaseColor()
	{
		if (_hasVolatilityBaseColor || volatilityBackgroundImage == null)
		{
			return;
		}

		_volatilityBaseColor = volatilityBackgroundImage.color;
		_hasVolatilityBaseColor = true;
	}

	private void SetText(TextMeshProUGUI text, string value)
	{
		if (text != null)
		{
			text.text = value;
		}
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, but the list is cleared at once so later
	/// selection loops never touch the old cards.
	/// </summary>
	private void ClearInvestmentCards()
	{
		for (int i = 0; i < _spawnedCards.Count; i++)
		{
			if (_spawnedCards[i] != null)
			{
				Destroy(_spawnedCards[i].gameObject);
			}
		}

		_spawnedCards.Clear();
	}

	/// <summary>
	/// Called only on visibility changes from Update; becoming visible hides both shared objects
	/// and becoming hidden restores them.
	/// </summary>
	private void ApplyInformationVisibility(bool visible)
	{
		if (visible)
		{
			HideSharedObject(informationObjectToHide, ref _hasStoredInformationState, ref _informationWasActive);
			HideSharedObject(cashProfileObjectToHide, ref _hasStoredCashProfileState, ref _cashProfileWasActive);
		}
		else
		{
			RestoreInformationVisibility();
		}
	}

	private void RestoreInformationVisibility()
	{
		RestoreSharedObject(informationObjectToHide, ref _hasStoredInformationState, _informationWasActive);
		RestoreSharedObject(cashProfileObjectToHide, ref _hasStoredCashProfileState, _cashProfileWasActive);
	}

	/// <summary>
	/// The previous active state is recorded only on the first hide, so hiding twice before a
	/// restore does not overwrite the stored state with false.
	/// </summary>
	private void HideSharedObject(GameObject target, ref bool hasStoredState, ref bool wasActive)
	{
		if (target == null)
		{
			return;
		}

		if (!hasStoredState)
		{
			wasActive = target.activeSelf;
			hasStoredState = true;
		}

		target.SetActive(false);
	}

	/// <summary>
	/// Restores only after a recorded hide, then clears the flag so the next hide records a fresh
	/// state.
	/// </summary>
	private void RestoreSharedObject(GameObject target, ref bool hasStoredState, bool wasActive)
	{
		if (!hasStoredState || target == null)
		{
			return;
		}

		target.SetActive(wasActive);
		hasStoredState = false;
	}

	/// <summary>
	/// Inactive objects are never visible. Without a CanvasGroup an active panel always counts as
	/// visible, and with one the alpha must be above 0.5; SetCanvasActive only uses 0 and 1.
	/// </summary>
	private bool IsVisible()
	{
		if (!gameObject.activeInHierarchy)
		{
			return false;
		}

		if (_canvasGroup == null)
		{
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		return _canvasGroup == null || _canvasGroup.alpha > 0.5f;
	}

	/// <summary>
	/// Fills each unassigned reference by searching descendants for fixed names, and inspector
	/// values always win. It runs on Awake, OnEnable, ShowInvestmentInventory and SetCanvasActive,
	/// repeating the recursive section lookups each time.
	/// </summary>
	private void AutoResolveReferences()
	{
		if (_canvasGroup == null)
		{
			_canvasGroup = GetComponent<CanvasGroup>();
		}

		if (propertiesStorage == null)
		{
			propertiesStorage = PropertiesStorage.GetOrCreate();
		}

		if (investmentManager == null)
		{
			investmentManager = FindObjectOfType<MoneyInvestmentManager>();
		}

		if (investmentGrid == null)
		{
			investmentGrid = FindChildTransform(transform, "InvestmentGrid");
		}

		if (emptyGridText == null)
		{
			emptyGridText = FindText(transform, "InvestmentGridEmptyText");
		}

		if (investmentCardTemplate == null)
		{
			Transform templateTransform = FindChildTransform(transform, "InvestmentCardTemplate");
			if (templateTransform != null)
			{
				investmentCardTemplate = templateTransform.gameObject;
			}
		}

		// Each name is matched against a single object's name, not read as a path, so
		// "Sell/Contribute/Buttons" must be the literal name of one child.
		Transform investmentInfoSection = FindChildTransform(transform, "Investment_InfoSection");
		Transform actionButtons = FindChildTransform(transform, "Sell/Contribute/Buttons");
		Transform contributePromptRoot = FindChildTransform(transform, "ContributeToInvestment_Prompt");
		Transform sellPromptRoot = FindChildTransform(transform, "SellInvestment_Prompt");

		if (statsPanel == null)
		{
			Transform resolvedStatsPanel = FindChildTransform(transform, "Investment Stats");
			if (resolvedStatsPanel != null)
			{
				statsPanel = resolvedStatsPanel.gameObject;
			}
		}

		if (investmentNameText == null)
		{
			investmentNameText = FindText(investmentInfoSection, "InvestmentNameText");
		}

		if (descriptionText == null)
		{
			descriptionText = FindText(investmentInfoSection, "DescriptionText");
		}

		if (currentYieldValueText == null)
		{
			currentYieldValueText = FindText(investmentInfoSection, "CurrentYield_Value");
		}

		if (currentReturnValueText == null)
		{
			currentReturnValueText = FindText(investmentInfoSection, "CurrentReturn%_Value");
		}

		if (totalReturnValueText == null)
		{
			totalReturnValueText = FindText(investmentInfoSection, "TotalReturnt_Value");
		}

		if (sellValueText == null)
		{
			sellValueText = FindText(investmentInfoSection, "SellValue_Value");
		}

		if (volatilityText == null)
		{
			volatilityText = FindText(investmentInfoSection, "VolatilityLevel_Text");
		}

		if (marketStateText == null)
		{
			// Tries the market state name first, then the alternate, before falling back to
			// building a new label.
			marketStateText = FindText(investmentInfoSection, "MarketState_Text", "MarketCondition_Text");
		}

		if (marketStateText == null)
		{
			// volatilityText is resolved above this point, so a created label can copy its style.
			// The clone renames its background to MarketState_Background, which the lookup just
			// below then finds.
			marketStateText = CreateMarketStateText(investmentInfoSection);
		}

		if (volatilityBackgroundImage == null)
		{
			volatilityBackgroundImage = FindImage(investmentInfoSection, "VolatilityLevel_Background");
		}

		if (marketStateBackgroundImage == null)
		{
			marketStateBackgroundImage = FindImage(investmentInfoSection, "MarketState_Background");
		}

		if (investmentProgressText == null)
		{
			investmentProgressText = FindText(investmentInfoSection, "Progress_text_value");
		}

		if (investmentIconImage == null)
		{
			investmentIconImage = FindImage(investmentInfoSection, "InvestmentIcon_Icon", "InvestmentIcon", "Icon");
		}

		// Re-resolved whenever the assigned image is not named ProgressBar, so an inspector value
		// pointing at another image is replaced when a ProgressBar is found, or set to null when
		// none is.
		if (investmentProgressBar == null || investmentProgressBar.name != "ProgressBar")
		{
			investmentProgressBar = FindImageInContainer(investmentInfoSection, "InvestmentProgress", "ProgressBar");
		}

		if (contributePrompt == null && contributePromptRoot != null)
		{
			contributePrompt = contributePromptRoot.gameObject;
		}

		if (sellPrompt == null && sellPromptRoot != null)
		{
			sellPrompt = sellPromptRoot.gameObject;
		}

		if (contributeInputField == null)
		{
			contributeInputField = FindComponent<TMP_InputField>(contributePromptRoot, "InputField (TMP)");
		}

		if (contributePromptInvestmentNameText == null)
		{
			contributePromptInvestmentNameText = FindText(contributePromptRoot, "InvestmentNameText");
		}

		if (contributeProgressText == null)
		{
			contributeProgressText = FindText(contributePromptRoot, "Progress_text_value");
		}

		if (contributeProgressBar == null || contributeProgressBar.name != "ProgressBar")
		{
			contributeProgressBar = FindImageInContainer(contributePromptRoot, "InvestmentProgress", "ProgressBar");
		}

		if (totalAssetsValueText == null)
		{
			totalAssetsValueText = FindTextInContainer("TotalAssets_Container", "TotalAssets_Value");
		}

		if (totalIncomeValueText == null)
		{
			// Inside the income container, an object named like the assets value is accepted as
			// the income value when the income name is absent.
			totalIncomeValueText = FindTextInContainer("TotalIncome_Container", "TotalIncome_Value", "TotalAssets_Value");
		}

		if (netWorthValueText == null)
		{
			netWorthValueText = FindTextInContainer("NetWorth_Container", "NetWorth_Value");
		}

		if (dailyDebtValueText == null)
		{
			dailyDebtValueText = FindTextInContainer("DailyDebt_Container", "DailyDebt_Value");
		}

		if (totalDebtValueText == null)
		{
			totalDebtValueText = FindTextInContainer("TotalDebt_Container", "TotalDebt_Value", "TotalDevt_Value");
		}

		// The same child names appear in the action row and in the prompts, so each search is
		// rooted at its own section; a missing section resolves nothing.
		ResolveButton(actionButtons, "ContributeButton", ref contributeButton, ref contributeInteractable);
		ResolveButton(actionButtons, "SellButton", ref sellButton, ref sellInteractable);
		ResolveButton(contributePromptRoot, "ContributeButton", ref confirmContributeButton, ref confirmContributeInteractable);
		ResolveButton(contributePromptRoot, "CancelButton", ref cancelContributeButton, ref cancelContributeInteractable);

		if (sellPromptInvestmentNameText == null)
		{
			sellPromptInvestmentNameText = FindText(sellPromptRoot, "InvestmentNameText");
		}

		ResolveButton(sellPromptRoot, "SellButton", ref confirmSellButton, ref confirmSellInteractable);
		ResolveButton(sellPromptRoot, "CancelButton", ref cancelSellButton, ref cancelSellInteractable);

		if (informationObjectToHide == null)
		{
			// Searched outside this panel: climbing from the parent, the first match not inside
			// this object's own subtree is taken.
			Transform informationTransform = FindSiblingOrAncestorChild("Information");
			if (informationTransform != null)
			{
				informationObjectToHide = informationTransform.gameObject;
			}
		}

		if (cashProfileObjectToHide == null)
		{
			Transform cashProfileTransform = FindSiblingOrAncestorChild("CashProfile", "Cash Profile");
			if (cashProfileTransform != null)
			{
				cashProfileObjectToHide = cashProfileTransform.gameObject;
			}
		}
	}

	/// <summary>
	/// Looks up the named child once and fills only whichever of the Button and interactable
	/// references are still null.
	/// </summary>
	private void ResolveButton(Transform root, string name, ref Button button, ref BaseElementInteractable interactable)
	{
		ResolveButton(root, new string[] { name }, ref button, ref interactable);
	}

	private void ResolveButton(Transform root, string[] names, ref Button button, ref BaseElementInteractable interactable)
	{
		Transform buttonTransform = FindChildTransform(root, names);
		if (buttonTransform == null)
		{
			return;
		}

		if (button == null)
		{
			button = buttonTransform.GetComponent<Button>();
		}

		if (interactable == null)
		{
			interactable = buttonTransform.GetComponent<BaseElementInteractable>();
		}
	}

	/// <summary>
	/// Retries the lookup because this can run before AutoResolveReferences has found the text; the
	/// message is written each time and only its active state follows isEmpty.
	/// </summary>
	private void SetGridEmptyState(bool isEmpty)
	{
		if (emptyGridText == null)
		{
			emptyGridText = FindText(transform, "InvestmentGridEmptyText");
		}

		if (emptyGridText == null)
		{
			return;
		}

		emptyGridText.text = emptyGridMessage;
		emptyGridText.gameObject.SetActive(isEmpty);
	}

	private TextMeshProUGUI FindText(Transform root, params string[] names)
	{
		Transform target = FindChildTransform(root, names);
		return target != null ? target.GetComponent<TextMeshProUGUI>() : null;
	}

	/// <summary>
	/// The container is searched under this panel, then the value names are tried in order inside
	/// it; a missing container yields null.
	/// </summary>
	private TextMeshProUGUI FindTextInContainer(string containerName, params string[] names)
	{
		Transform container = FindChildTransform(transform, containerName);
		return FindText(container, names);
	}

	/// <summary>
	/// Builds a market-state label when none exists. It clones the volatility row 42 units lower
	/// and renames the clone's title, background and value, so volatility lookups do not match the
	/// copies and later market-state lookups do. Without that row, a bare label is created at a
	/// fixed position under the info section.
	/// </summary>
	private TextMeshProUGUI CreateMarketStateText(Transform infoSection)
	{
		if (infoSection == null)
		{
			return null;
		}

		Transform existingContainer = FindChildTransform(infoSection, "VolatilityContainer");
		if (existingContainer != null)
		{
			GameObject clone = Instantiate(existingContainer.gameObject, existingContainer.parent);
			clone.name = "MarketStateContainer";

			RectTransform cloneRect = clone.GetComponent<RectTransform>();
			if (cloneRect != null)
			{
				cloneRect.anchoredPosition += new Vector2(0f, -42f);
			}

			TextMeshProUGUI cloneTitle = FindText(clone.transform, "VolatilityTitle_Text");
			if (cloneTitle != null)
			{
				cloneTitle.name = "MarketStateTitle_Text";
				cloneTitle.text = "mercado:";
			}

			Image cloneBackground = FindImage(clone.transform, "VolatilityLevel_Background");
			if (cloneBackground != null)
			{
				cloneBackground.name = "MarketState_Background";
			}

			TextMeshProUGUI cloneValue = FindText(clone.transform, "VolatilityLevel_Text");
			if (cloneValue != null)
			{
				cloneValue.name = "MarketState_Text";
				cloneValue.text = string.Empty;
				return cloneValue;
			}
		}

		GameObject textObject = new GameObject("MarketState_Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
		textObject.transform.SetParent(infoSection, false);

		RectTransform rect = textObject.GetComponent<RectTransform>();
		rect.anchorMin = new Vector2(0.5f, 0.5f);
		rect.anchorMax = new Vector2(0.5f, 0.5f);
		rect.anchoredPosition = new Vector2(72f, -18f);
		rect.sizeDelta = new Vector2(160f, 32f);

		TextMeshProUGUI text = textObject.GetComponent<TextMeshProUGUI>();
		// Style is copied only when the volatility text was found; otherwise the new label keeps
		// the TextMeshPro defaults.
		if (volatilityText != null)
		{
			text.font = volatilityText.font;
			text.fontSize = volatilityText.fontSize;
			text.color = volatilityText.color;
			text.alignment = volatilityText.alignment;
		}
		text.text = string.Empty;
		return text;
	}

	private Image FindImage(Transform root, params string[] names)
	{
		Transform target = FindChildTransform(root, names);
		return target != null ? target.GetComponent<Image>() : null;
	}

	/// <summary>
	/// Prefers the image inside the named container and falls back to the first image with that
	/// name anywhere under root.
	/// </summary>
	private Image FindImageInContainer(Transform root, string containerName, string imageName)
	{
		Transform container = FindChildTransform(root, containerName);
		Image image = FindImage(container, imageName);
		return image != null ? image : FindImage(root, imageName);
	}

	private T FindComponent<T>(Transform root, params string[] names) where T : Component
	{
		Transform target = FindChildTransform(root, names);
		return target != null ? target.GetComponent<T>() : null;
	}

	/// <summary>
	/// Each ancestor's whole subtree is searched, names in order, so a nearer ancestor's match wins
	/// over a farther one. IsChildOf is true for this transform itself too, so it and its
	/// descendants are excluded.
	/// </summary>
	private Transform FindSiblingOrAncestorChild(params string[] childNames)
	{
		Transform current = transform.parent;
		while (current != null)
		{
			for (int i = 0; i < childNames.Length; i++)
			{
				Transform child = FindChildRecursive(current, childNames[i]);
				if (child != null && !child.IsChildOf(transform))
				{
					return child;
				}
			}

			current = current.parent;
		}

		return null;
	}

	/// <summary>
	/// Names are tried in priority order, with the full subtree searched for each name before
	/// moving to the next; null root or names yields null.
	/// </summary>
	private Transform FindChildTransform(Transform root, params string[] names)
	{
		if (root == null || names == null)
		{
			return null;
		}

		for (int i = 0; i < names.Length; i++)
		{
			Transform child = FindChildRecursive(root, names[i]);
			if (child != null)
			{
				return child;
			}
		}

		return null;
	}

	/// <summary>
	/// Depth-first and pre-order: root itself is checked first, then children in order, and the
	/// first match wins, so duplicate names resolve to the earliest one found.
	/// </summary>
	private Transform FindChildRecursive(Transform root, string childName)
	{
		if (root == null || string.IsNullOrEmpty(childName))
		{
			return null;
		}

		if (root.name == childName)
		{
			return root;
		}

		for (int i = 0; i < root.childCount; i++)
		{
			Transform child = FindChildRecursive(root.GetChild(i), childName);
			if (child != null)
			{
				return child;
			}
		}

		return null;
	}
}
