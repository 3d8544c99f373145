/*
 * Base for UI views, each giving its own setup and teardown.
 */
using UnityEngine;

public abstract class ViewBase : MonoBehaviour
{
    public abstract void Initialize();
    public abstract void Disable();
}
