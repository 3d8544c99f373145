/*
 * Serializable containers for save state. A GameData root holds player stats, two money counters,
 * obtained and picked items, chest states and mission progress; list entries are identified by a
 * string id or name, and mission and NPC statuses are kept as plain ints. The constructor
 * allocates the three top-level lists so a new save starts with empty lists.
 */
using System;
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.Events;

namespace GallaTix.FuryCash.Entities
{
	[Serializable]
	public class GameData
	{
		/// <summary>
		/// Initializers give a freshly constructed GameData its starting values: 360 time elapsed,
		/// 30 health, attack 2 and defense 1, while both money counters start at zero.
		/// </summary>
		public float timeElapsed = 360;
		public float health = 30;
		public float attackLevel = 2;
		public float defenseLevel = 1;
		public int money;
		public int orcMoney;
		public List<ItemObtained> obtainedItems;
		public List<ItemPicked> pickedItems;
		public List<ChestStoredData> chests;
		public MissionsData missionsData;

		public GameData()
		{
			this.obtainedItems = new List<ItemObtained>();
			this.pickedItems = new List<ItemPicked>();
			this.chests = new List<ChestStoredData>();
		}
	}
	
	[Serializable]
	public class ItemObtained
	{
		public string itemId;
		public int quantity;
		
		/// <summary>
		/// The parameterless constructor lets an entry be created empty and filled field by field.
		/// </summary>
		public ItemObtained()
		{
		}
		
		public ItemObtained(string itemId, int quantity)
		{
			this.itemId = itemId;
			this.quantity = quantity;
		}

	}
	
	[Serializable]
	public class MissionsData
	{
		public List<StoredMission> missions;
		public List<NPCStoredData> npcs;
		
		public MissionsData()
		{
			this.missions = new List<StoredMission>();
			this.npcs = new List<NPCStoredData>();
		}
	}
	
	[Serializable]
	public class StoredMission
	{
		public string missionId;
		public int missionStatus;
	}
	
	[Serializable]
	public class NPCStoredData
	{
		public string id;
		public string missionId;
		public int status;
	}
	
	[Serializable]
	public class ItemPicked
	{
		public string name;
		public bool picked;
	}
	
	[Serializable]
	public class ChestStoredData
	{
		public string name;
		public bool isOpened;
	}

}
