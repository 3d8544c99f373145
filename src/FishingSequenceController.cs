/*
 * Runs the button waves of a fishing point as a coroutine. Each frame it reads the expected key of
 * the current wave and step, accepts a matching key release or mobile button press, and counts
 * steps until the wave's button list is done. After each wave it raises the completion callback,
 * waits two seconds and marks the wave done in the settings asset. It then either starts the next
 * wave or calls the success callback. FishingFailed stops everything from outside.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using System;

public class FishingSequenceController : MonoBehaviour
{
    public Action SequenceStarted;
    public Action SingleSequenceSuccess;
    Action SequenceCompleted;
    Action FishingSuccessed;

    [Header("Debug")]
    [MMReadOnly][SerializeField] FishingStates state;
    [MMReadOnly][SerializeField] string keyCodeName;
    [MMReadOnly][SerializeField] int _currentWave;
    [MMReadOnly][SerializeField] int _sequenceCounter;
    [MMReadOnly][SerializeField] int _maxSequence;

    public int CurrentWave => _currentWave;
    public int CurrentSequence => _sequenceCounter;

    FishingPointSettingsSO _fishingData;

    [Header("Testing")]
    [SerializeField] KeyCode _sequenceKey;

    /// <summary>
    /// Keeps a second coroutine from starting: SettingCurrentWave starts one only while this is
    /// false.
    /// </summary>
    bool _sequenceStarted;
    bool _listeningInputCorrect;
    /// <summary>
    /// Set by FishingMobileButtonPressed and kept until a frame consumes it, unlike the keyboard
    /// flag, which is recomputed every frame.
    /// </summary>
    bool _listeningMobileButtonCorrect;

    void UpdateState(FishingStates state)
    {
        this.state = state;
    }
    public void StartSequence(FishingPointSettingsSO fishingData, Action SequenceComplete, Action FishingSuccess)
    {

        UpdateState(FishingStates.Starting);
        _listeningInputCorrect = false;
        _listeningMobileButtonCorrect = false;
        _fishingData = fishingData;
        _fishingData.RestartSequence();
        FishingSuccessed = FishingSuccess;
        SequenceCompleted = SequenceComplete;
        _currentWave = 0;
        SettingCurrentWave();
    }

    public void FishingMobileButtonPressed(ButtonReferenceSO reference)
    {
        if(reference != null)
        {
            // A wrong button clears a pending correct press, because the flag is overwritten with
            // the comparison.
            _listeningMobileButtonCorrect = reference.buttonKeyCode == _sequenceKey;
        }
    }

    void SettingCurrentWave()
    {
        _sequenceCounter = 0;
        // Each wave needs at least one button reference, because SetKeyCode reads the entry at the
        // counter before the completion check.
        _maxSequence = _fishingData.fishingData[_currentWave].buttonReferences.Count;

        if (!_sequenceStarted)
        {
            _sequenceStarted = true;
            StartCoroutine(SubStartingSequence());
        }
    }


    IEnumerator SubStartingSequence()
    {
        UpdateState(FishingStates.PrepareFishing);
        UpdateState(FishingStates.ReadyToFish);
        SequenceStartedMethod();
        UpdateState(FishingStates.Fishing);

        while (_sequenceStarted)
        {
            SetKeyCode();
            ListeningInput();

            if (_listeningInputCorrect || _listeningMobileButtonCorrect)
            {
                _listeningInputCorrect = false;
                _listeningMobileButtonCorrect = false;
                // The completion check comes straight after the increment, so SetKeyCode never
                // reads the index equal to the list's count. With three buttons, the third hit
                // makes the counter 3 and ends the wave.
                AddToSequenceCounter();
            }

            if (MaxSequenceReached())
            {
                _sequenceStarted = false;
                SequenceCompleted?.Invoke();
                UpdateState(FishingStates.SequenceCompleted);
                yield return new WaitForSeconds(2);
                NextWave();
            }

            yield return null;
        }
    }

    void ListeningInput()
    {
        _listeningInputCorrect = Input.GetKeyUp(_sequenceKey);
    }

    void NextWave()
    {
        UpdateState(FishingStates.NextSequence);
        _fishingData.SetSingleSequenceCompleted(_currentWave);
      
        // Stops the finished wave's coroutine so that only the one SettingCurrentWave starts keeps
        // running.
        StopAllCoroutines();
        

        if (!_fishingData.FishingSequenceCompleted())
        {
            AddToWaveCounter();
            StopAllCoroutines();
            SettingCurrentWave();
        }
        else
        {
            UpdateState(FishingStates.Success);
            FishingSuccessed?.Invoke();
        }
    }

    void AddToWaveCounter() => _currentWave++;

    void AddToSequenceCounter()
    {
        _sequenceCounter ++;
        SingleSequenceSuccessMethod();
    }

    void SetKeyCode()
    {
        _sequenceKey = _fishingData.fishingData[_currentWave].buttonReferences[_sequenceCounter].buttonKeyCode;
        keyCodeName = _fishingData.fishingData[_currentWave].buttonReferences[_sequenceCounter].buttonName;
    }

    bool MaxSequenceReached() => _sequenceCounter >= _maxSequence;

    public void FishingFailed()
    {
        StopAllCoroutines();
        _sequenceStarted = false;
        _sequenceCounter = 0;
        _currentWave = 0;
        SequenceCompleted = null;
        FishingSuccessed = null;
        _listeningInputCorrect = false;
        _listeningMobileButtonCorrect = false;
        UpdateState(FishingStates.Failed);
    }

    void SequenceStartedMethod()
    {
        SequenceStarted?.Invoke();
    }

    void SingleSequenceSuccessMethod()
    {
        SingleSequenceSuccess?.Invoke();
    }
}
