/*
 * Asset that stores the name of one investment NPC.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "NPC", menuName = "ScriptableObjects/Investment/NPC")]
public class NPCInvestSO : ScriptableObject
{
    public string npcName;
}
