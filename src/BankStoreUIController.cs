/*
 * Opens and closes a bank store panel that lists investments. OpenStore reveals the frame, enables
 * the store buttons, rebuilds one display per InvestData from a hidden template and hides the HUD.
 * CloseStore reverses the frame, buttons and HUD. The frame is toggled through CanvasGroup alpha
 * and raycast blocking rather than by deactivating it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BankStoreUIController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] protected Transform investmentParent;
    [SerializeField] protected CanvasGroup bankStoreFrame;
    [SerializeField] protected BaseElementInteractable[] storeButtons;
    [SerializeField] private GameObject hud;
    [Header("Template")]
    [SerializeField] protected InvestmentDisplayTemplate investmentDisplayTemplate;

    protected virtual void Awake()
    {
        // Awake starts the store closed, which also re-enables the HUD.
        CloseStore();
        investmentDisplayTemplate.gameObject.SetActive(false);
    }

    public virtual void OpenStore(List<InvestData> items)
    {
        SetActiveBankStore(true);
        SetActiveButtons(true);
        ShowInvestmentInfo(items);
        hud.SetActive(false);
    }

    protected virtual void ShowInvestmentInfo(List<InvestData> items)
    {
        // Earlier displays are destroyed before new ones are built, so reopening does not
        // duplicate entries; Destroy takes effect at the end of the frame.
        foreach (Transform item in investmentParent.transform)
        {
            Destroy(item.gameObject);
        }
        foreach (var itemData in items)
        {
            InvestmentDisplayTemplate display = Instantiate(investmentDisplayTemplate, investmentParent);
            display.DisplayInvestmentData(itemData);
            display.gameObject.SetActive(true);
            display.SetActiveButton();
        }
    }

    public virtual void CloseStore()
    {
        SetActiveBankStore(false);
        SetActiveButtons(false);
        hud.SetActive(true);
    }

    protected virtual void SetActiveBankStore(bool isActive)
    {
        if (bankStoreFrame != null)
        {
            bankStoreFrame.alpha = isActive ? 1f : 0f;
            bankStoreFrame.blocksRaycasts = isActive;
        }
    }

    protected virtual void SetActiveButtons(bool isActive)
    {
        foreach (var item in storeButtons)
        {
            if (item != null)
            {
                item.SetActive(isActive);
            }
        }
    }
}
