/*
 * Inventory version of the investment card that adds a contribute button and a progress bar for
 * the daily contribution. Display first runs the base fill, then sets the bar and the
 * "current/max" text. The button overrides call the base logic first and then decide the
 * contribute button: on activation it needs positive stored money, a Bought state and
 * MaxContributeReached returning true. Both deactivation paths reset the stored money to 0.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InvestmentInventoryDisplayTemplate : InvestmentDisplayTemplate
{
    [SerializeField] protected BaseElementInteractable contributeButton;

    [Header("ProgressBar")]
    [SerializeField] protected Image progressBar;
    [SerializeField] protected TextMeshProUGUI progressInvestmentText;
    
    protected override void Awake()
    {
        base.Awake();
        // Unlike the base card, the mortgage and contribute buttons start visible.
        SetActiveMortgageButton(true);
        SetActiveContributeButton(true);
    }

    public override void DisplayInvestmentData(InvestData item)
    {
        base.DisplayInvestmentData(item);
        SetProgressBar();
        SetProgressText();
    }

    public override void ActivateMortgage()
    {
        base.ActivateMortgage();

        bool isMinCurrentMoneyReached = _currentMoney > 0;
        bool isMaxContributeReached = _item.MaxContributeReached();
        bool isBuyState = _item.InvestState == InvestStates.Bought;
        bool isActive = isMinCurrentMoneyReached && isBuyState && isMaxContributeReached;
        SetActiveContributeButton(isActive);
    }

    public override void DesactivateMortgage()
    {
        base.DesactivateMortgage();
        bool isBoughtState = _item.InvestState == InvestStates.Bought;
        bool isStarter = _item != null && _item.starterInvestment;
        // Repeats the base mortgage rule, with a null guard only on the starter check.
        SetActiveMortgageButton(isBoughtState && !isStarter);
        SetActiveContributeButton(isBoughtState);
        // Clears the stored money so a later activation needs a fresh SetCurrentMoney before
        // contribute can show.
        SetCurrentMoney(0);
    }

    public override void DesactiveInvestmentInteraction()
    {
        base.DesactiveInvestmentInteraction();
        SetActiveContributeButton(false);
        SetCurrentMoney(0);
    }

    protected virtual void SetActiveContributeButton(bool isActive)
    {
        if (contributeButton != null)
        {
            contributeButton.gameObject.SetActive(isActive);
            contributeButton.SetActive(isActive);
        }
    }

    protected virtual void SetProgressBar()
    {
        float currentContribute = _item.DailyContribute;
        float maxContribute = _item.maxDailyContribute;
        // Fraction of the max already contributed, e.g. 30 of 120 fills a quarter; a max of 0
        // shows an empty bar instead of dividing by zero.
        float value = maxContribute != 0 ? currentContribute / maxContribute : 0;

        progressBar.fillAmount = value;
    }

    protected virtual void SetProgressText()
    {
        progressInvestmentText.text = $"{_item.DailyContribute}/{_item.maxDailyContribute}";
    }
}
