/*
 * Queues outgoing POST and DELETE calls, keeps them in PlayerPrefs under a key derived from the
 * stored user email, and sends them in order, head first, from a pump coroutine. EnqueueRequest
 * rewrites old ledger payloads, drops repeated ledger balances and merges bursts of identical
 * requests before the pump hands the head item to SendOnceWithOptionalRefresh. A 401 or 403
 * triggers one token refresh and resend. The head leaves the queue only once counted as delivered;
 * otherwise the pump waits a jittered, doubling backoff and retries it. A generation counter lets
 * user switches and QA clears stop a running pump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class ApiManager : MonoBehaviour
{
    /// <summary>
    /// Payload value that NormalizeLedgerRequestForBackend replaces in a transaction's type and
    /// entity fields before it is queued and again before it is sent.
    /// </summary>
    private const string LegacyPropertyTelemetryName = "Property";

    /// <summary>
    /// Sent as the Authorization bearer value by both POST and DELETE builds; LoadBearerToken and
    /// SaveBearerToken set it, and a successful refresh overwrites it.
    /// </summary>
    public string bearerToken = "YOUR_BEARER_TOKEN";
    /// <summary>
    /// Exchanged at the token endpoint when a send gets 401 or 403; if it is empty, the refresh
    /// fails at once and raises SessionExpired.
    /// </summary>
    public string refreshToken;
    public EnviromentSO enviroment; // Asigna el ScriptableObject de entorno desde el Inspector    
    /// <summary>
    /// Set only by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static ApiManager Instance { get; private set; }
    /// <summary>
    /// Read by TryGetLedgerBalanceScope, so ledger deduplication is scoped by user id, while the
    /// queue key itself follows the stored email instead.
    /// </summary>
    public static string UserId { get; private set; }
    [Header("Persistence Keys")]
    private const string TokenKey = "BearerToken";
    private const string RefreshTokenKey = "RefreshToken";
    /// <summary>
    /// Per-user queues are stored under this prefix plus "_" and the normalized email; a value
    /// under the bare prefix is deleted on startup by DeleteLegacyGlobalQueue.
    /// </summary>
    private const string RequestQueueKey = "RequestQueueOffline";
    /// <summary>
    /// Suffix used when the email or user id is empty or whitespace, so all such sessions share one
    /// queue key and one ledger scope.
    /// </summary>
    private const string UnknownUserQueueKey = "unknown";
    /// <summary>
    /// Holds 1 while QA tracing is on; any other value or a missing key keeps TraceWalletTelemetry
    /// silent.
    /// </summary>
    private const string WalletTelemetryTraceKey = "QA_WalletTelemetryTrace";

    [Header("Retry/Backoff")]
    [SerializeField] private float initialBackoffSeconds = 1f;
    /// <summary>
    /// Caps the doubled backoff before jitter is applied, so at the default of 30 an actual wait
    /// can reach 33 seconds.
    /// </summary>
    [SerializeField] private float maxBackoffSeconds = 30f;
    /// <summary>
    /// Only compared with zero: any positive value allows one refresh and resend per send attempt,
    /// and zero sends 401 and 403 down the ordinary client-error path.
    /// </summary>
    [SerializeField] private int maxRefreshAttemptsPerItem = 1;

    /// <summary>
    /// An identical request enqueued within this many seconds of the previous one replaces the tail
    /// entry instead of adding a new one.
    /// </summary>
    [Header("Coalescing")]
    [SerializeField] private float coalesceWindowSeconds = 0.85f; // en segundos

    /// <summary>
    /// Wait used by the DrainQueueBeforeExit overload that takes only a callback.
    /// </summary>
    [Header("Flush")]
    [SerializeField] private float defaultQueueDrainTimeoutSeconds = 4f;

    [Header("Behavior")]
    [Tooltip("Si true, los 4xx cuentan como 'entregados' y se retiran. Por defecto false para NO perder datos.")]
    [SerializeField] private bool treatClientErrorAsDelivered = false;

    /// <summary>
    /// Last unscaled enqueue time per request key; entries are never removed one by one, only all
    /// together on a user switch or QA clear.
    /// </summary>
    private readonly Dictionary<string, float> _lastEnqueueTimeByKey = new Dictionary<string, float>();
    /// <summary>
    /// Together with _lastEnqueueKey, detects the same request being enqueued twice within one
    /// frame.
    /// </summary>
    private int _lastEnqueueFrame = -1;
    /// <summary>
    /// Pending requests in send order; index 0 is the one the pump is working on, and it is removed
    /// only after delivery.
    /// </summary>
    private readonly List<RequestData> _queue = new List<RequestData>();
    /// <summary>
    /// Last balance queued per ledger scope, used to drop a ledger payload whose balance has not
    /// changed; it lives in memory only, so it starts empty after each launch.
    /// </summary>
    private readonly Dictionary<string, int> _lastLedgerBalanceByScope = new Dictionary<string, int>();

    [Header("Testing")]
    [SerializeField] public bool isTesting = false;

    public event Action SessionExpired;

    private string _lastEnqueueKey = null;
    /// <summary>
    /// True from StartPumpIfNeeded until the pump finds the queue empty; it stops a second pump
    /// from being started alongside.
    /// </summary>
    private bool _pumpRunning = false;
    /// <summary>
    /// Seconds to wait after the next failure; it grows with each failure and returns to
    /// initialBackoffSeconds after a delivery, a queue switch or a QA clear.
    /// </summary>
    private float _currentBackoff = 1f;
    private System.Random _rng;
    /// <summary>
    /// Set by MarkQueueDirty and cleared by every PersistQueue, so the debounced write is skipped
    /// when something has already saved.
    /// </summary>
    private bool _queueDirty = false;
    private bool _persistCoroutineRunning = false;
    /// <summary>
    /// PlayerPrefs key of the queue held in _queue; SwitchQueueToCurrentUser compares it with the
    /// current key to tell whether the stored email has changed.
    /// </summary>
    private string _queuePrefsKey;
    /// <summary>
    /// Each pump captures this value when it starts and exits at its next check once it differs,
    /// which is how a user switch or QA clear retires an old pump.
    /// </summary>
    private int _queueGeneration = 0;
    /// <summary>
    /// Makes NotifySessionExpired raise the event at most once until SaveBearerToken stores new
    /// tokens.
    /// </summary>
    private bool _sessionExpiredNotified;

    /// <summary>
    /// Keeps the first instance alive across scene loads as the singleton. Outside testing, it
    /// loads the tokens, removes the shared legacy queue, loads this user's queue and resumes
    /// sending if anything is pending.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return; // evita inicializar otra instancia como Singleton
        }

        _rng = new System.Random();
        _currentBackoff = initialBackoffSeconds;

        // Cargas una sola vez
        if (!isTesting)
        {
            LoadBearerToken();
            DeleteLegacyGlobalQueue();
            LoadQueueOnce();

            if (_queue.Count > 0)
                StartPumpIfNeeded();
        }

    }

    /// <summary>
    /// Saves the queue at once on pause, so pending requests reach PlayerPrefs without waiting for
    /// the debounced write.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause && !isTesting)
            PersistQueue();
    }

    private void OnApplicationQuit()
    {
        if (!isTesting)
            PersistQueue();
    }

    private void LoadBearerToken()
    {
        if (isTesting)
            return;

        if (PlayerPrefs.HasKey(TokenKey))
        {
            bearerToken = PlayerPrefs.GetString(TokenKey);
        }

        if (PlayerPrefs.HasKey(RefreshTokenKey))
        {
            refreshToken = PlayerPrefs.GetString(RefreshTokenKey);
        }
    }
    // ---------- CARGA Y GUARDA COLA ----------
    private void LoadQueueOnce()
    {
        if (isTesting)
            return;

        // Remembers the key even when nothing is stored under it, so later saves go to the same
        // user's slot.
        string queueKey = GetCurrentQueuePrefsKey();
        _queuePrefsKey = queueKey;

        if (!PlayerPrefs.HasKey(queueKey))
            return;

        // JsonUtility cannot read a top-level list, hence the wrapper; a null wrapper or a null
        // list becomes an empty queue.
        var wrapper = JsonUtility.FromJson<RequestQueueWrapper>(PlayerPrefs.GetString(queueKey));
        var persisted = (wrapper != null && wrapper.Requests != null) ? wrapper.Requests : new List<RequestData>();

        _queue.Clear();
        _queue.AddRange(persisted);
    }

    /// <summary>
    /// Writes the whole queue as JSON under the active key and flushes PlayerPrefs; Callback is not
    /// serialized, so reloaded items have none.
    /// </summary>
    private void PersistQueue()
    {
        if (isTesting)
            return;

        _queueDirty = false;
        var wrapper = new RequestQueueWrapper
        {
            Requests = _queue
        };

        var json = JsonUtility.ToJson(wrapper);
        PlayerPrefs.SetString(GetActiveQueuePrefsKey(), json);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Debounces saves for requests that are not ledger requests: any number of changes within half
    /// a second lead to a single PersistQueue call.
    /// </summary>
    private void MarkQueueDirty()
    {
        if (isTesting)
            return;

        _queueDirty = true;
        if (!_persistCoroutineRunning)
        {
            _persistCoroutineRunning = true;
            StartCoroutine(DebouncedPersistCoroutine());
        }
    }

    private IEnumerator DebouncedPersistCoroutine()
    {
        // A realtime wait, so a timeScale of zero does not hold the save back.
        yield return new WaitForSecondsRealtime(0.5f);
        if (_queueDirty)
            PersistQueue();
        _persistCoroutineRunning = false;
    }

    /// <summary>
    /// Stores the tokens for a login and switches the in-memory queue to the key for the email
    /// currently in PlayerPrefs. It also re-arms the SessionExpired notification.
    /// </summary>
    public void SaveBearerToken(string token, string refreshToken)
    {
        if (isTesting)
            return;

        bearerToken = token;
        this.refreshToken = refreshToken;
        // Runs after the new tokens are held, so a pump started for the new user's queue sends with
        // them; the old user's queue is still persisted under its own key, which follows the email.
        SwitchQueueToCurrentUser();
        _sessionExpiredNotified = false;

        PlayerPrefs.SetString(TokenKey, token);
        PlayerPrefs.SetString(RefreshTokenKey, refreshToken);
        PlayerPrefs.Save();
    }

    public static void SetUserId(string userId)
    {
        UserId = userId;
    }

    /// <summary>
    /// Counts in-memory items only, including the one currently being sent.
    /// </summary>
    public int PendingRequestCount => _queue.Count;

    public void PersistQueueNow()
    {
        PersistQueue();
    }

    /// <summary>
    /// Drops this user's pending requests from memory and PlayerPrefs and resets the coalescing,
    /// ledger balance and backoff state; the generation bump stops any running pump at its next
    /// check.
    /// </summary>
    [ContextMenu("QA/Clear Current User Telemetry Queue")]
    public void ClearCurrentUserTelemetryQueueForQA()
    {
        if (isTesting)
            return;

        var queueKey = GetActiveQueuePrefsKey();
        _queueGeneration++;
        _queue.Clear();
        _lastEnqueueTimeByKey.Clear();
        _lastEnqueueKey = null;
        _lastEnqueueFrame = -1;
        _lastLedgerBalanceByScope.Clear();
        InventoryEventListener.ClearReportedWalletBalanceCacheForQA();
        _currentBackoff = initialBackoffSeconds;
        _queueDirty = false;
        _persistCoroutineRunning = false;
        _pumpRunning = false;

        if (PlayerPrefs.HasKey(queueKey))
            PlayerPrefs.DeleteKey(queueKey);

        PlayerPrefs.Save();
        Debug.LogWarning($"QA cleared API telemetry queue for current user key '{queueKey}'.");
    }

    [ContextMenu("QA/Enable Wallet Telemetry Trace")]
    public void EnableWalletTelemetryTraceForQA()
    {
        PlayerPrefs.SetInt(WalletTelemetryTraceKey, 1);
        PlayerPrefs.Save();
        Debug.LogWarning("QA wallet telemetry trace enabled.");
    }

    [ContextMenu("QA/Disable Wallet Telemetry Trace")]
    public void DisableWalletTelemetryTraceForQA()
    {
        PlayerPrefs.DeleteKey(WalletTelemetryTraceKey);
        PlayerPrefs.Save();
        Debug.LogWarning("QA wallet telemetry trace disabled.");
    }

    /// <summary>
    /// Read from PlayerPrefs on each call, so enabling or disabling tracing takes effect
    /// immediately.
    /// </summary>
    public static bool WalletTelemetryTraceEnabled => PlayerPrefs.GetInt(WalletTelemetryTraceKey, 0) == 1;

    public static void TraceWalletTelemetry(string message)
    {
        if (!WalletTelemetryTraceEnabled)
            return;

        Debug.Log($"[WalletTelemetryTrace] frame={Time.frameCount} t={Time.unscaledTime:F2} scene={SceneManager.GetActiveScene().name} {message}");
    }

    /// <summary>
    /// Called when the stored email may have changed. If the email now maps to another queue key,
    /// the current queue is saved when it is non-empty, all per-queue state is reset, and the new
    /// user's stored queue is loaded and pumped.
    /// </summary>
    public void SwitchQueueToCurrentUser()
    {
        if (isTesting)
            return;

        var newQueueKey = GetCurrentQueuePrefsKey();
        if (_queuePrefsKey == newQueueKey)
            return;

        if (!string.IsNullOrEmpty(_queuePrefsKey) && _queue.Count > 0)
            PersistQueue();

        // Ends the previous pump at its next check; _pumpRunning is cleared below so a fresh pump
        // can start for the loaded queue.
        _queueGeneration++;
        _queue.Clear();
        _lastEnqueueTimeByKey.Clear();
        _lastEnqueueKey = null;
        _lastEnqueueFrame = -1;
        _currentBackoff = initialBackoffSeconds;
        _queueDirty = false;
        _persistCoroutineRunning = false;
        _pumpRunning = false;
        _queuePrefsKey = newQueueKey;

        if (PlayerPrefs.HasKey(newQueueKey))
        {
            var wrapper = JsonUtility.FromJson<RequestQueueWrapper>(PlayerPrefs.GetString(newQueueKey));
            var persisted = (wrapper != null && wrapper.Requests != null) ? wrapper.Requests : new List<RequestData>();
            _queue.AddRange(persisted);
        }

        if (_queue.Count > 0)
            StartPumpIfNeeded();
    }

    /// <summary>
    /// Espera (con timeout) a que la cola quede vacía. Usar antes de cambiar de escena/cerrar app.
    /// </summary>
    public void DrainQueueBeforeExit(Action<bool> onDone)
    {
        DrainQueueBeforeExit(defaultQueueDrainTimeoutSeconds, onDone);
    }

    /// <summary>
    /// Reports true at once in testing mode; otherwise a negative timeout is treated as zero, and
    /// the callback receives whether the queue emptied in time.
    /// </summary>
    public void DrainQueueBeforeExit(float timeoutSeconds, Action<bool> onDone)
    {
        if (isTesting)
        {
            onDone?.Invoke(true);
            return;
        }

        StartCoroutine(DrainQueueCoroutine(Mathf.Max(0f, timeoutSeconds), onDone));
    }

    // ------- API para encolar (POST, EP, etc) -------
    public void PostRequest(
        string endpoint,
        string jsonData,
        Action<string> callback = null,
        bool isEpCandidate = true)
    {
        // Each request is enqueued and a pump is then made sure to run; the callback gets the
        // response body only after delivery, and only if the app has not restarted in between.
        var newRequest = new RequestData("POST", endpoint, jsonData, callback, isEpCandidate);
        EnqueueRequest(newRequest);
        StartPumpIfNeeded();
    }

    public void DeleteRequest(
        string endpoint,
        Action<string> callback = null,
        bool isEpCandidate = true)
    {
        var newRequest = new RequestData("DELETE", endpoint, null, callback, isEpCandidate);
        EnqueueRequest(newRequest);
        StartPumpIfNeeded();
    }

    // ---------- COALESCING ----------
    private static string BuildRequestKey(RequestData r)
    {
        // QUICK: clave simple y robusta
        string data = string.IsNullOrEmpty(r.JsonData) ? "" : r.JsonData;
        // The key is method, endpoint and full body, such as "POST|transactions|{...}"; two
        // requests share a key only when their payload strings are identical, so coalescing never
        // merges different data.
        return $"{r.Method}|{r.Endpoint}|{data}";
    }

    /// <summary>
    /// Order matters: the ledger payload is normalized before the key is built, ledger duplicates
    /// are dropped next, and only then are same-frame or time-window repeats merged into the tail.
    /// </summary>
    private void EnqueueRequest(RequestData requestData)
    {
        NormalizeLedgerRequestForBackend(requestData);

        string key = BuildRequestKey(requestData);
        float now = Time.unscaledTime;

        // The balance check records the new balance for its scope even when the next check then
        // drops the request as already queued.
        if (IsLedgerEndpoint(requestData.Endpoint) && !ShouldEnqueueLedgerRequest(requestData))
        {
            TraceWalletTelemetry($"ApiManager skipped ledger enqueue endpoint={requestData.Endpoint} json={requestData.JsonData}");
            return;
        }

        // A ledger request identical to any pending item, not only to the tail, is dropped.
        if (IsLedgerEndpoint(requestData.Endpoint) && IsRequestAlreadyQueued(key))
        {
            TraceWalletTelemetry($"ApiManager skipped already queued ledger endpoint={requestData.Endpoint} key={key}");
            return;
        }

        int lastIdx = _queue.Count - 1;

        // 1) coalesce por pico mismo frame
        if (_lastEnqueueKey == key && Time.frameCount == _lastEnqueueFrame && lastIdx >= 0)
        {
            // Equal keys mean equal payloads, so the replacement mainly swaps in the newest
            // callback; the earlier caller's callback will not be invoked.
            _queue[lastIdx] = requestData;
            PersistQueueChange(requestData);
            return;
        }

        // 2) coalesce por ventana de tiempo
        if (lastIdx >= 0 &&
            _lastEnqueueTimeByKey.TryGetValue(key, out float last) &&
            (now - last) < coalesceWindowSeconds &&
            BuildRequestKey(_queue[lastIdx]) == key)
        {
            // The timestamp is refreshed on every repeat, so each repeat is measured from the
            // previous one. Example with 0.85 s: repeats at 0, 0.5 and 1.2 s stay one entry while
            // it is still the tail.
            _queue[lastIdx] = requestData;
            _lastEnqueueTimeByKey[key] = now;
            _lastEnqueueKey = key;
            _lastEnqueueFrame = Time.frameCount;
            PersistQueueChange(requestData);
            return;
        }

        // 3) encolar normal
        _queue.Add(requestData);

        // registrar actividad (para futuros picos)
        _lastEnqueueTimeByKey[key] = now;
        _lastEnqueueKey = key;
        _lastEnqueueFrame = Time.frameCount;

        if (IsLedgerEndpoint(requestData.Endpoint))
            TraceWalletTelemetry($"ApiManager enqueued ledger endpoint={requestData.Endpoint} pending={_queue.Count} json={requestData.JsonData}");

        // Ledger requests are saved before this returns; others are saved by the debounced write.
        PersistQueueChange(requestData);
    }

    private bool IsRequestAlreadyQueued(string key)
    {
        for (int i = 0; i < _queue.Count; i++)
        {
            if (BuildRequestKey(_queue[i]) == key)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false only when the payload parses and its balance equals the last one recorded for
    /// the same scope; anything not recognised as a ledger balance passes. Example: two "banks"
    /// posts for save s1 and currency c, both with balance 50 and no user id, share the scope
    /// "banks:unknown:s1:c", so the second is dropped.
    /// </summary>
    private bool ShouldEnqueueLedgerRequest(RequestData requestData)
    {
        if (!TryGetLedgerBalanceScope(requestData, out string scope, out int balance))
            return true;

        if (_lastLedgerBalanceByScope.TryGetValue(scope, out int lastBalance) && lastBalance == balance)
        {
            Debug.LogWarning($"Skipped duplicate ledger telemetry for '{scope}' with unchanged balance {balance}.");
            return false;
        }

        _lastLedgerBalanceByScope[scope] = balance;
        return true;
    }

    /// <summary>
    /// Parses a "transactions" body as TransactionData and a "banks" body as BankData; other
    /// endpoints and empty bodies return false. A balance missing from the JSON reads as 0.
    /// </summary>
    private bool TryGetLedgerBalanceScope(RequestData requestData, out string scope, out int balance)
    {
        scope = null;
        balance = 0;

        if (requestData == null || string.IsNullOrEmpty(requestData.JsonData))
            return false;

        string saveId;
        string currencyType;

        if (requestData.Endpoint == "transactions")
        {
            var data = JsonUtility.FromJson<TransactionData>(requestData.JsonData);
            if (data == null)
                return false;

            saveId = data.save_id;
            currencyType = data.currency_type;
            balance = data.balance;
        }
        else if (requestData.Endpoint == "banks")
        {
            var data = JsonUtility.FromJson<BankData>(requestData.JsonData);
            if (data == null)
                return false;

            saveId = data.save_id;
            currencyType = data.currency_type;
            balance = data.balance;
        }
        else
        {
            return false;
        }

        scope = $"{requestData.Endpoint}:{NormalizeUserKey(UserId)}:{saveId}:{currencyType}";
        return true;
    }

    /// <summary>
    /// Rewrites a transaction whose type or entity is "Property" to Pickup or Other. Serializing it
    /// again writes every TransactionData field, so the stored JSON can gain fields the caller did
    /// not set.
    /// </summary>
    private void NormalizeLedgerRequestForBackend(RequestData requestData)
    {
        if (requestData == null || requestData.Endpoint != "transactions" || string.IsNullOrEmpty(requestData.JsonData))
            return;

        var data = JsonUtility.FromJson<TransactionData>(requestData.JsonData);
        if (data == null)
            return;

        bool changed = false;

        if (data.type == LegacyPropertyTelemetryName)
        {
            data.type = TransactionTypes.Pickup.ToString();
            changed = true;
        }

        if (data.entity == LegacyPropertyTelemetryName)
        {
            data.entity = TransactionEntity.Other.ToString();
            changed = true;
        }

        if (changed)
        {
            requestData.JsonData = JsonUtility.ToJson(data);
            TraceWalletTelemetry($"ApiManager normalized property ledger payload for backend json={requestData.JsonData}");
        }
    }

    /// <summary>
    /// Ledger changes are written before EnqueueRequest returns; all others go through the
    /// half-second debounce.
    /// </summary>
    private void PersistQueueChange(RequestData requestData)
    {
        if (IsLedgerEndpoint(requestData.Endpoint))
            PersistQueue();
        else
            MarkQueueDirty();
    }

    private static bool IsLedgerEndpoint(string endpoint)
    {
        return endpoint == "transactions" || endpoint == "banks";
    }
    // ---------- SINGLE PUMP (concurrencia 1) ----------
    private void StartPumpIfNeeded()
    {
        if (_pumpRunning)
            return;
        _pumpRunning = true;
        // The generation passed here is what lets SwitchQueueToCurrentUser and the QA clear retire
        // this pump.
        StartCoroutine(QueuePumpCoroutine(_queueGeneration));
    }

    /// <summary>
    /// Loops over the head item: send it, check the generation again, then remove it on delivery or
    /// back off. The loop ends normally only when the queue is empty, which clears _pumpRunning; an
    /// exit on a generation change leaves that flag to the code that changed the generation.
    /// </summary>
    private IEnumerator QueuePumpCoroutine(int generation)
    {
        while (true)
        {
            if (generation != _queueGeneration)
                yield break;

            if (_queue.Count == 0)
                break;

            var head = _queue[0];
            bool finished = false;
            bool delivered = false;
            string responseBody = null;

            // The lambda runs before SendOnceWithOptionalRefresh ends, so these flags are already
            // set when the yield returns.
            yield return SendOnceWithOptionalRefresh(head, (ok, resp, clientError) =>
            {
                finished = true;
                delivered = ok;
                responseBody = resp;

                // Si quieres perder datos 4xx, pon treatClientErrorAsDelivered=true (por defecto false).
                if (clientError && treatClientErrorAsDelivered)
                    delivered = true;
            });

            // Checked again after the network wait, because the queue may have been replaced
            // meanwhile, and RemoveAt(0) would then remove another user's request.
            if (generation != _queueGeneration)
                yield break;

            if (!finished)
            {
                // NO completó (timeout interno o error no contabilizado):
                // esperar backoff y reintentar sin remover.
                yield return new WaitForSecondsRealtime(_currentBackoff);
                continue;
            }

            if (delivered)
            {
                if (IsLedgerEndpoint(head.Endpoint))
                    TraceWalletTelemetry($"ApiManager delivered ledger endpoint={head.Endpoint} pendingBeforeRemove={_queue.Count} json={head.JsonData}");

                // Removal and saving come before the callback, so an exception thrown by the
                // callback leaves the item already gone from memory and PlayerPrefs.
                _queue.RemoveAt(0);
                PersistQueue();

                _currentBackoff = initialBackoffSeconds;
                head.Callback?.Invoke(responseBody);
                continue;
            }
            else
            {
                // Backoff con jitter
                float jitter = (float)_rng.NextDouble() * (0.2f) + 0.9f; // [0.9..1.1]
                // Example with an initial 1 s: the first failure waits min(30, 2) times the
                // jitter, so 1.8 to 2.2 s. The jittered value is kept, so the next wait is about 4
                // s, and once capped the waits vary between 27 and 33 s.
                _currentBackoff = Mathf.Min(maxBackoffSeconds, _currentBackoff * 2f) * jitter;
                yield return new WaitForSecondsRealtime(_currentBackoff);
                continue;
            }
        }

        _pumpRunning = false;
    }

    /// <summary>
    /// Takes the key from the stored email if no queue has been loaded yet, then keeps it until
    /// SwitchQueueToCurrentUser changes it.
    /// </summary>
    private string GetActiveQueuePrefsKey()
    {
        if (string.IsNullOrEmpty(_queuePrefsKey))
            _queuePrefsKey = GetCurrentQueuePrefsKey();

        return _queuePrefsKey;
    }

    private static string GetCurrentQueuePrefsKey()
    {
        var userEmail = PlayerPrefs.GetString("UserEmail", string.Empty);
        return $"{RequestQueueKey}_{NormalizeUserKey(userEmail)}";
    }

    /// <summary>
    /// Trims and lowercases first, so padding or case differences in the same email map to one key.
    /// </summary>
    private static string NormalizeUserKey(string userEmail)
    {
        if (string.IsNullOrWhiteSpace(userEmail))
            return UnknownUserQueueKey;

        return userEmail
            .Trim()
            .ToLowerInvariant()
            .Replace("@", "_at_")
            .Replace(".", "_dot_");
    }

    /// <summary>
    /// Removes a queue stored under the bare prefix so it is never loaded as a particular user's
    /// queue.
    /// </summary>
    private static void DeleteLegacyGlobalQueue()
    {
        if (!PlayerPrefs.HasKey(RequestQueueKey))
            return;

        PlayerPrefs.DeleteKey(RequestQueueKey);
        PlayerPrefs.Save();
        Debug.LogWarning("Deleted legacy global API telemetry queue to prevent cross-user replay.");
    }

    /// <summary>
    /// Saves first, so pending items are in PlayerPrefs even if the drain times out, then polls
    /// once per frame on real time. It reports true only when the queue is empty at the end; with a
    /// zero timeout it reports the current state without waiting.
    /// </summary>
    private IEnumerator DrainQueueCoroutine(float timeoutSeconds, Action<bool> onDone)
    {
        PersistQueue();
        StartPumpIfNeeded();

        float deadline = Time.realtimeSinceStartup + timeoutSeconds;
        while (_queue.Count > 0 && Time.realtimeSinceStartup < deadline)
        {
            yield return null;
        }

        PersistQueue();
        onDone?.Invoke(_queue.Count == 0);
    }

    // Intenta enviar una vez; si recibe 401/403, refresca token y reintenta una vez.
    // Notifica al callback: (bool delivered, string responseBody, bool clientError)
    private IEnumerator SendOnceWithOptionalRefresh(RequestData req, Action<bool, string, bool> onDone)
    {
        // Normalized here too, because items loaded from PlayerPrefs never went through
        // EnqueueRequest in this session; a payload that is already rewritten stays unchanged.
        NormalizeLedgerRequestForBackend(req);
        var wr = BuildUnityWebRequest(req);
        yield return wr.SendWebRequest();

        var code = wr.responseCode;
        bool success = (code >= 200 && code <= 299);
        bool isClientErr = (code >= 400 && code <= 499);
        bool isAuthErr = (code == 401 || code == 403);

        // Reintentables: network errors / 5xx
        bool isRetryable = (wr.result == UnityWebRequest.Result.ConnectionError ||
                            wr.result == UnityWebRequest.Result.ProtocolError &&
                            code >= 500);

        // In isRetryable, && binds tighter than ||, so it means a connection error, or a protocol
        // error with status 500 or more. The branches are tried in order: success, auth error with
        // refresh allowed, other 4xx, retryable, then anything else, which is also kept for retry.
        if (success)
        {
            TraceRequestAttempt(req, wr, "delivered");
            onDone?.Invoke(true, wr.downloadHandler.text, false);
            yield break;
        }

        // One refresh and one resend only; a second 401 or 403 comes back as a client error, which
        // the pump keeps in the queue unless treatClientErrorAsDelivered is set.
        if (isAuthErr && maxRefreshAttemptsPerItem > 0)
        {
            TraceRequestAttempt(req, wr, "auth-failed-refreshing");
            bool refreshed = false;
            yield return RefreshTokenCoroutine(
                onSuccess: () => { refreshed = true; },
                onFailure: () => { refreshed = false; });

            if (refreshed)
            {
                // Reconstruir request con token nuevo
                var wr2 = BuildUnityWebRequest(req);
                yield return wr2.SendWebRequest();

                bool success2 = (wr2.responseCode >= 200 && wr2.responseCode <= 299);
                bool isClientErr2 = (wr2.responseCode >= 400 && wr2.responseCode <= 499);

                if (success2)
                {
                    TraceRequestAttempt(req, wr2, "delivered-after-refresh");
                    onDone?.Invoke(true, wr2.downloadHandler.text, false);
                    yield break;
                }
                else if (isClientErr2)
                {
                    TraceRequestAttempt(req, wr2, "client-error-after-refresh");
                    // 4xx tras refresh → reporta clientError = true (si quieres, puedes cambiar a false).
                    onDone?.Invoke(false, wr2.downloadHandler.text, true);
                    yield break;
                }
                else
                {
                    TraceRequestAttempt(req, wr2, "retryable-error-after-refresh");
                    onDone?.Invoke(false, null, false); // reintenta luego
                    yield break;
                }
            }
            else
            {
                // A failed refresh reports no client error, so the item is retried after backoff
                // even when treatClientErrorAsDelivered is true.
                TraceWalletTelemetry($"ApiManager refresh failed endpoint={req.Endpoint} method={req.Method}");
                onDone?.Invoke(false, null, false); // mantener en cola y reintentar luego
                yield break;
            }
        }
        else if (isClientErr)
        {
            TraceRequestAttempt(req, wr, "client-error");
            // Otros 4xx → reporta clientError (podrás escoger política: perder vs. reintentar)
            onDone?.Invoke(false, wr.downloadHandler.text, true);
            yield break;
        }
        else if (isRetryable)
        {
            TraceRequestAttempt(req, wr, "retryable-network-or-server-error");
            // Red o 5xx → mantener y reintentar
            onDone?.Invoke(false, null, false);
            yield break;
        }
        else
        {
            TraceRequestAttempt(req, wr, "retryable-other-error");
            // Otros errores → mantén y reintenta
            onDone?.Invoke(false, wr.downloadHandler.text, false);
            yield break;
        }
    }

    /// <summary>
    /// Logs only ledger requests, and only while tracing is enabled.
    /// </summary>
    private static void TraceRequestAttempt(RequestData req, UnityWebRequest wr, string status)
    {
        if (!WalletTelemetryTraceEnabled || req == null || !IsLedgerEndpoint(req.Endpoint))
            return;

        string responseText = wr.downloadHandler != null ? wr.downloadHandler.text : string.Empty;
        TraceWalletTelemetry(
            $"ApiManager send attempt status={status} endpoint={req.Endpoint} method={req.Method} " +
            $"responseCode={wr.responseCode} result={wr.result} error={wr.error} response={responseText} json={req.JsonData}");
    }

    private UnityWebRequest BuildUnityWebRequest(RequestData requestData)
    {
        // The endpoint "transactions" becomes CurrentServerUrl + "/transactions". The bearer token
        // is read at build time, so a rebuild after a refresh sends the new token.
        string url = enviroment.CurrentServerUrl + "/" + requestData.Endpoint;
        if (requestData.Method == "POST")
        {
            var wr = new UnityWebRequest(url, "POST");
            // A null body is sent as an empty UTF-8 body.
            byte[] bodyRaw = new UTF8Encoding().GetBytes(requestData.JsonData ?? "");
            wr.uploadHandler = new UploadHandlerRaw(bodyRaw);
            wr.downloadHandler = new DownloadHandlerBuffer();
            wr.SetRequestHeader("Content-Type", "application/json");
            wr.SetRequestHeader("Authorization", "Bearer " + bearerToken);
            return wr;
        }
        else if (requestData.Method == "DELETE")
        {
            var wr = UnityWebRequest.Delete(url);
            wr.downloadHandler = new DownloadHandlerBuffer();
            wr.SetRequestHeader("Authorization", "Bearer " + bearerToken);
            return wr;
        }

        // PostRequest and DeleteRequest create only POST and DELETE requests.
        throw new NotSupportedException("HTTP method not supported: " + requestData.Method);
    }

    // ---------- Refresh (con éxito/falla callbacks) ----------
    private IEnumerator RefreshTokenCoroutine(Action onSuccess, Action onFailure)
    {

        // Posts the refresh token as a form to the environment's token URL. A missing refresh
        // token, a 4xx answer or a reply without id_token raises SessionExpired; network or server
        // failures only report failure, so the item is retried later.
        if (string.IsNullOrEmpty(refreshToken))
        {
            NotifySessionExpired();
            onFailure?.Invoke();
            yield break;
        }
        string url = enviroment.CurrentTokenBaseUrl + "/v1/token?key=" + enviroment.CurrentFirebaseApiKey;

        WWWForm form = new WWWForm();
        form.AddField("grant_type", "refresh_token");
        form.AddField("refresh_token", refreshToken);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error refreshing token: " + www.error);
            if (www.result == UnityWebRequest.Result.ProtocolError &&
                www.responseCode >= 400 && www.responseCode <= 499)
            {
                NotifySessionExpired();
            }
            onFailure?.Invoke();
            yield break;
        }

        RefreshTokenResponse response = JsonUtility.FromJson<RefreshTokenResponse>(www.downloadHandler.text);
        if (!string.IsNullOrEmpty(response.id_token))
        {
            bearerToken = response.id_token;
            // Both tokens are replaced and saved, so a restart resumes with the refreshed pair.
            refreshToken = response.refresh_token;

            PlayerPrefs.SetString(TokenKey, bearerToken);
            PlayerPrefs.SetString(RefreshTokenKey, refreshToken);
            PlayerPrefs.Save();

            onSuccess?.Invoke();
        }
        else
        {
            NotifySessionExpired();
            onFailure?.Invoke();
        }
    }

    private void NotifySessionExpired()
    {
        if (_sessionExpiredNotified)
            return;

        _sessionExpiredNotified = true;
        SessionExpired?.Invoke();
    }

    /// <summary>
    /// JsonUtility needs an object at the top level, so the list is wrapped in one.
    /// </summary>
    [System.Serializable]
    private class RequestQueueWrapper
    {
        public List<RequestData> Requests;
    }

    /// <summary>
    /// Only id_token and refresh_token are read, and JsonUtility fills fields only when their names
    /// match the JSON keys.
    /// </summary>
    [System.Serializable]
    private class RefreshTokenResponse
    {
        public string access_token;
        public string expires_in;
        public string token_type;
        public string refresh_token;
        public string id_token;
        public string user_id;
        public string project_id;
    }
}

/// <summary>
/// One queued call as JsonUtility stores it in PlayerPrefs; its public fields are its saved form.
/// </summary>
[System.Serializable]
public class RequestData
{
    public string Method;   // "POST", "DELETE"
    public string Endpoint;
    public string JsonData; // si es POST
    /// <summary>
    /// Not serialized, so a request restored from PlayerPrefs has a null callback, and its delivery
    /// notifies nobody.
    /// </summary>
    [NonSerialized]
    public Action<string> Callback;
    public bool IsEpCandidate;

    /// <summary>
    /// isEpCandidate defaults to false here, while PostRequest and DeleteRequest pass true by
    /// default.
    /// </summary>
    public RequestData(
        string method, string endpoint, 
        string jsonData, Action<string> callback, 
        bool isEpCandidate = false)
    {
        Method = method;
        Endpoint = endpoint;
        JsonData = jsonData;
        Callback = callback;
        IsEpCandidate = isEpCandidate;
    }
}

/// <summary>
/// Body of "transactions" posts; type and entity are read by the normalization, and save_id,
/// currency_type and balance by the deduplication.
/// </summary>
[System.Serializable]
public class TransactionData
{
    public string type;
    public string entity;
    public string action;
    public int value;
    public string currency_type;
    public string userId;
    public string urrency_type;
    public string scene;
    public string save_id;
    public string sourceId;
    public int balance;

    /// <summary>
    /// New instances carry the app version in sourceId.
    /// </summary>
    public TransactionData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

/// <summary>
/// Body of "banks" posts; save_id and currency_type form its deduplication scope, and balance is
/// the value compared.
/// </summary>
[Serializable]
public class BankData
{
    public string action;
    public int value;
    public string transaction_types;
    public string currency_type;
    public string scene;
    public string save_id;
    public string sourceId;
    public int balance;

    public BankData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

/// <summary>
/// Like the other payload classes below, a new instance is stamped with the app version in
/// sourceId.
/// </summary>
[Serializable]
public class ArticleData
{
    public int value;
    public string id_game;
    public string name;
    public string save_id;
    public string sourceId;

    public ArticleData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

[Serializable]
public class ActionData
{
    public string type;
    public string action;
    public string scene;
    public string save_id;
    public string sourceId;

    public ActionData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

[Serializable]
public class TimeData
{
    public string type;
    public string init;
    public string end;
    public float minutes;
    public string scene;
    public string save_id;
    public string sourceId;

    public TimeData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

[Serializable]
public class QuestionnaireResponseData
{
    public string question;
    public string answer;
    public string sourceId;

    public QuestionnaireResponseData() // Constructor opcional para facilitar la inicialización
    {
        sourceId = Application.version;
    }
}

[Serializable]
public class QuestionnaireData
{
    public List<QuestionnaireResponseData> responses;
    public string save_id;
    public string sourceId;

    public QuestionnaireData()
    {
        sourceId = Application.version;
    }
}

public class ClearPlayerPrefs
{

}
