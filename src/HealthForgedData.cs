/*
 * Serializable pairing of a blacksmith receipt with an integer health level.
 */
using System;
using UnityEngine;

[Serializable]
public class HealthForgedData
{
    public BlacksmithReceipts itemForged;
    public int healthLevel;
}
