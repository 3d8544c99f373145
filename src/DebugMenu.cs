/*
 * Empty MonoBehaviour with no fields or methods, so it adds no behaviour.
 */
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugMenu : MonoBehaviour
{
}
