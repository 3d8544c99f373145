/*
 * Returns the game to the login scene and clears runtime state in between. StartReturn creates a
 * runner object that is kept across scene loads, so its coroutine survives the single-mode load.
 * The coroutine first unpauses time and audio, resets UI, singletons and static state, and clears
 * dynamic font atlases. It then loads the login scene and waits one more frame. Next it resets UI,
 * fonts and selection again for the new scene, unloads unused assets and runs garbage collection.
 * Finally it clears the guard flag and destroys the runner.
 */
using System.Collections;
using System.Collections.Generic;
using CashRPG.Rendering;
using GallaTix.FuryCash.Performance;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using GallaTix.FuryCash.Gameplay;

public static class ReturnToLoginRuntimeReset
{
    private const string DefaultLoginSceneName = "Login";
    /// <summary>
    /// Set in StartReturn and cleared only when the coroutine ends, so further StartReturn calls
    /// return immediately until then.
    /// </summary>
    private static bool _isReturningToLogin;

    public static void StartReturn(string loginSceneName = DefaultLoginSceneName)
    {
        if (_isReturningToLogin)
        {
            return;
        }

        _isReturningToLogin = true;

        // A static class cannot run coroutines, so a MonoBehaviour runner does it.
        // DontDestroyOnLoad keeps the runner alive through the single-mode load.
        var runnerObject = new GameObject(nameof(ReturnToLoginRuntimeReset));
        Object.DontDestroyOnLoad(runnerObject);
        runnerObject.AddComponent<ReturnToLoginRuntimeResetRunner>()
            .Run(string.IsNullOrEmpty(loginSceneName) ? DefaultLoginSceneName : loginSceneName);
    }

    private static IEnumerator ReturnToLoginCo(string loginSceneName, GameObject runnerObject)
    {
        PrepareForSceneExit();
        ResetDynamicTMPFontAtlases();

        var loadOperation = SceneManager.LoadSceneAsync(loginSceneName, LoadSceneMode.Single);
        // A null load operation skips the wait instead of blocking.
        while (loadOperation != null && !loadOperation.isDone)
        {
            yield return null;
        }

        // Waits one frame after the load finishes before acting on the new scene's objects.
        yield return null;

        // A second pass clears the dialogue UI and HUD that the newly loaded scene may have
        // brought.
        ResetRuntimeUI();
        ResetDynamicTMPFontAtlases();
        ResetEventSystemSelection();

        var unloadOperation = Resources.UnloadUnusedAssets();
        while (unloadOperation != null && !unloadOperation.isDone)
        {
            yield return null;
        }

        // The second collection reclaims objects released by the finalizers that ran in between.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();

        _isReturningToLogin = false;

        if (runnerObject != null)
        {
            Object.Destroy(runnerObject);
        }
    }

    private static void PrepareForSceneExit()
    {
        // Undoes a timeScale of 0 left by a paused popup such as the instructions panel; otherwise
        // the next scene would start frozen.
        Time.timeScale = 1f;
        AudioListener.pause = false;

        ResetRuntimeUI();
        ResetEventSystemSelection();

        if (MMPersistentSingleton<GameManager>.HasInstance)
        {
            MMPersistentSingleton<GameManager>.Instance.DestroyPersistentCharacter();
        }

        if (MMSingleton<InputManager>.HasInstance)
        {
            MMSingleton<InputManager>.Instance.enabled = true;
        }

        // Cancels all tweens and delayed calls without running their completion callbacks, so a
        // pending callback cannot freeze time again after the switch.
        LeanTween.cancelAll(false);
        MMSaveLoadManagerMethodJson.InvalidateCache();
        SelectionGenderUIController.ResetPendingGenderSelection();
        GameDataSaveLoaderController.ResetRuntimeLoadState();
        AdditiveSceneManager.ResetRuntimeLoadState();
        MMAdditiveSceneLoadingManager.ResetRuntimeState();
        FuryPlatformPerformanceBootstrap.ResetRuntimeState();
        FuryQualitySettingsManager.ResetRuntimeState();
        PixelationRuntime.ClearVerticalPixelsOverride();
    }

    private static void ResetRuntimeUI()
    {
        EnvironmentDetail.ForceCloseAllActiveDetails(true);
        ConversationRuntimeGuard.ResetRuntimeState();

        if (DialogueManager.isConversationActive)
        {
            DialogueManager.StopAllConversations();
        }

        StandardDialogueUI standardDialogueUi = DialogueManager.standardDialogueUI;
        if (standardDialogueUi != null && standardDialogueUi.conversationUIElements != null)
        {
            standardDialogueUi.conversationUIElements.HideImmediate();
        }

        if (MMSingleton<GUIManagerExtended>.HasInstance)
        {
            MMSingleton<GUIManagerExtended>.Instance.RestoreHUDVisibility();
        }
    }

    private static void ResetEventSystemSelection()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return;
        }

        eventSystem.SetSelectedGameObject(null);
    }

    private static void ResetDynamicTMPFontAtlases()
    {
        // FindObjectsOfTypeAll also returns loaded assets that nothing references. The HashSet
        // skips repeats by instance ID. Only Dynamic fonts are cleared, which drops glyphs added
        // at runtime; ReadFontAssetDefinition then rebuilds their lookup tables.
        TMP_FontAsset[] fontAssets = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        HashSet<int> processedFontIds = new HashSet<int>();

        for (int i = 0; i < fontAssets.Length; i++)
        {
            TMP_FontAsset fontAsset = fontAssets[i];
            if (fontAsset == null || !processedFontIds.Add(fontAsset.GetInstanceID()))
            {
                continue;
            }

            if (fontAsset.atlasPopulationMode != AtlasPopulationMode.Dynamic)
            {
                continue;
            }

            fontAsset.ClearFontAssetData();
            fontAsset.ReadFontAssetDefinition();
        }
    }

    /// <summary>
    /// Exists only to host the coroutine on the object it is attached to, which the coroutine
    /// destroys once it finishes.
    /// </summary>
    private sealed class ReturnToLoginRuntimeResetRunner : MonoBehaviour
    {
        public void Run(string loginSceneName)
        {
            StartCoroutine(ReturnToLoginCo(loginSceneName, gameObject));
        }
    }
}
