using UnityEngine;

/// <summary>
/// Controllers start their work when enabled and stop it when disabled; the view-side counterpart
/// is ViewBase.
/// </summary>
public abstract class ControllerBase : MonoBehaviour
{
    public virtual void OnEnable()
    {
    }

    public virtual void OnDisable()
    {
    }
}
