using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Each test starts on a fresh engine with its own empty persistent data folder.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;

        protected GameTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Engine.EchoLogs = false;
            Application.SetPersistentDataPath(DataPath);
            Engine.Reset();
            ResetGameStatics();
        }

        /// <summary>The game's static state as a new process has it (the engine's is reset by Engine.Reset).</summary>
        private static void ResetGameStatics()
        {
            typeof(ManagerLogin).GetProperty(nameof(ManagerLogin.UserEmail)).SetValue(null, null);
            ManagerLogin.OnLoginSuccess = null;
            SelectionGenderUIController.ResetPendingGenderSelection();
            GameDataSaveLoaderController.ResetRuntimeLoadState();
            Engine.RunRuntimeInitializeMethods(typeof(ManagerLogin).Assembly);
        }

        /// <summary>Quits and starts the game again on the same data folder (what was saved to disk stays).</summary>
        protected void Restart()
        {
            Engine.Reset();
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
