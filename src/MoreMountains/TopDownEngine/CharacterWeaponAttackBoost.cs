/*
 * A character ability that raises the damage range of the character's melee weapon for a limited
 * time. BoostAttack records the weapon's current min and max damage, adds the boost to both, and
 * starts a TimerCounter. ProcessAbility updates that timer each frame while counting. When the
 * timer raises TimerEnded during this component's own update, the boost ends and the recorded
 * damage values are written back.
 */
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.TopDownEngine
{
	public class CharacterWeaponAttackBoost : CharacterAbility, MMEventListener<TimeCounterEvent>
	{
		protected MeleeWeapon _currentWeapon;
		protected TimerCounter _timerCounter;
		protected float _initialAttackMin;
		protected float _initialAttackMax;
		protected float _attackBoost;
		protected bool _countingTime;
		/// <summary>
		/// True only during this component's UpdateTimer call, which lets OnMMEvent ignore
		/// TimerEnded events raised by other timers.
		/// </summary>
		protected bool _updatingTimer;
		
		protected override void OnEnable()
		{
			base.OnEnable();
			this.MMEventStartListening<TimeCounterEvent>();
		}

		protected override void Initialization()
		{
			base.Initialization();
			_timerCounter = new TimerCounter();
		}
		
		public override void ProcessAbility()
		{
			base.ProcessAbility();
			CountingTime();
		}

		public virtual void BoostAttack(float attackBoost, float timeBoost)
		{
			// A boost that is already running is undone first, so the new boost is added to the
			// base damage rather than stacking.
			if (_countingTime)
			{
				RestartWeaponDamage();
			}
			_attackBoost = attackBoost;
			_countingTime = true;
			_timerCounter.StartCounting(timeBoost);
			WeaponAttackBoosted();
		}
		
		protected virtual void WeaponAttackBoosted()
		{
			_currentWeapon = GetComponentInChildren<MeleeWeapon>();

			if (_currentWeapon != null)
			{
				_initialAttackMin = _currentWeapon.MinDamageCaused;
				_initialAttackMax = _currentWeapon.MaxDamageCaused;
				_currentWeapon.MinDamageCaused += _attackBoost;
				_currentWeapon.MaxDamageCaused += _attackBoost;
			}
		}

		protected virtual void CountingTime()
		{
			if (_countingTime)
			{
				_updatingTimer = true;
				_timerCounter.UpdateTimer();
				_updatingTimer = false;
			}
		}

		protected virtual void BoostTimeEnded()
		{
			_countingTime = false;
			_timerCounter.StopCounting();
			RestartWeaponDamage();
		}

		protected virtual void RestartWeaponDamage()
		{
			if (_currentWeapon != null)
			{
				_currentWeapon.MinDamageCaused = _initialAttackMin;
				_currentWeapon.MaxDamageCaused = _initialAttackMax;
			}
		}
		
		public void OnMMEvent(TimeCounterEvent eventType)
		{
			// Only a TimerEnded event raised while this component's own timer is updating ends
			// a running boost.
			if(eventType.EventType  == TimeCounterTypes.TimerEnded && _countingTime && _updatingTimer)
			{
				BoostTimeEnded();
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			this.MMEventStopListening<TimeCounterEvent>();
		}
	}
}
