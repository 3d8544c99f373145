using System;
using GallaTix.FuryCash.Gameplay;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// The loan shark's book: at most one active loan at a time. A loan pays the principal into the
/// wallet and leaves a debt of principal plus interest, collected in nightly installments. A night
/// without enough money counts as a missed payment and adds a late charge to the debt. The loan is
/// saved with the scene's persistent objects.
/// </summary>
public class LoanSharkLoanManager : MMPersistentBase, MMEventListener<TimeOfDayEvent>
{
    /// <summary>
    /// Raised whenever any loan shark's debt changes (new loan, payment, missed payment, load).
    /// </summary>
    public static event Action LoanSharkDebtChanged;

    [Header("Loan Terms")]
    [SerializeField] private int maximumLoanAmount = 500;
    [SerializeField] private int defaultLoanAmount = 100;
    [SerializeField] private int interestPercent = 30;
    [Tooltip("Number of nightly installments the debt is split into")]
    [SerializeField] private int installments = 5;
    [Tooltip("Share of the installment added to the debt each time a payment is missed")]
    [SerializeField] private int lateChargePercent = 20;

    [Header("Notices")]
    [SerializeField] private Sprite alertPortrait;
    [SerializeField] private bool showNightlyNotices = true;
    [SerializeField] private float nightlyNoticeDuration = 4f;
    [SerializeField, TextArea] private string loanGrantedFormat = "Aqui tienes ${0}. Me debes ${1}: te cobro ${2} cada noche.";
    [SerializeField, TextArea] private string paymentFormat = "Te cobre ${0}. Todavia me debes ${1}.";
    [SerializeField, TextArea] private string missedPaymentFormat = "No tenias los ${0}. Te sumo ${1} de recargo. Me debes ${2}.";
    [SerializeField, TextArea] private string paidOffMessage = "Estamos a mano. Vuelve cuando necesites plata.";

    private LoanSharkLoanData _loanData = new LoanSharkLoanData();

    public bool HasActiveLoan => _loanData.activeLoan != null && _loanData.activeLoan.remainingBalance > 0;

    /// <summary>A new loan is possible only once the previous one is paid off.</summary>
    public bool CanRequestNewLoan => !HasActiveLoan && MaximumLoanAmount >= 1;

    public int MaximumLoanAmount => Mathf.Max(0, maximumLoanAmount);

    public int DefaultLoanAmount => Mathf.Clamp(defaultLoanAmount, 1, Mathf.Max(1, MaximumLoanAmount));

    public int InterestPercent => Mathf.Max(0, interestPercent);

    /// <summary>
    /// What tonight's collection takes: the installment, capped by the remaining balance.
    /// </summary>
    public int CurrentInstallmentAmount => HasActiveLoan
        ? Mathf.Min(Mathf.Max(1, _loanData.activeLoan.installmentAmount), _loanData.activeLoan.remainingBalance)
        : 0;

    public int RemainingBalance => HasActiveLoan ? _loanData.activeLoan.remainingBalance : 0;

    protected virtual void OnEnable()
    {
        this.MMEventStartListening<TimeOfDayEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<TimeOfDayEvent>();
    }

    /// <summary>
    /// Principal plus interest, rounded up: 100 at 30% gives 130.
    /// </summary>
    public int GetTotalDebtForPrincipal(int principal)
    {
        if (principal <= 0)
        {
            return 0;
        }

        return Mathf.CeilToInt(principal * (100 + InterestPercent) / 100f);
    }

    /// <summary>
    /// Grants a loan of amount (1 to MaximumLoanAmount) when none is active and a wallet exists: the
    /// principal goes into the wallet and the debt is split into installments. alert describes the
    /// loan for the success notice; with showAlert the manager shows it itself on the decision
    /// panel. Returns false, with a null alert, when the loan is refused.
    /// </summary>
    public bool TryRequestLoan(int amount, bool showAlert, out LoanSharkAlertData alert)
    {
        alert = null;
        if (!CanRequestNewLoan || amount < 1 || amount > MaximumLoanAmount || MoneyHandler.instance == null)
        {
            return false;
        }

        int totalDebt = GetTotalDebtForPrincipal(amount);
        int installmentCount = Mathf.Max(1, installments);
        _loanData.activeLoan = new LoanSharkLoanSave
        {
            principal = amount,
            remainingBalance = totalDebt,
            installmentAmount = Mathf.Max(1, Mathf.CeilToInt(totalDebt / (float)installmentCount)),
            installmentsRemaining = installmentCount,
            missedPayments = 0,
            daysActive = 0,
            surpriseChargesApplied = 0
        };

        MoneyHandler.instance.AddMoney(amount, ItemSourceType.Trader);

        alert = BuildAlert(string.Format(loanGrantedFormat, amount, totalDebt, CurrentInstallmentAmount));
        if (showAlert)
        {
            ShowAlert(alert, nightlyNoticeDuration);
        }

        SavePersistentStateNow();
        LoanSharkDebtChanged?.Invoke();
        return true;
    }

