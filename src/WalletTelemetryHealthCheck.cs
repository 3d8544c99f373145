/*
 * After every scene load and on each Save game event, first tries to repair the wallet telemetry
 * wiring, then checks that all of its parts are in place. RepairTelemetryWiring makes the API
 * manager's inventory event listener the only enabled one, adding it if absent. When needed, it
 * also rebinds the money handler singleton to one in the current scene. RunHealthCheck traces an
 * ok line through the API manager if everything is present: the API manager, exactly one active
 * listener, an active money handler, and both money inventories for the first player. Otherwise it
 * logs a warning listing each flag.
 */
using System.Collections;
using GallaTix.FuryCash.Handlers;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WalletTelemetryHealthCheck : MonoBehaviour, MMEventListener<MMGameEvent>
{
    private const string CommonMoneyInventoryName = "KoalaMoneyInventory";
    private const string OrcMoneyInventoryName = "KoalaOrcMoneyInventory";

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        this.MMEventStartListening();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        this.MMEventStopListening();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The check is deferred to a coroutine so it runs one frame after the load instead of
        // inside the load callback.
        StartCoroutine(RunHealthCheckAfterSceneLoad(scene.name));
    }

    public void OnMMEvent(MMGameEvent eventType)
    {
        // Only game events named exactly Save trigger a check; the string comparison is
        // case-sensitive.
        if (eventType.EventName == "Save")
        {
            RunHealthCheck("save");
        }
    }

    private IEnumerator RunHealthCheckAfterSceneLoad(string sceneName)
    {
        // Let Furykit/inventory state settle after the new scene enables its objects.
        yield return null;
        RunHealthCheck("sceneLoaded:" + sceneName);
    }

    private void RunHealthCheck(string reason)
    {
        // Repair runs first, so the flags below describe the state after any rebinding or
        // re-enabling it did.
        RepairTelemetryWiring(reason);

        var sceneName = SceneManager.GetActiveScene().name;
        var apiManager = ApiManager.Instance;
        bool hasApiManager = apiManager != null;

        // Exactly one enabled listener is required; zero, or two or more, fail the check.
        int listenerCount = GetActiveInventoryEventListenerCount();
        bool hasSingleListener = listenerCount == 1;

        var moneyHandler = MoneyHandler.instance;
        bool hasMoneyHandler = moneyHandler != null && moneyHandler.isActiveAndEnabled;

        var playerId = ResolvePlayerId();
        // Both inventories are looked up under the first player's ID. With no level manager or no
        // players, the ID is null and both flags are false.
        bool hasCommonInventory = !string.IsNullOrEmpty(playerId)
            && Inventory.FindInventory(CommonMoneyInventoryName, playerId) != null;
        bool hasOrcInventory = !string.IsNullOrEmpty(playerId)
            && Inventory.FindInventory(OrcMoneyInventoryName, playerId) != null;

        if (hasApiManager && hasSingleListener && hasMoneyHandler && hasCommonInventory && hasOrcInventory)
        {
            ApiManager.TraceWalletTelemetry(
                $"WalletTelemetryHealthCheck ok reason={reason} scene={sceneName} save={GameDataSaveLoaderController.SaveId} player={playerId} pending={apiManager.PendingRequestCount} common={moneyHandler.CoinsQuantity} orc={moneyHandler.OrcCoinsQuantity}");
            return;
        }

        // The warning reports pending as -1 when there is no API manager.
        Debug.LogWarning(
            $"[WalletTelemetryHealthCheck] Wallet telemetry health issue reason={reason} scene={sceneName} save={GameDataSaveLoaderController.SaveId} " +
            $"apiReady={hasApiManager} listenerReady={hasSingleListener} moneyReady={hasMoneyHandler} playerId={(string.IsNullOrEmpty(playerId) ? "<none>" : playerId)} " +
            $"commonInventoryReady={hasCommonInventory} orcInventoryReady={hasOrcInventory} pending={(hasApiManager ? apiManager.PendingRequestCount : -1)}",
            this);
    }

    private void RepairTelemetryWiring(string reason)
    {
        InventoryEventListener apiInventoryListener = null;
        // The API manager's own listener is kept in preference to others, and one is added to its
        // object if missing.
        if (ApiManager.Instance != null)
        {
            apiInventoryListener = ApiManager.Instance.GetComponent<InventoryEventListener>();
            if (apiInventoryListener == null)
            {
                apiInventoryListener = ApiManager.Instance.gameObject.AddComponent<InventoryEventListener>();
                Debug.LogWarning($"[WalletTelemetryHealthCheck] Restored missing InventoryEventListener on ApiManager reason={reason}.", this);
            }
        }

        // This search includes inactive objects. With no API manager, the first element of the
        // result becomes the listener to keep.
        var allListeners = FindObjectsOfType<InventoryEventListener>(true);
        if (apiInventoryListener == null && allListeners.Length > 0)
        {
            apiInventoryListener = allListeners[0];
        }

        if (apiInventoryListener != null && !apiInventoryListener.enabled)
        {
            apiInventoryListener.enabled = true;
            Debug.LogWarning($"[WalletTelemetryHealthCheck] Re-enabled InventoryEventListener reason={reason}.", apiInventoryListener);
        }

        // Every other enabled listener is disabled, so at most the kept one stays enabled;
        // listeners already disabled are left alone.
        for (int i = 0; i < allListeners.Length; i++)
        {
            var listener = allListeners[i];
            if (listener == null || listener == apiInventoryListener || !listener.enabled)
            {
                continue;
            }

            listener.enabled = false;
            Debug.LogWarning($"[WalletTelemetryHealthCheck] Disabled duplicate InventoryEventListener on '{listener.name}' reason={reason}.", listener);
        }

        var sceneMoneyHandler = FindObjectOfType<MoneyHandler>();
        if (sceneMoneyHandler == null)
        {
            return;
        }

        var currentMoneyHandler = MoneyHandler.instance;
        // The singleton is replaced when it is missing, inactive, or belongs to a scene other than
        // the active one. The replacement is the first MoneyHandler found on an active object.
        if (currentMoneyHandler == null
            || !currentMoneyHandler.isActiveAndEnabled
            || currentMoneyHandler.gameObject.scene != SceneManager.GetActiveScene())
        {
            MoneyHandler.instance = sceneMoneyHandler;
            Debug.LogWarning($"[WalletTelemetryHealthCheck] Rebound MoneyHandler.instance to '{sceneMoneyHandler.name}' reason={reason}.", sceneMoneyHandler);
        }
    }

    private static int GetActiveInventoryEventListenerCount()
    {
        // Inactive objects are excluded here, so only listeners on active objects are counted.
        var listeners = FindObjectsOfType<InventoryEventListener>(false);
        var activeCount = 0;

        for (int i = 0; i < listeners.Length; i++)
        {
            if (listeners[i] != null && listeners[i].enabled)
            {
                activeCount++;
            }
        }

        return activeCount;
    }

    private static string ResolvePlayerId()
    {
        // The player ID comes from the first entry in the level manager's player list. Any missing
        // link returns null instead of throwing.
        if (!LevelManager.HasInstance
            || LevelManager.Instance.Players == null
            || LevelManager.Instance.Players.Count == 0
            || LevelManager.Instance.Players[0] == null)
        {
            return null;
        }

        return LevelManager.Instance.Players[0].PlayerID;
    }
}
