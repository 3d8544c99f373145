/*
 * One-time pickup that reacts when a Player-tagged Character with a Health touches its trigger by
 * running a collect coroutine. The coroutine hides the visuals, starts the particles and sound,
 * and waits delayBeforeHealthApply. It then raises maximum and initial health by healthIncrease
 * and saves the collected flag. Finally it waits out the longest of the configured delays and the
 * sound length before deactivating. The collected flag round-trips through OnSave/OnLoad as JSON,
 * and both OnEnable and OnLoad deactivate the object once it is set.
 */
using GallaTix.FuryCash.UI;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using System.Collections;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.Pickups
{
	/// <summary>
	/// One-time pickup that permanently increases the player's health maximum.
	///
	/// The collected state persists via MMPersistentBase. The permanent health increase is
	/// applied to the player's Health when the pickup is collected.
	/// </summary>
	[RequireComponent(typeof(Collider2D))]
	public class PermanentHealthUpgradePickup : MMPersistentBase
	{
		[Header("Upgrade")]
		[SerializeField] private float healthIncrease = 10f;
		[SerializeField] private bool refillUpgradeAmount = true;

		[Header("Custom Pickup VFX")]
		[SerializeField] private ParticleSystem pickupBurstParticles;
		[SerializeField] private ParticleSystem flowParticles;
		[SerializeField] private float delayBeforeHealthApply = 0.5f;
		[SerializeField] private float disableAfterPickupDelay = 1.2f;
		[SerializeField] private bool moveFlowParticlesToTarget = true;
		[SerializeField] private float flowMoveDuration = 0.5f;
		[SerializeField] private float targetYOffset = 0.75f;
		[SerializeField] private bool detachParticlesOnPickup = true;
		[SerializeField] private bool stopParticlesBeforeDisable = true;
		[SerializeField] private bool keepPickupAliveUntilSFXFinishes = true;
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private AudioClip pickupSFX;

		[Header("Fallback Absorb Effect")]
		[SerializeField] private bool useFallbackAbsorbParticles = true;
		[SerializeField] private int particleCount = 14;
		[SerializeField] private float particleSpreadRadius = 0.65f;
		[SerializeField] private float particleTravelDuration = 0.45f;
		[SerializeField] private Color particleColor = new Color(0.35f, 1f, 0.55f, 1f);
		[SerializeField] private Sprite particleSprite;

		[Header("Visuals")]
		[SerializeField] private SpriteRenderer[] renderersToHide;
		[SerializeField] private GameObject[] objectsToHideOnPickup;

		[MMReadOnly]
		[SerializeField] private bool collected;

		private Collider2D _collider;
		/// <summary>
		/// Blocks re-entry while the collect coroutine runs; it is never cleared because the
		/// sequence ends by deactivating the object.
		/// </summary>
		private bool _isCollecting;

		private void Awake()
		{
			ValidateGuid();
			_collider = GetComponent<Collider2D>();
			_collider.isTrigger = true;

			// With nothing assigned, every child SpriteRenderer, including inactive ones, is
			// gathered; these also provide the fallback sprite for the absorb particles.
			if (renderersToHide == null || renderersToHide.Length == 0)
			{
				renderersToHide = GetComponentsInChildren<SpriteRenderer>(true);
			}
		}

		private void OnEnable()
		{
			// Keeps an already collected pickup hidden whenever it is enabled again.
			if (collected)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (collected || _isCollecting || !other.CompareTag("Player"))
			{
				return;
			}

			var character = other.GetComponentInParent<Character>();
			if (character == null || character.CharacterType != Character.CharacterTypes.Player)
			{
				return;
			}

			// Prefers the Character's cached Health and otherwise searches its children; without
			// any Health the touch is ignored and the pickup stays available.
			Health health = character.CharacterHealth != null ? character.CharacterHealth : character.GetComponentInChildren<Health>();
			if (health == null)
			{
				return;
			}

			StartCoroutine(CollectRoutine(character, health));
		}

		private IEnumerator CollectRoutine(Character character, Health health)
		{
			_isCollecting = true;
			// Both flags are set before any yield, so trigger calls during the delays return
			// early.
			collected = true;

			if (_collider != null)
			{
				// Disabling the collider also stops further trigger callbacks for the rest of the
				// sequence.
				_collider.enabled = false;
			}

			HidePickupVisuals();
			float sfxDuration = PlayPickupFeedback();

			float healthApplyDelay = Mathf.Max(0f, delayBeforeHealthApply);
			// Example: delays 0.5 and 1.2 with a 1.8 s sound give a disableDelay of 1.8, so health
			// applies at 0.5 and the object deactivates 1.3 s later.
			float disableDelay = Mathf.Max(healthApplyDelay, disableAfterPickupDelay, sfxDuration);

			// The VFX coroutine runs alongside these waits on the same component and is stopped
			// when the disable delay ends, even if still animating.
			Coroutine vfxCoroutine = StartCoroutine(PlayPickupVFX(character.transform));

			if (healthApplyDelay > 0f)
			{
				yield return MMCoroutine.WaitFor(healthApplyDelay);
			}

			ApplyHealthUpgrade(health);
			// Saving comes after the health change, so a stored collected flag always follows an
			// applied upgrade.
			PersistCollectedState();

			if (disableDelay > healthApplyDelay)
			{
				yield return MMCoroutine.WaitFor(disableDelay - healthApplyDelay);
			}

			if (vfxCoroutine != null)
			{
				StopCoroutine(vfxCoroutine);
			}

			StopPickupParticles();
			gameObject.SetActive(false);
		}

		private void ApplyHealthUpgrade(Health health)
		{
			if (healthIncrease <= 0f)
			{
				return;
			}

			// When this Health delegates to a master, the master is upgraded and its maximum and
			// initial values are copied back so both agree.
			Health masterHealth = health.MasterHealth != null ? health.MasterHealth : health;
			float previousMax = masterHealth.MaximumHealth;
			float newMax = previousMax + healthIncrease;
			masterHealth.MaximumHealth = newMax;
			masterHealth.InitialHealth += healthIncrease;

			if (masterHealth != health)
			{
				health.MaximumHealth = masterHealth.MaximumHealth;
				health.InitialHealth = masterHealth.InitialHealth;
			}

			// Example: max 100 becomes 110 with current 95; refilling gives min(110, 105) = 105,
			// otherwise current stays 95.
			float healthAfterUpgrade = refillUpgradeAmount
				? Mathf.Min(masterHealth.MaximumHealth, masterHealth.CurrentHealth + healthIncrease)
				: masterHealth.CurrentHealth;
			masterHealth.SetHealth(healthAfterUpgrade);
			masterHealth.UpdateHealthBar(true);
			health.UpdateHealthBar(true);

			Character character = health.GetComponentInParent<Character>();
			if (character != null)
			{
				// The bar feedback receives the old and new maximum, e.g. 100 and 110.
				HealthUpgradeBarFeedback.PlayForPlayer(character.PlayerID, previousMax, newMax);
			}
		}

		private void HidePickupVisuals()
		{
			if (renderersToHide != null)
			{
				foreach (SpriteRenderer renderer in renderersToHide)
				{
					if (renderer != null)
					{
						renderer.enabled = false;
					}
				}
			}

			if (objectsToHideOnPickup != null)
			{
				foreach (GameObject obj in objectsToHideOnPickup)
				{
					if (obj != null)
					{
						obj.SetActive(false);
					}
				}
			}
		}

		private float PlayPickupFeedback()
		{
			if (pickupBurstParticles != null)
			{
				PlayParticleSystem(pickupBurstParticles);
			}

			if (flowParticles != null)
			{
				PlayParticleSystem(flowParticles);
			}

			if (pickupSFX != null)
			{
				if (audioSource != null)
				{
					audioSource.PlayOneShot(pickupSFX);
				}
				else
				{
					AudioSource.PlayClipAtPoint(pickupSFX, transform.position);
				}

				// Returns 0 when keepPickupAliveUntilSFXFinishes is off, so the sound then never
				// lengthens the disable delay.
				return GetPickupSFXDuration();
			}

			return 0f;
		}

		private float GetPickupSFXDuration()
		{
			if (!keepPickupAliveUntilSFXFinishes || pickupSFX == null)
			{
				return 0f;
			}

			// Length scales by pitch: a 1.2 s clip at pitch 2 lasts 0.6 s; without an AudioSource
			// pitch 1 is assumed, and a zero pitch is treated as 1 to avoid dividing by zero.
			float pitch = audioSource != null ? Mathf.Abs(audioSource.pitch) : 1f;
			if (pitch <= 0f)
			{
				pitch = 1f;
			}

			return pickupSFX.length / pitch;
		}

		private IEnumerator PlayPickupVFX(Transform target)
		{
			// The steps run one after another: the flow particles travel first, then the absorb
			// particles start.
			if (flowParticles != null && moveFlowParticlesToTarget && target != null)
			{
				yield return StartCoroutine(MoveParticleSystemToTarget(flowParticles, target));
			}

			if (useFallbackAbsorbParticles)
			{
				yield return StartCoroutine(PlayFallbackAbsorbParticles(target));
			}
		}

		private void PlayParticleSystem(ParticleSystem particles)
		{
			if (particles == null)
			{
				return;
			}

			if (detachParticlesOnPickup)
			{
				// Unparenting with world position kept means the particles are not hidden when the
				// pickup root is deactivated.
				particles.transform.SetParent(null, true);
			}

			particles.Play(true);
		}

		private IEnumerator MoveParticleSystemToTarget(ParticleSystem particles, Transform target)
		{
			if (particles == null || target == null)
			{
				yield break;
			}

			// Moving a particle system that sits on the root would drag the pickup itself, so the
			// move is refused with a warning.
			if (particles.transform == transform)
			{
				Debug.LogWarning(
					$"{nameof(PermanentHealthUpgradePickup)} on '{name}' has Flow Particles assigned on the pickup root. " +
					"Put the ParticleSystem on a child object, or disable Move Flow Particles To Target, so the pickup itself is not moved.",
					this);
				yield break;
			}

			// The 0.01 floor keeps the division below from dividing by zero.
			float duration = Mathf.Max(0.01f, flowMoveDuration);
			float elapsed = 0f;
			Transform particleTransform = particles.transform;
			Vector3 start = particleTransform.position;

			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				float t = Mathf.Clamp01(elapsed / duration);
				// Ease-out cubic: t = 0.5 gives 1 - 0.125 = 0.875, so most of the travel happens
				// early.
				float eased = 1f - Mathf.Pow(1f - t, 3f);
				// The end point is recomputed each frame so the particles follow a moving player.
				Vector3 end = target.position + Vector3.up * targetYOffset;
				particleTransform.position = Vector3.Lerp(start, end, eased);
				yield return null;
			}
		}

		private void StopPickupParticles()
		{
			if (!stopParticlesBeforeDisable)
			{
				return;
			}

			StopParticleSystem(pickupBurstParticles);
			StopParticleSystem(flowParticles);
		}

		private static void StopParticleSystem(ParticleSystem particles)
		{
			if (particles != null)
			{
				// StopEmitting lets particles already alive finish their lifetime instead of
				// vanishing.
				particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
		}

		private IEnumerator PlayFallbackAbsorbParticles(Transform target)
		{
			// Without a target or particles, it only waits the travel duration so the sequence
			// keeps the same timing.
			if (target == null || particleCount <= 0)
			{
				yield return MMCoroutine.WaitFor(particleTravelDuration);
				yield break;
			}

			GameObject[] particles = new GameObject[particleCount];
			Vector3[] starts = new Vector3[particleCount];
			Vector3 spawnCenter = transform.position;

			for (int i = 0; i < particleCount; i++)
			{
				Vector2 offset = Random.insideUnitCircle * particleSpreadRadius;
				starts[i] = spawnCenter + new Vector3(offset.x, offset.y, 0f);
				particles[i] = CreateAbsorbParticle(starts[i]);
			}

			float elapsed = 0f;
			while (elapsed < particleTravelDuration)
			{
				elapsed += Time.deltaTime;
				float t = particleTravelDuration <= 0f ? 1f : Mathf.Clamp01(elapsed / particleTravelDuration);
				float eased = 1f - Mathf.Pow(1f - t, 3f);
				Vector3 end = target.position + Vector3.up * targetYOffset;

				for (int i = 0; i < particles.Length; i++)
				{
					if (particles[i] == null)
					{
						continue;
					}

					particles[i].transform.position = Vector3.Lerp(starts[i], end, eased);
					// Size shrinks linearly with unclamped-eased t, from 0.22 at spawn to 0.04 on
					// arrival.
					particles[i].transform.localScale = Vector3.one * Mathf.Lerp(0.22f, 0.04f, t);
				}

				yield return null;
			}

			// Every spawned particle is destroyed once travel completes.
			foreach (GameObject particle in particles)
			{
				if (particle != null)
				{
					Destroy(particle);
				}
			}
		}

		private GameObject CreateAbsorbParticle(Vector3 position)
		{
			var obj = new GameObject("HealthUpgradeParticle");
			obj.transform.position = position;

			var renderer = obj.AddComponent<SpriteRenderer>();
			// Falls back to the first sprite on the hidden renderers; if none exists the particle
			// has no sprite.
			renderer.sprite = particleSprite != null ? particleSprite : GetFallbackParticleSprite();
			renderer.color = particleColor;
			// The fixed sorting order of 20 applies within the default sorting layer.
			renderer.sortingOrder = 20;
			obj.transform.localScale = Vector3.one * 0.22f;

			return obj;
		}

		private Sprite GetFallbackParticleSprite()
		{
			if (renderersToHide == null || renderersToHide.Length == 0)
			{
				return null;
			}

			foreach (SpriteRenderer renderer in renderersToHide)
			{
				if (renderer != null && renderer.sprite != null)
				{
					return renderer.sprite;
				}
			}

			return null;
		}

		private void PersistCollectedState()
		{
			// The object is saved only when the persistence manager is the extended subclass; the
			// auto-save callback is invoked either way if assigned.
			var manager = MMPersistentSingleton<MMPersistenceManager>.Instance as MMPersistanceManagerExtended;
			if (manager != null)
			{
				manager.SavePersistentObject(this);
			}

			BedController.SetAutoSave?.Invoke();
		}

		public override string OnSave()
		{
			return JsonUtility.ToJson(new SaveData
			{
				collected = collected
			});
		}

		public override void OnLoad(string data)
		{
			// Empty data leaves the current flag untouched.
			if (string.IsNullOrEmpty(data))
			{
				return;
			}

			var save = JsonUtility.FromJson<SaveData>(data);
			// A loaded false flag only updates the field and does not reactivate an object that is
			// already hidden.
			collected = save.collected;

			if (collected)
			{
				gameObject.SetActive(false);
			}
		}

		[System.Serializable]
		private struct SaveData
		{
			public bool collected;
		}
	}
}
