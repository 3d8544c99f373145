/*
 * Reacts to time-of-day switches by toggling a pop-up, its trigger collider and a set of day-only
 * objects. Awake hides the pop-up and the collider. Day hides both and shows the day objects
 * again, while Night enables the collider and hides the day objects but leaves the pop-up as it
 * is. The setters are virtual, so subclasses can change what each toggle does.
 */
using UnityEngine;

public class PopUpTimeElement : MonoBehaviour,ITimeOfDayEventElement
{
    [Header("Dependencies")]
    [SerializeField]protected Transform popUpObject;
    [SerializeField] protected Transform[] elementsToDesactivate;
    protected Collider2D _collider;
    private void Awake()
    {
        // This picks the first Collider2D on this object or its children. Because the toggle
        // deactivates the collider's whole GameObject, a collider on this same object would
        // deactivate this entire object.
        _collider = GetComponentInChildren<Collider2D>();
        SetActivePopUpObject(false);
        SetActiveCollider(false);
    }
    protected virtual void SetActivePopUpObject(bool isActive)
    {
        if (popUpObject != null) popUpObject.gameObject.SetActive(isActive);
    }
    protected virtual void SetActiveCollider(bool isActive)
    {
        if (_collider != null) _collider.gameObject.SetActive(isActive);
    }
    protected virtual void SetActiveDaysElements(bool isActive)
    {
        for (int i = 0; i < elementsToDesactivate.Length; i++)
        {
            var element = elementsToDesactivate[i];
            if (element != null) element.gameObject.SetActive(isActive);
        }
    }
    public void TimeofDaySwitch(TimeOfDay timeofDay)
    {
        switch (timeofDay)
        {
            // Any TimeOfDay value other than Day or Night leaves everything unchanged.
            case TimeOfDay.Day:
                SetActivePopUpObject(false);
                SetActiveCollider(false);
                SetActiveDaysElements(true);
                break;
            case TimeOfDay.Night:
                SetActiveCollider(true);
                SetActiveDaysElements(false);
                break;
            default:
                break;
        }
    }
}
