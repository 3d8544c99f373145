/*
 * When enabled, logs a warning that MM_CINEMACHINE is required and then disables itself.
 */
using UnityEngine;

public class CinemachineActiveCameraMonitor : MonoBehaviour
{
    void OnEnable()
    {
        Debug.LogWarning("CinemachineActiveCameraMonitor requires MM_CINEMACHINE to be enabled.", this);
        enabled = false;
    }
}
