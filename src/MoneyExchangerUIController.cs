/*
 * Shows and hides the money exchanger frame and writes the common and orc money amounts from
 * MoneyExchangeData into their text boxes. The frame starts hidden from Awake. OpenShop fills the
 * texts, then enables the buttons and the frame; UpdateMoneyValues refreshes only the texts;
 * CloseShop disables the buttons, then the frame.
 */
using UnityEngine;
using MoreMountains.InventoryEngine;
using UnityEngine.UI;
using TMPro;

public class MoneyExchangerUIController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private Transform shopFrame;

    [Header("TextBoxes")]
    [SerializeField] TextMeshProUGUI commonMoneyText;
    [SerializeField] TextMeshProUGUI orcMoneyText;
    
    [Header("Buttons")]
    [SerializeField] BaseElementInteractable[] shopButtons;

    void Awake()
    {
        SetActiveShopFrame(false);
    }

    public void OpenShop(MoneyExchangeData data)
    {
        SetCommonMoneyText(data.commonMoneyAmount.ToString());
        SetOrcMoneyText(data.orcMoneyAmount.ToString());
        SetActiveShopButtons(true);
        SetActiveShopFrame(true);
    }

    public void UpdateMoneyValues(MoneyExchangeData data)
    {
        SetCommonMoneyText(data.commonMoneyAmount.ToString());
        SetOrcMoneyText(data.orcMoneyAmount.ToString());
    }

    public void CloseShop()
    {
        SetActiveShopButtons(false);
        SetActiveShopFrame(false);
    }

    void SetActiveShopFrame(bool isActive)
    {
        shopFrame.gameObject.SetActive(isActive);
    }

    void SetCommonMoneyText(string text)
    {
        commonMoneyText.text = text;
    }

    void SetOrcMoneyText(string text)
    {
        orcMoneyText.text = text;
    }

    void SetActiveShopButtons(bool active)
    {
        // Null slots are skipped, so gaps in the inspector array cause no error.
        foreach (BaseElementInteractable button in shopButtons)
        {
            if (button != null)
                button.SetActive(active);
        }
    }
}
