/*
 * Tracks which registered player colliders are inside this trigger volume and reports only the
 * edges to the shared context controller. EnterArea fires when the set goes from empty to
 * non-empty, and ExitArea fires when it empties or when the component is disabled while occupied.
 * The set lets several player colliders overlap at once without repeated notifications.
 */
using System.Collections.Generic;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.Level3
{
	/// <summary>
	/// Level 3 territory volume for one currency. Tells the LevelCurrencyContextController when a
	/// registered player enters or leaves it.
	/// </summary>
	[RequireComponent(typeof(Collider2D))]
	public class CurrencyAreaVolume : MonoBehaviour
	{
		[SerializeField] private MoneyType currency;

		public MoneyType Currency => currency;

		/// <summary>
		/// Holds only colliders that passed the registered-player check on entry, so when any other
		/// collider leaves, the Remove fails and the exit is ignored.
		/// </summary>
		private readonly HashSet<Collider2D> _playerCollidersInside = new HashSet<Collider2D>();

		private void Reset()
		{
			var collider = GetComponent<Collider2D>();
			if (collider != null)
			{
				collider.isTrigger = true;
			}
		}

		/// <summary>
		/// Clearing after the exit call means a later enable starts empty, so the next entry fires
		/// EnterArea again.
		/// </summary>
		private void OnDisable()
		{
			if (_playerCollidersInside.Count > 0 && LevelCurrencyContextController.Instance != null)
			{
				LevelCurrencyContextController.Instance.ExitArea(this);
			}

			_playerCollidersInside.Clear();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (!IsRegisteredPlayer(other)) return;

			// Example: two colliders of one player enter; the first moves the count from 0 to 1
			// and fires EnterArea, and the second sees the set already occupied.
			bool wasPlayerOutside = _playerCollidersInside.Count == 0;
			_playerCollidersInside.Add(other);
			if (wasPlayerOutside && LevelCurrencyContextController.Instance != null)
			{
				LevelCurrencyContextController.Instance.EnterArea(this);
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (!_playerCollidersInside.Remove(other)) return;

			if (_playerCollidersInside.Count == 0 && LevelCurrencyContextController.Instance != null)
			{
				LevelCurrencyContextController.Instance.ExitArea(this);
			}
		}

		private static bool IsRegisteredPlayer(Collider2D other)
		{
			var character = other != null ? other.GetComponentInParent<Character>() : null;
			return character != null && MMSingleton<LevelManager>.HasInstance &&
				MMSingleton<LevelManager>.Instance.Players != null &&
				MMSingleton<LevelManager>.Instance.Players.Contains(character);
		}
	}
}
