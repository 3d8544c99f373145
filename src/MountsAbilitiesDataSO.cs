/*
 * Asset listing mount ability entries, creatable from the asset menu under Mounts.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MountAbility", menuName = "ScriptableObjects/Mounts/Abilities")]

public class MountsAbilitiesDataSO : ScriptableObject
{
    public List<MountsAbilitiesData> abilitiesData;
}
