/*
 * Packs a bool array into an int by adding the base raised to each true entry's index.
 */
using UnityEngine;

public class BoolToIntConverter
{
    private int _powBase;

    public BoolToIntConverter(int powBase) 
    {
        _powBase = powBase;
    }

    public int ConvertBool(bool[] bools) 
    {
        int result = 0;
        for (int i = 0; i < bools.Length; i++) 
        {
            if (bools[i]) 
            {
                // With base 2, {true, false, true} gives 2^0 + 2^2 = 1 + 4 = 5.
                result += (int)CalculatePowValue(i);
            }
        }
        return result;
    }

    private float CalculatePowValue(int value) 
    {
        return Mathf.Pow(_powBase, value);
    }
}
