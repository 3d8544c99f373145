using MoreMountains.Tools;
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay.SideQuests
{
	/// <summary>
	/// Saves side quest state on the "Save" game event and loads it on the "Load" game event.
	/// The .sidequests file name includes the game object name, so it must carry the SAME name
	/// as your PlayerStats save object, e.g.
	///   PlayerStats / PlayerStats.savefile
	///   PlayerStats / PlayerStats.sidequests
	/// </summary>
	public class SideQuestSaveBridge : MonoBehaviour, MMEventListener<MMGameEvent>
	{
		[SerializeField] private bool persistent = true;
		[SerializeField] private string saveFileExtension = ".sidequests";
		[SerializeField] private string saveFolderName = "SideQuests/";

		private SaveFileAndFolderGetter _saveFileAndFolderGetter;

		private void Awake()
		{
			// The save file name is keyed by this GameObject's name, so renaming the object
			// changes which .sidequests file is read and written.
			_saveFileAndFolderGetter = new SaveFileAndFolderGetter(gameObject.name);
		}

		private void OnEnable()
		{
			this.MMEventStartListening<MMGameEvent>();
		}

		private void OnDisable()
		{
			this.MMEventStopListening<MMGameEvent>();
		}

		public void OnMMEvent(MMGameEvent eventType)
		{
			// With persistent off, both Save and Load are ignored and quest state lives only in
			// memory.
			if (!persistent)
			{
				return;
			}

			if (eventType.EventName == "Save")
			{
				SaveSideQuests();
			}
			else if (eventType.EventName == "Load")
			{
				LoadSideQuests();
			}
		}

		private void SaveSideQuests()
		{
			// With no manager there is nothing to save, so any existing file is left untouched.
			if (SideQuestManager.Instance == null)
			{
				return;
			}

			var data = SideQuestManager.Instance.GetSaveData();
			string fileName = _saveFileAndFolderGetter.DetermineSaveName(saveFileExtension);
			string folderName = _saveFileAndFolderGetter.DetermineUserNameFolder(saveFolderName);
			MMSaveLoadManager.Save(data, fileName, folderName);
		}

		private void LoadSideQuests()
		{
			if (SideQuestManager.Instance == null)
			{
				return;
			}

			string fileName = _saveFileAndFolderGetter.DetermineSaveName(saveFileExtension);
			string folderName = _saveFileAndFolderGetter.DetermineUserNameFolder(saveFolderName);

			// A missing or corrupt file applies an EMPTY save (all neutral).
			var data = (SideQuestsSaveData)MMSaveLoadManager.Load(typeof(SideQuestsSaveData), fileName, folderName);

			SideQuestManager.Instance.ApplySaveData(data ?? new SideQuestsSaveData());
		}
	}
}
