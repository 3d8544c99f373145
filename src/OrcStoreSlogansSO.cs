/*
 * Asset that holds the list of slogans for the orc store.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "OrcStoreSlogans", menuName = "ScriptableObjects/Store/OrcSlogans")]
public class OrcStoreSlogansSO : ScriptableObject
{
    public List<string> slogans;
}