    public void OnMMEvent(TimeOfDayEvent eventType)
    {
        // Night starts a new day, so that is when the installment is due.
        if (eventType.EventType == TimeOfDay.Night && HasActiveLoan)
        {
            CollectInstallment();
        }
    }

    /// <summary>
    /// Takes the installment from the wallet when the coins cover it. Otherwise the payment is
    /// missed: a late charge (lateChargePercent of the installment, at least 1 when the percent is
    /// above zero) is added to the balance, and collection goes on on later nights until the
    /// balance is paid, however many nights that takes.
    /// </summary>
    private void CollectInstallment()
    {
        LoanSharkLoanSave loan = _loanData.activeLoan;
        loan.daysActive++;

        int payment = CurrentInstallmentAmount;
        int balance = MoneyHandler.instance != null ? MoneyHandler.instance.CoinsQuantity : 0;
        string notice;

        if (MoneyHandler.instance != null && balance >= payment)
        {
            MoneyHandler.instance.LessMoney(payment, ItemSourceType.Trader);
            loan.remainingBalance -= payment;
            loan.installmentsRemaining = Mathf.Max(0, loan.installmentsRemaining - 1);

            if (loan.remainingBalance <= 0)
            {
                _loanData.activeLoan = null;
                notice = paidOffMessage;
            }
            else
            {
                notice = string.Format(paymentFormat, payment, loan.remainingBalance);
            }
        }
        else
        {
            int lateCharge = lateChargePercent > 0 ? Mathf.Max(1, Mathf.CeilToInt(payment * lateChargePercent / 100f)) : 0;
            loan.missedPayments++;
            loan.installmentsRemaining = Mathf.Max(1, loan.installmentsRemaining);
            if (lateCharge > 0)
            {
                loan.remainingBalance += lateCharge;
                loan.surpriseChargesApplied++;
            }

            notice = string.Format(missedPaymentFormat, payment, lateCharge, loan.remainingBalance);
        }

        if (showNightlyNotices)
        {
            ShowAlert(BuildAlert(notice), nightlyNoticeDuration);
        }

        SavePersistentStateNow();
        LoanSharkDebtChanged?.Invoke();
    }

    private LoanSharkAlertData BuildAlert(string message)
    {
        return new LoanSharkAlertData
        {
            Portrait = alertPortrait,
            Message = message,
            Debt = RemainingBalance,
            ShowDebt = HasActiveLoan
        };
    }

    private static void ShowAlert(LoanSharkAlertData alert, float duration)
    {
        if (NPCOfferDecisionPanel.Instance != null)
        {
            NPCOfferDecisionPanel.Instance.ShowLoanSharkAlert(alert, duration);
        }
    }

    /// <summary>
    /// Writes this object into the persistence manager's file right away, so a loan or a payment
    /// is not lost when the game closes before the next full save.
    /// </summary>
    private void SavePersistentStateNow()
    {
        var extendedManager = MMPersistentSingleton<MMPersistenceManager>.Instance as MMPersistanceManagerExtended;
        if (extendedManager == null)
        {
            return;
        }

        extendedManager.SavePersistentObject(this);
    }

    public override string OnSave()
    {
        return JsonUtility.ToJson(_loanData);
    }

    /// <summary>
    /// Empty or unreadable data means no loan. A saved loan with nothing left to pay is dropped.
    /// </summary>
    public override void OnLoad(string data)
    {
        _loanData = new LoanSharkLoanData();
        if (!string.IsNullOrEmpty(data))
        {
            LoanSharkLoanData loadedData = JsonUtility.FromJson<LoanSharkLoanData>(data);
            if (loadedData != null && loadedData.activeLoan != null && loadedData.activeLoan.remainingBalance > 0)
            {
                _loanData.activeLoan = loadedData.activeLoan;
            }
        }

        LoanSharkDebtChanged?.Invoke();
    }
}
