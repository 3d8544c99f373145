/*
 * Unity UI card that fills an image and text fields from one InvestData and shows or hides the
 * select and mortgage buttons. DisplayInvestmentData stores the item in _item, and the button
 * methods and the mortgaged and gross-percentage texts read that field, so it has to be called
 * before ActivateMortgage, DesactivateMortgage or SetActiveButton. Awake starts the card with
 * select shown and mortgage hidden. _currentMoney is only stored here; the inventory subclass
 * reads it when deciding on its contribute button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.InventoryEngine;

public class InvestmentDisplayTemplate : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] protected string investmentMortgagedMessage;

    [Header("ImageBox")]
    [SerializeField] protected Image investmentImage;

    [Header("TextBox")]
    [SerializeField] protected TextMeshProUGUI investmentNameText;
    [SerializeField] protected TextMeshProUGUI shortDescriptionText;
    [SerializeField] protected TextMeshProUGUI longDescriptionText;
    [SerializeField] protected TextMeshProUGUI investmentValueText;
    [SerializeField] protected TextMeshProUGUI performanceText;
    [SerializeField] protected TextMeshProUGUI grossPercentageText;
    [SerializeField] protected TextMeshProUGUI investmentMorgagedText;

    [Header("Buttons")]
    [SerializeField] protected BaseElementInteractable selectButton;
    [SerializeField] protected BaseElementInteractable mortgageButton;

    protected InvestData _item;
    protected int _currentMoney;

    public InvestData Item { get { return _item; } }

    protected virtual void Awake()
    {
        SetActiveSelectButton(true);
        SetActiveMortgageButton(false);
    }

    public virtual void DisplayInvestmentData(InvestData item)
    {
        // Stored before the Show calls because ShowInvestmentAlreadyMortgagedText and
        // ShowGrossPercentage read _item instead of taking parameters.
        _item = item;

        ShowInvestmentSprite(item.ItemSprite);
        ShowInvestmentName(item.ItemName);
        ShowShortDescription(item.ItemShortDescription);
        ShowLongDescription(item.ItemLongDescription);
        ShowInvestmentValue(item.GetMortgagedExpense().ToString());
        ShowPerformanceValue(item.GetDailyEarnedContributed().ToString());
        ShowInvestmentAlreadyMortgagedText(_item.InvestState == InvestStates.Mortgaged);
        ShowGrossPercentage();
    }

    /// <summary>
    /// Starter investments keep the select button and never get a mortgage button; any other item
    /// hides select and shows mortgage only while its state is Bought.
    /// </summary>
    public virtual void ActivateMortgage()
    {
        if (_item != null && _item.starterInvestment)
        {
            SetActiveSelectButton(true);
            SetActiveMortgageButton(false);
        }
        else
        {
            SetActiveSelectButton(false);
            SetActiveMortgageButton(_item.InvestState == InvestStates.Bought);
        }
    }

    /// <summary>
    /// Select always comes back; mortgage stays visible only for a bought, non-starter item, the
    /// same rule SetActiveButton applies.
    /// </summary>
    public virtual void DesactivateMortgage()
    {
        SetActiveSelectButton(true);
        SetActiveMortgageButton(_item.InvestState == InvestStates.Bought && !_item.starterInvestment);
    }

    public virtual void DesactiveInvestmentInteraction()
    {
        SetActiveSelectButton(false);
        SetActiveMortgageButton(false);
    }

    public virtual void SetCurrentMoney(int currentMoney)
    {
        _currentMoney = currentMoney;
    }

    protected virtual void ShowInvestmentSprite(Sprite investmentSprite)
    {
        investmentImage.sprite = investmentSprite;
    }

    protected virtual void ShowInvestmentName(string investmentName)
    {
        investmentNameText.text = investmentName;
    }

    protected virtual void ShowShortDescription(string shortDescription)
    {
        shortDescriptionText.text = shortDescription;
    }

    protected virtual void ShowLongDescription(string longDescription)
    {
        longDescriptionText.text = longDescription;
    }

    protected virtual void ShowInvestmentValue(string investmentValue)
    {
        investmentValueText.text = investmentValue;
    }

    protected virtual void ShowPerformanceValue(string investmentValue)
    {
        performanceText.text = investmentValue;
    }

    protected virtual void ShowInvestmentAlreadyMortgagedText(bool isMortgaged)
    {
        // Counts days already served, e.g. InitialDaysInDebt 10 and DaysInDebt 7 give "message:
        // 3/10"; the count is built every time but shown only when mortgaged, otherwise the text
        // is emptied.
        int currentCountedDays = _item.InitialDaysInDebt - _item.DaysInDebt;
        string investmentMessage = $"{investmentMortgagedMessage}: {currentCountedDays}/{_item.InitialDaysInDebt}";
        investmentMorgagedText.text = isMortgaged ? investmentMessage : "";
    }

    protected virtual void ShowGrossPercentage()
    {
        // Scales GrossPercentage by the market multiplier percent and then by 100 for display:
        // GrossPercentage 0.05 with a multiplier of 120 gives 6, shown after the state label as
        // 06.00%, since the format pads to two integer digits.
        float value = _item.GrossPercentage * (_item.GetCurrentMarketMultiplierPercent() / 100f) * 100f;
        grossPercentageText.text = $"{_item.GetCurrentStateLabel()} {value:00.00}%";
    }

    protected virtual void SetActiveSelectButton(bool isActive)
    {
        selectButton.SetActive(isActive);
    }

    /// <summary>
    /// The mortgage button may be left unassigned and is then skipped, unlike selectButton, which
    /// is used without a check; both the GameObject and the interactable's own state are switched.
    /// </summary>
    protected virtual void SetActiveMortgageButton(bool isActive)
    {
        if (mortgageButton != null)
        {
            mortgageButton.gameObject.SetActive(isActive);
            mortgageButton.SetActive(isActive);
        }
    }

	/// <summary>
	/// Re-evaluates only the mortgage button, leaving the select button as it is.
	/// </summary>
	public virtual void SetActiveButton()
	{
		SetActiveMortgageButton(_item.InvestState == InvestStates.Bought && !_item.starterInvestment);
	}
}
