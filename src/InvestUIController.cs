/*
 * Connects InvestUIView to the rest of the game. Awake finds the view on the same GameObject and
 * subscribes to its two button events, which are raised again as InvestmentMade and
 * InvestmentCanceled. The Show methods pass text or panel visibility on to the view and do nothing
 * when no view was found.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using System;

public class InvestUIController : MonoBehaviour
{
    #region Actions
    /// <summary>
    /// Listeners subscribe with +=; both are invoked with ?. so nothing happens when no one is
    /// subscribed.
    /// </summary>
    public Action InvestmentMade;
    public Action InvestmentCanceled;
    #endregion

    //References
    private InvestUIView investmentView;

    //Methods--------------------------------------------
    #region Unity Events
    private void Awake()
    {   
        //References
        investmentView = GetComponent<InvestUIView>();

        // Returning here skips the subscriptions, so without a view neither Action is ever raised.
        if (investmentView == null)
        {
            Debug.LogWarning($"[InvestUIController] No InvestUIView found on {name}. UI calls will be skipped.", this);
            return;
        }

        investmentView.InvestButtonPressed += OnInvestmentMade;
        investmentView.CancelButtonPressed += OnInvestmentCanceled;
    }
    #endregion

    #region GUI EVENTS
    private void OnInvestmentMade() {
        InvestmentMadeMethod();
    }

    private void OnInvestmentCanceled()
    {
        InvestmentCanceledMethod();
    }

    /// <summary>
    /// Every Show method checks the view first because Awake may have found none.
    /// </summary>
    public void ShowDialyPerformance(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowDialyPerformance(text);
    }

    public void ShowTotalNetPerformance(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowTotalNetPerformance(text);
    }

    public void ShowLoanRate(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowLoanRate(text);
    }

    public void ShowTotalEarnings(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowTotalEarnings(text);
    }

    public void ShowDailyDebt(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowDailyDebt(text);
    }

    public void ShowTotalDebt(string text)
    {
        if (investmentView == null)
        {
            return;
        }
        investmentView.ShowTotalDebt(text);
    }

    public void ShowInvestmentPanel(bool isActive)
    {
        if (investmentView == null)
        {
            return;
        }
        // The view disables each button when it is pressed, so the buttons are turned back on
        // before the panel opens; otherwise a reopened panel would ignore clicks.
        investmentView.EnableInvestmentButtons();
        investmentView.ShowInvestmentPanel(isActive);
    }
    #endregion

    #region Events
    private void InvestmentMadeMethod()
    {
        InvestmentMade?.Invoke();
    }

    private void InvestmentCanceledMethod()
    {
        InvestmentCanceled?.Invoke();
    }
    #endregion
}
