// Stand-in for MoreMountains.Tools.MMCooldown (MoreMountains Tools): a consumable duration that counts down while
// consumed (Update, scaled time), pauses when empty, then refills; each state change is reported.
using System;
using UnityEngine;

namespace MoreMountains.Tools
{
    [Serializable]
    public class MMCooldown
    {
        public enum CooldownStates { Idle, Consuming, Refilling, PauseOnEmpty }

        public delegate void OnStateChangeDelegate(CooldownStates newState);

        /// <summary>When true the duration is never consumed.</summary>
        public bool Unlimited = false;
        /// <summary>How long the duration lasts when consumed from full, in seconds.</summary>
        public float ConsumptionDuration = 2f;
        /// <summary>How long to wait once empty before refilling, in seconds.</summary>
        public float PauseOnEmptyDuration = 1f;
        /// <summary>How long a full refill takes, in seconds.</summary>
        public float RefillDuration = 1f;
        /// <summary>Whether Start may interrupt a refill.</summary>
        public bool CanInterruptRefill = true;

        [MMReadOnly]
        public CooldownStates CooldownState = CooldownStates.Idle;
        [MMReadOnly]
        public float CurrentDurationLeft;

        /// <summary>Called with the new state on every change made by the cooldown itself.</summary>
        public OnStateChangeDelegate OnStateChange;

        protected float _emptyReachedTimestamp = 0f;

        /// <summary>Fills the duration and goes back to Idle.</summary>
        public virtual void Initialization()
        {
            CurrentDurationLeft = ConsumptionDuration;
            ChangeState(CooldownStates.Idle);
            _emptyReachedTimestamp = 0f;
        }

        /// <summary>Starts consuming, from Idle, or from Refilling when CanInterruptRefill.</summary>
        public virtual void Start()
        {
            if (Unlimited || CooldownState == CooldownStates.Idle
                || (CooldownState == CooldownStates.Refilling && CanInterruptRefill))
            {
                ChangeState(CooldownStates.Consuming);
            }
        }

        /// <summary>Stops consuming: the cooldown waits, then refills.</summary>
        public virtual void Stop()
        {
            if (CooldownState == CooldownStates.Consuming)
            {
                _emptyReachedTimestamp = Time.time;
                ChangeState(CooldownStates.PauseOnEmpty);
            }
        }

        /// <summary>Advances the cooldown by Time.deltaTime.</summary>
        public virtual void Update()
        {
            if (Unlimited)
            {
                return;
            }

            switch (CooldownState)
            {
                case CooldownStates.Idle:
                    break;

                case CooldownStates.Consuming:
                    CurrentDurationLeft -= Time.deltaTime;
                    if (CurrentDurationLeft <= 0f)
                    {
                        CurrentDurationLeft = 0f;
                        _emptyReachedTimestamp = Time.time;
                        ChangeState(CooldownStates.PauseOnEmpty);
                    }
                    break;

                case CooldownStates.PauseOnEmpty:
                    if (Time.time - _emptyReachedTimestamp >= PauseOnEmptyDuration)
                    {
                        ChangeState(CooldownStates.Refilling);
                    }
                    break;

                case CooldownStates.Refilling:
                    if (RefillDuration <= 0f)
                    {
                        CurrentDurationLeft = ConsumptionDuration;
                    }
                    else
                    {
                        CurrentDurationLeft += (ConsumptionDuration / RefillDuration) * Time.deltaTime;
                    }
                    if (CurrentDurationLeft >= ConsumptionDuration)
                    {
                        CurrentDurationLeft = ConsumptionDuration;
                        ChangeState(CooldownStates.Idle);
                    }
                    break;
            }
        }

        private void ChangeState(CooldownStates newState)
        {
            CooldownState = newState;
            OnStateChange?.Invoke(newState);
        }
    }
}
