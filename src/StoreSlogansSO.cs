/*
 * Asset that holds the list of store slogans.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StoreSlogans", menuName = "ScriptableObjects/Store/Slogans")]
public class StoreSlogansSO : ScriptableObject
{
    public List<string> slogans;
}
