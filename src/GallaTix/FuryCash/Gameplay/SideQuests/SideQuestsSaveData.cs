using System;
using System.Collections.Generic;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
	/// <summary>
	/// Serialized quest state, one entry per quest. Serialize with
	/// MMSaveLoadManager.Save / Load.
	/// </summary>
	[Serializable]
	public class SideQuestsSaveData
	{
		public List<SideQuestSaveEntry> quests;

		public SideQuestsSaveData()
		{
			// Created here so a new save holds an empty list rather than null.
			quests = new List<SideQuestSaveEntry>();
		}
	}

	[Serializable]
	public class SideQuestSaveEntry
	{
		public string questId;
		public int state;
		public int stage;
	}
}
