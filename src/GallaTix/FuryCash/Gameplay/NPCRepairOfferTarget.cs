/*
 * Keeps a persistent repaired flag and uses it to swap two sets of scene objects: one set is
 * hidden and the other shown once repaired. Awake seeds the flag from the inspector value. Repair
 * sets it once and, if enabled, saves right away through the extended persistence manager. OnSave
 * and OnLoad round-trip the flag as JSON, and loading reapplies the object states.
 */
using UnityEngine;
using MoreMountains.Tools;

namespace GallaTix.FuryCash.Gameplay
{
    public class NPCRepairOfferTarget : MMPersistentBase
    {
        [Header("Repair State")]
        [SerializeField]
        private bool repairedOnStart;

        [Header("Objects To Disable When Repaired")]
        [SerializeField]
        private GameObject[] objectsToDeactivateOnRepair;

        [Header("Objects To Enable When Repaired")]
        [SerializeField]
        private GameObject[] objectsToActivateOnRepair;

        [SerializeField]
        private bool saveImmediatelyOnRepair = true;

        private bool _isRepaired;

        public bool IsRepaired => _isRepaired;

        private void Awake()
        {
            _isRepaired = repairedOnStart;
            ApplyState();
        }

        public bool Repair()
        {
            if (_isRepaired)
            {
                // Visuals are reapplied even when already repaired, but false tells the caller
                // nothing changed.
                ApplyState();
                return false;
            }

            _isRepaired = true;
            ApplyState();
            SaveStateIfNeeded();
            return true;
        }

        private void ApplyState()
        {
            // The two sets always take opposite states, so while unrepaired the first set is shown
            // and the second hidden.
            SetObjectsActive(objectsToDeactivateOnRepair, !_isRepaired);
            SetObjectsActive(objectsToActivateOnRepair, _isRepaired);
        }

        private void SetObjectsActive(GameObject[] targets, bool active)
        {
            if (targets == null)
            {
                return;
            }

            for (int i = 0; i < targets.Length; i++)
            {
                // Empty slots in the inspector arrays are skipped rather than throwing.
                if (targets[i] != null)
                {
                    targets[i].SetActive(active);
                }
            }
        }

        private void SaveStateIfNeeded()
        {
            if (!saveImmediatelyOnRepair)
            {
                return;
            }

            // If the instance is not the extended type, the cast gives null and no immediate save
            // happens.
            var persistenceManager = MMPersistenceManager.Instance as MMPersistanceManagerExtended;
            if (persistenceManager != null)
            {
                persistenceManager.SavePersistentObject(this);
            }
        }

        public override string OnSave()
        {
            NPCRepairOfferTargetData data = new NPCRepairOfferTargetData();
            data.isRepaired = _isRepaired;

            return JsonUtility.ToJson(data);
        }

        public override void OnLoad(string data)
        {
            // With no saved data, the state set in Awake is kept.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            NPCRepairOfferTargetData loadedData = JsonUtility.FromJson<NPCRepairOfferTargetData>(data);
            _isRepaired = loadedData.isRepaired;
            ApplyState();
        }
    }
}
