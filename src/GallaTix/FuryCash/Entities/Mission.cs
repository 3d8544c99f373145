/*
 * Inspector-authored mission definitions. A Mission groups NPCData entries, and each entry carries
 * dialogue lists, items handed out before and after completion, the items and quantities required
 * to finish, scene objects to toggle, and the ids of follow-up NPCs.
 */
using System;
using System.Collections.Generic;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.Events;

namespace GallaTix.FuryCash.Entities
{
	[Serializable]
	public class ItemToComplete
	{
		public InventoryItem item;
		public int quantity;
	}

	[Serializable]
	public class NPCData
	{
		public string id;
		public NPC npc;
		public bool isSingle;
		public List<string> mainDialogues;
		public List<string> permanentDialog;
		public List<string> endDialog;
		public string missionTitle;
		public List<InventoryItem> givenItems;
		public List<ItemToComplete> itemsToComplete;
		public List<InventoryItem> givenItemsAfterCompleteMission;
		public List<GameObject> objectsToEnable;
		public List<GameObject> objectsToDisable;
		
		[Space]
		public List<string> idNextNPCs;
	}

	[Serializable]
	public class Mission
	{
		public string missionId;
		/// <summary>
		/// Unity's serializer stores fields, not auto-properties, so Status is runtime-only here;
		/// the stored form is the int in StoredMission.
		/// </summary>
		public MissionStatus Status { get; set; }
		public List<NPCData> npcs;
		public UnityEvent onMissionCompleted;
	}
}
