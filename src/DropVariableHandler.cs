/*
 * Counts a float down in steps and broadcasts a DropValuEvent on start, on each step and at the
 * end. StartDropValue arms it, DroppingValue subtracts from the value, and StopDropValue disarms
 * it.
 */
using System;
using MoreMountains.TopDownEngine;
using UnityEngine;

[Serializable]
public class DropVariableHandler 
{
    protected float            _valueToDrop;
    protected bool             _dropValueStarted;

    
    public DropVariableHandler(float initialValue) 
    {
        _valueToDrop = initialValue;
        _dropValueStarted = false;
    }

    
    public void StartDropValue(float value) 
    {
        // A start is ignored while a drop is running, so the value cannot be reset mid-drop.
        if (!_dropValueStarted) 
        {
            _dropValueStarted = true;
            _valueToDrop = value;
            StartDropMethod();
        }
    }
    
    public void DroppingValue(float valueDropping) 
    {
        if (_dropValueStarted) 
        {
            // The check comes before subtracting: value 1 dropping by 2 becomes -1 and is
            // reported, and only the next call clamps it to 0 and raises DropEnded.
            if (_valueToDrop >= 0) 
            {
                _valueToDrop -= valueDropping;
                DroppingValueMethod();
            }
            else 
            {
                _valueToDrop = 0;
                DropValueEndedMethod();
            }
        }
    }
    
    public void StopDropValue() 
    {
        if (_dropValueStarted) 
        {
            _dropValueStarted = false;
            DropValueEndedMethod();
        }
    }

    protected void StartDropMethod() { DropValuEvent.Trigger(DropValueTypes.DropStarted, _valueToDrop); }
    protected void DroppingValueMethod() { DropValuEvent.Trigger(DropValueTypes.DroppingUpdated, _valueToDrop); }
    protected void DropValueEndedMethod() { DropValuEvent.Trigger(DropValueTypes.DropEnded, _valueToDrop); }
}
