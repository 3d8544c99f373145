/*
 * Drives the contribution popup of a bank store screen: an input field for an amount, a message
 * frame confirming the contribution, and a progress text and bar showing a shared total against a
 * cap. Callers feed state through the Set methods, the input listener clamps typed amounts to the
 * current money, and SetActiveContributeMessage renders the current values. Opening the frame
 * wipes every stored value, so callers must set money, name and totals after calling
 * SetActiveContributeFrame.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;

public class InvestmentUIView : BankStoreUIController
{
    [Header("ContributeFrame")]
    [SerializeField] protected Transform contributeFrame;
    [SerializeField] protected Transform messageContributeFrame;

    [Header("InputFieldBox")]
    [SerializeField] protected TMP_InputField moneyContributeInputField;

    [Header("TextBox")]
    [SerializeField] protected TextMeshProUGUI titleText;
    [SerializeField] protected TextMeshProUGUI investmentContributeText;
    [SerializeField] protected TextMeshProUGUI progressContributeText;

    [Header("ProgressBar")]
    [SerializeField] protected Image investmentProgressBar;

    [Header("Button")]
    [SerializeField] protected BaseElementInteractable closeContributeMessageButton;

    [Header("Settings")]
    [SerializeField] protected string titleMessage;
    [SerializeField] protected string inputFieldPlaceHolderMessage;
    [SerializeField] protected string investmentContributeMessage;

    protected string _investmentName;
    protected int _moneyContributed;
    protected int _currentMoney;
    protected int _globalContributed;
    protected int _maxInvestmentContribute;

    public int MoneyContributed => _moneyContributed;

    protected override void Awake()
    {
        base.Awake();

        SetActiveContributeFrame(false);
        SetActiveContributeMessage(false);

        SetActiveCloseContributeFrameButton(false);

        // Add Listener
        moneyContributeInputField.onValueChanged.AddListener(MoneyContributeChanged);
        SetTitleText();
    }

    /// <summary>
    /// Resets values and clears the input whether the frame is opening or closing, and only when
    /// contributeFrame is assigned. ActivateInputField focuses the field so typing can start right
    /// away.
    /// </summary>
    public virtual void SetActiveContributeFrame(bool isActive)
    {
        if (contributeFrame != null)
        {
            RestartValues();

            moneyContributeInputField.text = null;
            moneyContributeInputField.ActivateInputField();
            contributeFrame.gameObject.SetActive(isActive);
        }
    }

    public virtual void SetInvestmentName(string name)
    {
        _investmentName = name;
    }

    public virtual void SetCurrentMoney(int currentMoney)
    {
        _currentMoney = currentMoney;
    }

    public virtual void SetMoneyContributed(int moneyContributed)
    {
        _moneyContributed = moneyContributed;
    }

    public virtual void SetGloblalContributed(int globalContributed)
    {
        _globalContributed = globalContributed;
    }

    public virtual void SetMaxInvestmentContribute(int maxInvestmentContribute)
    {
        _maxInvestmentContribute = maxInvestmentContribute;
    }

    public virtual void SetActiveContributeMessage(bool isActive)
    {
        if (messageContributeFrame != null)
        {
            messageContributeFrame.gameObject.SetActive(isActive);
        }

        if (investmentContributeText != null)
        {
            // The message puts the prefix and the amount on one line and the investment name on
            // the next.
            var message = $"{investmentContributeMessage} {_moneyContributed} \n {_investmentName}";
            investmentContributeText.gameObject.SetActive(isActive);
            investmentContributeText.text = message;
        }

        SetProgressText();
        SetProgressBar();
    }

    public virtual void SetActiveCloseContributeFrameButton(bool isActive)
    {
        closeContributeMessageButton.SetActive(isActive);
    }

    /// <summary>
    /// Sets _currentMoney to 0, and MoneyContributeChanged clamps to it, so every typed amount
    /// becomes 0 until SetCurrentMoney is called again.
    /// </summary>
    protected virtual void RestartValues()
    {
        SetCurrentMoney(0);
        SetMoneyContributed(0);
        SetGloblalContributed(0);
        SetMaxInvestmentContribute(0);
        SetInvestmentName(null);
    }

    /// <summary>
    /// Empty or non-numeric text leaves the previous amount untouched. A number is clamped to the
    /// range 0.._currentMoney and written back; for example, with 500 money, typing 750 shows 500
    /// and a negative entry shows 0.
    /// </summary>
    protected virtual void MoneyContributeChanged(string value)
    {
        int money = 0;

        if (!string.IsNullOrEmpty(value))
        {
            if (int.TryParse(value, out money))
            {
                _moneyContributed = money;
                _moneyContributed = Mathf.Clamp(_moneyContributed, 0, _currentMoney);

                moneyContributeInputField.text = $"{_moneyContributed}";
            }
        }
    }

    protected virtual void SetTitleText()
    {
        titleText.text = titleMessage;
        moneyContributeInputField.placeholder.GetComponent<TextMeshProUGUI>().text = inputFieldPlaceHolderMessage;
    }

    protected virtual void SetProgressText()
    {
        progressContributeText.text = $"{_globalContributed}/{_maxInvestmentContribute}";
    }

    protected virtual void SetProgressBar()
    {
        // Fills the bar by the fraction of the cap reached; for example, 250 of 1000 fills a
        // quarter. A cap of 0 gives an empty bar instead of dividing by zero.
        float progress = _maxInvestmentContribute != 0 ? (float)_globalContributed / _maxInvestmentContribute : 0f;
        investmentProgressBar.fillAmount = progress;
    }
}
