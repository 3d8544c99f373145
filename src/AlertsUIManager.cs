/*
 * Turns inventory pick events and investment message events into stacked alert popups under one
 * container. Both handlers instantiate the alert prefab, start its show animation and add it to
 * activeAlerts. Once maxAlerts is reached, the oldest alert is destroyed to keep the cap. Each
 * alert gets a coroutine that removes it after alertDuration seconds, unless it was already
 * evicted. startLine is shown only while the list is non-empty, and listening runs from OnEnable
 * to OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.Tools;
using MoreMountains.InventoryEngine;

public class AlertsUIManager : MonoBehaviour, MMEventListener<MMInventoryEvent>,  MMEventListener<InvestmentMessageEvent>
{
    [SerializeField] private GameObject alertPrefab;
    [SerializeField] private Transform alertContainer; 
    [SerializeField] private float alertDuration = 5f; 
    [SerializeField] private int maxAlerts = 4;
    [SerializeField] private Image startLine;
    private List<GameObject> activeAlerts = new List<GameObject>();

    void OnEnable()
    {
        SetStartLine();
        StartListeningEvent();
        this.MMEventStartListening<InvestmentMessageEvent>();
    }

    public void StartListeningEvent()
    {
        this.MMEventStartListening<MMInventoryEvent>();
    }

    public void StopListentingEvent()
    {
        this.MMEventStopListening<MMInventoryEvent>();
    }

    public void ShowAlert(string itemName, int itemNumber, Sprite icon)
    {
        GameObject alertObject = Instantiate(alertPrefab, alertContainer);
        AlertUI alertUI = alertObject.GetComponent<AlertUI>();
        string message = $"Recibiste X{itemNumber} {itemName}";
        alertUI.SetAlert(message,icon );
        alertUI.ShowAlert();

        // With maxAlerts 4 and four alerts listed, the fifth is already instantiated before index
        // 0 is destroyed, so the count returns to 4 after the Add below.
        if (activeAlerts.Count >= maxAlerts)
        {
            GameObject oldestAlert = activeAlerts[0];
            activeAlerts.RemoveAt(0); 
            Destroy(oldestAlert);    
        }

        activeAlerts.Add(alertObject);
        StartCoroutine(HideAlertAfterDelay(alertObject, alertDuration));
        SetStartLine();
    }

    public void ShowMessageAlert(string message, Sprite icon)
    {
        GameObject alertObject = Instantiate(alertPrefab, alertContainer);
        AlertUI alertUI = alertObject.GetComponent<AlertUI>();
        alertUI.SetAlert(message, icon);
        alertUI.ShowAlert();

        if (activeAlerts.Count >= maxAlerts)
        {
            GameObject oldestAlert = activeAlerts[0];
            activeAlerts.RemoveAt(0);
            Destroy(oldestAlert);
        }

        activeAlerts.Add(alertObject);
        StartCoroutine(HideAlertAfterDelay(alertObject, alertDuration));
        SetStartLine();
    }

    void SetStartLine()
    {
        startLine.gameObject.SetActive(activeAlerts.Count > 0);
    }

    private IEnumerator HideAlertAfterDelay(GameObject alertObject, float delay)
    {
        yield return new WaitForSeconds(delay);

        // An alert evicted by the cap is no longer in the list, so this later coroutine skips it
        // instead of touching a destroyed object.
        if (activeAlerts.Contains(alertObject))
        {
            AlertUI alertUI = alertObject.GetComponent<AlertUI>();
            alertUI.HideAlert();
            activeAlerts.Remove(alertObject);
            // The object is destroyed in the same frame the Hide trigger fires, so the hide
            // animation does not get to play.
            Destroy(alertObject); 
            SetStartLine();
        }
    }

    public void OnMMEvent(MMInventoryEvent eventType)
    {
        // Inventory events sourced from a sale never produce an alert.
        if (eventType.Source == ItemSourceType.Sell)
        {
            return;
        }
        if(eventType.InventoryEventType == MMInventoryEventType.Pick && eventType.Quantity >=1)
        {
            var item = eventType.EventItem;
            string itemName = item.ItemName;
            int itemNumber = eventType.Quantity;
            Sprite icon = item.Icon;
            ShowAlert(itemName, itemNumber, icon);
        }
    }

    public void OnMMEvent(InvestmentMessageEvent eventType)
    {
        if (string.IsNullOrWhiteSpace(eventType.Message))
        {
            return;
        }

        ShowMessageAlert(eventType.Message, eventType.Icon);
    }

    void OnDisable()
    {
        StopListentingEvent();
        this.MMEventStopListening<InvestmentMessageEvent>();
    }
}
