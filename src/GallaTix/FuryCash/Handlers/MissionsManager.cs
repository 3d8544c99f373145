/*
 * Runs the main mission chain. The NPCs of each mission are activated one after another, and when
 * an NPC reports no further interactors, the mission is marked complete and the next one in the
 * serialized list starts. NPC callbacks feed back into this class: shown messages go to the quests
 * manager, finished main dialogues append to the mission log, and played roles decide who is
 * activated next. Progress is saved as per-mission statuses and restored by LoadMission, which
 * must run before any NPC interaction. The fill image shows completed missions as a fraction of
 * the list.
 */
using System;
using System.Collections.Generic;
using GallaTix.FuryCash.Entities;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.Handlers
{
    public class MissionsManager : MonoBehaviour
    {
        [SerializeField]
        private List<Mission> mainMissions;
        [SerializeField]
        private QuestsManager quests;
        [SerializeField]
        private ItemPicker itemPicker;
        [SerializeField]
        private Inventory gameInventory;

        private Mission currentMission;
        [SerializeField]
        private MissionLog missionLog;
        private int missionIndex;

        [SerializeField]
        private Image controlStatusMission;
        /// <summary>
        /// Re-raises the talking flag of every NPC found under the parent passed to LoadMission.
        /// </summary>
        public event Action<bool> OnTalkWithNPC;

        private void SetupNPCs(Transform npcsParent)
        {
            // Passing true includes inactive NPCs, so NPCs that start hidden are still forwarded.
            List<NPC> npcsInScene = new List<NPC>(npcsParent.GetComponentsInChildren<NPC>(true));

            foreach (NPC npc in npcsInScene)
            {
                npc.OnTalkWithNPC += talking => OnTalkWithNPC?.Invoke(talking);
            }
        }

        public void LoadMission(MissionsData missionsData, Transform npcsParent)
        {
            SetupNPCs(npcsParent);

            // Without saved data the chain starts at the first mission with an empty progress bar.
            if(missionsData == null)
            {
                missionIndex = 0;
                controlStatusMission.fillAmount = 0;
                StartMission(missionIndex);
            }
            else
            {
                // The position of the stored entry is used as the index into mainMissions, so
                // stored missions must keep the list's order. If no stored mission is InProgress,
                // no mission is started here.
                int mIndex = 0;
                foreach (StoredMission storedMission in missionsData.missions)
                {
                    if (storedMission.missionStatus == (int)MissionStatus.InProgress)
                    {
                        missionIndex = mIndex;
                        StartMission(missionIndex);
                        break;
                    }
                    mIndex++;
                }

                // Each saved NPC is rebound to its mission and returned to its stored state. Ids
                // that match no mission or no NPC only produce a warning.
                foreach (NPCStoredData storedNPC in missionsData.npcs)
                {
                    Mission mission = mainMissions.Find(m => m.missionId == storedNPC.missionId);
                    NPCData npcData = mission != null ? mission.npcs.Find(n => n.id == storedNPC.id) : null;
                    if (npcData != null)
                    {
                        NPCState status = (NPCState)storedNPC.status;
                        npcData.npc.Clear();
                        npcData.npc.OnMessageShown += MessageShown;
                        npcData.npc.OnRolePlayed += SetNextInteractor;
                        npcData.npc.SetData(mission.missionId, npcData, itemPicker, gameInventory);

                        npcData.npc.SetInitialState(status);
                    }
                    else
                    {
                        Debug.LogWarning($"NPC with id {storedNPC.id} is not registered in mission {storedNPC.missionId}");
                    }
                }
            }
        }

        private void UpdateBarStatusMission()
        {
            // The float cast avoids integer division; for example, 3 of 4 missions done gives
            // 0.75.
            controlStatusMission.fillAmount = (float)missionIndex / mainMissions.Count;
        }

        public MissionsData GetMissionsData()
        {
            MissionsData missionsData = new MissionsData();
            foreach (Mission mission in mainMissions)
            {
                StoredMission storedMission = new StoredMission();
                storedMission.missionId = mission.missionId;
                storedMission.missionStatus = (int)mission.Status;

                missionsData.missions.Add(storedMission);
            }

            return missionsData;
        }

        private void StartMission(int missionIndex)
        {
            // Past the last mission nothing starts, and currentMission keeps pointing at the
            // finished one.
            if (missionIndex >= mainMissions.Count)
            {
                Debug.LogWarning($"Mission {missionIndex} has not been added yet");
                return;
            }
            currentMission = mainMissions[missionIndex];
            currentMission.Status = MissionStatus.InProgress;
            Debug.Log($"<Color='cyan'>Start mission: {currentMission.missionId}</Color>");

            // Only the first NPC of a mission is set up here. The others are activated later by
            // SetNextInteractor, using the ids its role returns.
            NPCData npcData = currentMission.npcs[0];
            // Clear runs before the handlers are attached. The same sequence is repeated wherever
            // an NPC is activated.
            npcData.npc.Clear();
            npcData.npc.OnMessageShown += MessageShown;
            npcData.npc.OnRolePlayed += SetNextInteractor;
            npcData.npc.SetData(currentMission.missionId, npcData, itemPicker, gameInventory);
            npcData.npc.MainDialogFinished += OnMainDialogFinished;
        }

        private void OnMainDialogFinished(string _missionLog, NPC currentNPC)
        {
            // The handler detaches itself, so each activation appends its log text once.
            currentNPC.MainDialogFinished -= OnMainDialogFinished;
            missionLog.AppendText(_missionLog);
        }

        private void SetNextInteractor(List<string> nextInteractors)
        {
            // An empty list ends the mission: the index advances, the bar is refreshed and
            // StartMission moves on. For example, finishing index 0 of 5 missions sets the bar to
            // 0.2 and starts index 1.
            if (nextInteractors.Count == 0)
            {
                currentMission.Status = MissionStatus.Completed;
                currentMission?.onMissionCompleted.Invoke();
                Debug.Log($"<Color='green'>Mission '{currentMission.missionId}' completed</Color>");

                if (currentMission.Status == MissionStatus.Completed)
                {
                    missionIndex++;
                    UpdateBarStatusMission();
                }
                StartMission(missionIndex);
            }
            else
            {
                // Each listed id is looked up only among the current mission's NPCs.
                foreach (string interactorId in nextInteractors)
                {
                    NPCData npcData = currentMission.npcs.Find(n => n.id == interactorId);
                    npcData.npc.Clear();
                    npcData.npc.OnMessageShown += MessageShown;
                    npcData.npc.OnRolePlayed += SetNextInteractor;
                    npcData.npc.SetData(currentMission.missionId, npcData, itemPicker, gameInventory);
                    npcData.npc.MainDialogFinished += OnMainDialogFinished;
                }
            }
        }
        private void MessageShown(string message)
        {
            // Messages shown by NPCs are passed on with a duration of 5.
            quests.ShowMessage(message, 5);
        }
    }
}
