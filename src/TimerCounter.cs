/*
 * Wraps an MMCooldown as a one-shot countdown that reports its start, each update and its end
 * through TimeCounterEvent. StartCounting subscribes to state changes, resets the cooldown to the
 * given length and starts it. The caller must then call UpdateTimer every frame to advance it. On
 * PauseOnEmpty the handler unsubscribes, stops the cooldown and raises the end event.
 */
using System;
using MoreMountains.Tools;
using UnityEngine;

[Serializable]
public class TimerCounter
{
    private MMCooldown _mmCooldown;

    public TimerCounter() 
    {
        _mmCooldown = new MMCooldown();
        // Sets up a one-second idle cooldown before any StartCounting call.
        RestartCoolDown(1);
    }

    private void RestartCoolDown(float timeCounting) 
    {
        _mmCooldown.Initialization();
        _mmCooldown.ConsumptionDuration = timeCounting;
        _mmCooldown.CurrentDurationLeft = timeCounting;
        _mmCooldown.Unlimited = false;
        _mmCooldown.CanInterruptRefill = false;
        // Put back to Idle so no state from a previous run carries over.
        _mmCooldown.CooldownState = MMCooldown.CooldownStates.Idle;
    }
    
    public void StartCounting(float timeCount) 
    {
        // Each start adds a handler and only StopCounting removes one, so starts and stops must
        // alternate to keep a single subscription.
        _mmCooldown.OnStateChange += OnStateChanged;
        RestartCoolDown(timeCount);
        _mmCooldown.Start();
        TimerStartedMethod();
    }

    public void UpdateTimer() 
    {
        _mmCooldown.Update();
        CurrentTimeMethod();
    }

    public void StopCounting() 
    {
        _mmCooldown.OnStateChange -= OnStateChanged;
        _mmCooldown.Stop();
    }

    private void OnStateChanged(MMCooldown.CooldownStates newState) 
    {
        if (newState == MMCooldown.CooldownStates.PauseOnEmpty) 
        {
            // Unsubscribing inside the handler means the end event is raised once per run.
            StopCounting();
            TimerEndedMethod();
        }
    }

    private void TimerStartedMethod() { TimeCounterEvent.Trigger(TimeCounterTypes.TimerStarted, _mmCooldown.CurrentDurationLeft); }
    private void CurrentTimeMethod() { TimeCounterEvent.Trigger(TimeCounterTypes.TimerUpdated, _mmCooldown.CurrentDurationLeft); }
    private void TimerEndedMethod() { TimeCounterEvent.Trigger(TimeCounterTypes.TimerEnded, _mmCooldown.CurrentDurationLeft); }
}
