/*
 * Stores a fishing point's prize, its required rod and its list of waves, and tracks which waves
 * are done through the sequenceCompleted flag of each FishingData. The flags live on the asset, so
 * points sharing one asset share them. RestartSequence clears them at each start.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using UnityEngine;

[CreateAssetMenu(fileName ="FishingPoint", menuName = "ScriptableObjects/Fishing/FishingPoint")]
public class FishingPointSettingsSO : ScriptableObject
{
    public string fishingPointName;
    public int itemQuantity;
    public InventoryItem givenItem;
    public List<FishingData> fishingData;
    public InventoryItem fishingRod;
    
    int _fishingSequenceCounter;
    
    public bool FishingSequenceCompleted() 
    {
        _fishingSequenceCounter = 0;
        for (int i = 0; i < fishingData.Count; i++)
        {
            if (fishingData[i].sequenceCompleted)
            {
                AddToFishingSequence();
            }
        }

        // Counts the flagged waves from zero on each call. An empty list counts as completed
        // because 0 >= 0.
        return FishingHasBeenCompleted();
    }

    public void SetSingleSequenceCompleted(int sequence)
    {
        // Out-of-range wave indexes are ignored.
        if (sequence < 0 || sequence >= fishingData.Count)
        {
            return;
        }

        fishingData[sequence].sequenceCompleted = true;
    }

    public void RestartSequence()
    {
        for (int i = 0; i < fishingData.Count; i++)
        {
            fishingData[i].sequenceCompleted = false;
        }
    }
    void AddToFishingSequence() => _fishingSequenceCounter += 1;


    bool FishingHasBeenCompleted() => _fishingSequenceCounter >= fishingData.Count;
}

[System.Serializable]
public class FishingData
{
    public bool sequenceCompleted;
    public float sequenceTime;
    public List<ButtonReferenceSO> buttonReferences;
}
