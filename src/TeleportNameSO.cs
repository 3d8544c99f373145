/*
 * An asset whose teleportName string identifies a destination for buttons, teleporters and saves.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TeleportName", menuName = "ScriptableObjects/Teleporter/Name")]
public class TeleportNameSO : ScriptableObject
{
    public string teleportName;
}
