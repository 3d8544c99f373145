/*
 * Displays the investment panel: six text boxes, an invest button and a cancel button, all
 * assigned in the Inspector. Awake connects the buttons, hides the panel and fills every text box
 * with a placeholder. A pressed button disables itself and then raises its Action.
 * EnableInvestmentButtons is the only method here that turns the buttons back on.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

public class InvestUIView : MonoBehaviour
{
    #region Unity Events
    private void Awake()
    {
        // Every serialized reference must be assigned in the Inspector, or Awake throws a
        // NullReferenceException here or in the Show calls below.
        investButton.onClick.AddListener(MakeInvestement);
        cancelButton.onClick.AddListener(CancelInvestment);
        ShowInvestmentPanel(false);

        // Until real values arrive, money fields show "$ -" and the loan rate shows " - %".
        var money = "$ -";
        var percentage = " - %";

        ShowDialyPerformance(money);
        ShowTotalEarnings(money);
        ShowDailyDebt(money);
        ShowTotalDebt(money);
        ShowTotalNetPerformance(money);
        ShowLoanRate(percentage);

    }

    
    #endregion

    #region GUI Set
    public void ShowDialyPerformance(string text)
    {
        dialyPerformanceText.text = text;
    }

    public void ShowTotalEarnings(string text)
    {
        totalEarningsText.text = text;
    }

    public void ShowDailyDebt(string text)
    {
        dailyDebtText.text = text;
    }

    public void ShowTotalDebt(string text)
    {
        totalDebtText.text = text;
    }

    public void ShowTotalNetPerformance(string text)
    {
        totalNetPerformanceText.text = text;
    }

    public void ShowLoanRate(string text)
    {
        loanRateText.text = text;
    }

    public void ShowInvestmentPanel(bool isActive)
    {
        // Hiding or showing the panel's GameObject also hides or shows all of its children.
        investmentPanel.gameObject.SetActive(isActive);
    }

    #endregion

    #region GUI Events
    private void MakeInvestement()
    {
        // Disabling the Button component stops further clicks, so one press raises the event only
        // once until EnableInvestmentButtons runs.
        investButton.enabled = false;
        InvestButtonPressedMethod();
    }

    private void CancelInvestment()
    {
        cancelButton.enabled = false;
        CancelButtonPressedMethod();
    }

    /// <summary>
    /// Called by InvestUIController.ShowInvestmentPanel before the panel is shown again.
    /// </summary>
    public void EnableInvestmentButtons()
    {
        investButton.enabled = true;
        cancelButton.enabled = true;
    }
    #endregion

    #region Events

    public System.Action InvestButtonPressed;
    public System.Action CancelButtonPressed;

    private void InvestButtonPressedMethod()
    {
        InvestButtonPressed?.Invoke();
    }

    private void CancelButtonPressedMethod()
    {
        CancelButtonPressed?.Invoke();
    }
    #endregion

    #region Editor Interface

    [Header("Dependencies")]
    [SerializeField] private Transform investmentPanel;

    [Header("TextBoxes")]
    [SerializeField] private Text dialyPerformanceText;
    [SerializeField] private Text totalEarningsText;
    [SerializeField] private Text dailyDebtText;
    [SerializeField] private Text totalDebtText;
    [SerializeField] private Text totalNetPerformanceText;
    [SerializeField] private Text loanRateText;

    [Header("Buttons")]
    [SerializeField] private Button investButton;
    [SerializeField] private Button cancelButton;

    #endregion
}
