using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
	/// <summary>
	/// Shows or hides scene objects (and fires events) from a side quest's state, without code.
	/// Add one rule per thing to show or hide and put the objects in the rule's lists. Rules
	/// are evaluated when the component is enabled and after a reload. Leave objectsToEnable /
	/// objectsToDisable empty when the rule only fires an event.
	/// </summary>
	public class SideQuestStateBinding : MonoBehaviour
	{
		[SerializeField] private SideQuestData quest;
		[SerializeField] private List<Rule> rules = new List<Rule>();

		[Serializable]
		public class Rule
		{
			public SideQuestStateMatch when = new SideQuestStateMatch();
			[Tooltip("Enabled only while the rule matches.")]
			public List<GameObject> objectsToEnable = new List<GameObject>();
			[Tooltip("Disabled only while the rule matches.")]
			public List<GameObject> objectsToDisable = new List<GameObject>();
			public UnityEvent onEnter;
			public UnityEvent onExit;

			/// <summary>
			/// Runtime only, so it starts false each session. Silent evaluations update it too, so
			/// a reload never fires onEnter or onExit later.
			/// </summary>
			[NonSerialized] public bool wasMatching;
		}

		private void OnEnable()
		{
			// If the manager does not exist yet, nothing is subscribed, and later changes are
			// missed until the component is re-enabled.
			if (SideQuestManager.Instance != null)
			{
				SideQuestManager.Instance.OnQuestStateChanged += HandleStateChanged;
				SideQuestManager.Instance.OnReloaded += HandleReloaded;
			}

			// Applies the current state without firing events, so enabling the component never
			// replays onEnter.
			Evaluate(fireEvents: false);
		}

		private void OnDisable()
		{
			if (SideQuestManager.Instance != null)
			{
				SideQuestManager.Instance.OnQuestStateChanged -= HandleStateChanged;
				SideQuestManager.Instance.OnReloaded -= HandleReloaded;
			}
		}

		private void HandleReloaded()
		{
			Evaluate(fireEvents: false);
		}

		private void HandleStateChanged(SideQuestManager.StateChange change)
		{
			// Only changes to this binding's own quest trigger a re-evaluation.
			if (quest == null || change.questId != quest.id)
			{
				return;
			}

			Evaluate(fireEvents: true);
		}

		private void Evaluate(bool fireEvents)
		{
			if (quest == null || SideQuestManager.Instance == null)
			{
				return;
			}

			SideQuestState state = SideQuestManager.Instance.GetState(quest.id);
			int stage = SideQuestManager.Instance.GetStage(quest.id);

			foreach (Rule rule in rules)
			{
				bool matching = rule.when.Matches(state, stage);

				// An object listed in several rules ends up with whatever the last rule in list
				// order sets.
				foreach (GameObject target in rule.objectsToEnable)
				{
					if (target != null)
					{
						target.SetActive(matching);
					}
				}

				foreach (GameObject target in rule.objectsToDisable)
				{
					if (target != null)
					{
						target.SetActive(!matching);
					}
				}

				if (fireEvents && matching != rule.wasMatching)
				{
					if (matching)
					{
						rule.onEnter?.Invoke();
					}
					else
					{
						rule.onExit?.Invoke();
					}
				}

				rule.wasMatching = matching;
			}
		}
	}
}
