/*
 * Scales a value by day number and multiplier and floors the product: 7 at day 3 with 1.5 gives
 * floor(31.5) = 31, and day 0 always gives 0.
 */
using UnityEngine;

[System.Serializable]
public class MoneyItemScalizerValues
{
    int _currentDay;
    float _multiplier;

    public MoneyItemScalizerValues(float multiplier, int currentDay)
    {
        _multiplier = multiplier;
        _currentDay = currentDay;
    }

    public int GetValueScalized(int currentValue)
	{
        int scalizedValue = Mathf.FloorToInt(currentValue * _currentDay * _multiplier);

        return scalizedValue;
    }
}
