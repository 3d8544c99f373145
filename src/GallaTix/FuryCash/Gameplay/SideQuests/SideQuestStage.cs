using System;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
	/// <summary>One objective of a side quest.</summary>
	[Serializable]
	public class SideQuestStage
	{
		public string id;
		/// <summary>
		/// TextArea only makes the inspector field a multi-line box.
		/// </summary>
		[TextArea] public string objectiveText;
	}
}
