/*
 * Loads the player's save after login by fetching it from the server's save endpoint and comparing
 * it with the copy kept in PlayerPrefs under a per-email key, then keeps whichever has the later
 * date. It also uploads the local save whenever SaveGameInCloud is raised. The chosen LoadGameData
 * passes through SaveDataInPrefs, which resolves gender, outfits and best shoes into it, writes it
 * back to PlayerPrefs, stores it in the static currentLoadedData and raises OnLoadGame. Gender
 * comes from a chain of sources, and most lookups check a per-user PlayerPrefs key first.
 * ShoeSaveSync copies the highest-level shoe from inventory into the save and can restore it
 * later. The serializable classes at the end define the JSON shapes that are read and posted.
 */
using System;
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using Proyecto26;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameDataSaveLoaderController : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Raising this static action starts an upload through OnSetDataToCloud, which each live
    /// instance subscribes in Awake.
    /// </summary>
    public static Action SaveGameInCloud;
    /// <summary>
    /// Reports the upload outcome: false when the POST fails, true after a successful POST and the
    /// telemetry drain step.
    /// </summary>
    public static Action<bool> OnGameSavedInCloud;
    /// <summary>
    /// Raised at the end of SaveDataInPrefs, after currentLoadedData and IsGameLoaded are already
    /// updated, so listeners see the loaded state.
    /// </summary>
    public static Action OnLoadGame;
    
    #endregion

    #region References

    public EnviromentSO enviroment;
    
    #endregion

    /// <summary>
    /// The save JSON is stored under this prefix plus the raw ManagerLogin.UserEmail, which is not
    /// trimmed or lowercased the way the gender keys are.
    /// </summary>
    private const string GameDataSaverKey = "GameData";
    private const string LastGenderKey = "LastGender";
    private const string UnknownUserGenderKey = "UnknownUser";
    private const string saveKey = "/save";
    /// <summary>
    /// Upper bound, in seconds, passed to ApiManager.DrainQueueBeforeExit before the cloud save is
    /// reported as complete.
    /// </summary>
    private const float TelemetryDrainTimeoutSeconds = 4f;
    private const int MaleGenderId = 0;
    private const int FemaleGenderId = 1;
    private const int UnassignedGenderId = 3;
    
    [Header("Gender")]
    [SerializeField] private CharacterGenderSelectedSO genderSettings;
    [SerializeField] protected SelectGenderUISettingsSO genderUISettings;
    [SerializeField] protected GenderNameSO maleReference;
    [SerializeField] protected GenderNameSO femaleReference;
    
    [Header("Outfits")]
    [SerializeField] private CharacterOutfitStateSO outfitSettings;

    /// <summary>
    /// These statics outlive any one component instance, so ResetRuntimeLoadState is the way to
    /// clear them between sessions.
    /// </summary>
    private static string saveId;
    public static LoadGameData currentLoadedData = new LoadGameData();
    public static bool IsSaving { get; set; } = false;
    public static bool IsGameLoaded { get; private set; } = false;

    public static string SaveId
    {
        get => saveId;
        set => saveId = value;
    }

    /// <summary>
    /// Returns the static load state to its initial values, with an empty save id and a fresh,
    /// empty LoadGameData.
    /// </summary>
    public static void ResetRuntimeLoadState()
    {
        IsSaving = false;
        IsGameLoaded = false;
        saveId = string.Empty;
        currentLoadedData = new LoadGameData();
    }
    
    #region Unity Lifecycle

    /// <summary>
    /// Subscriptions are balanced in OnDestroy so a destroyed instance stops reacting to login and
    /// save requests.
    /// </summary>
    private void Awake()
    {
        ManagerLogin.OnLoginSuccess += OnLoginSuccess;
        SaveGameInCloud += OnSetDataToCloud;
    }

    private void OnDestroy()
    {
        ManagerLogin.OnLoginSuccess -= OnLoginSuccess;
        SaveGameInCloud -= OnSetDataToCloud;
    }

    /// <summary>
    /// Clears IsGameLoaded before the fetch so the flag stays false until SaveDataInPrefs finishes
    /// for the new login.
    /// </summary>
    private void OnLoginSuccess()
    {
        IsGameLoaded = false;
        GetDataFromDataBase();
    }
    
    #endregion
    
    #region Get Data From API

    /// <summary>
    /// GETs the server save with the bearer token. Both the success and the failure path end in
    /// CheckForLoadingJson, so a load always completes and raises OnLoadGame.
    /// </summary>
    public void GetDataFromDataBase()
    {
        string url = enviroment.CurrentServerUrl + saveKey;

        var param = new RequestHelper
        {
            Uri = url,
            Method = "GET",
            Headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + ApiManager.Instance.bearerToken }
            }
        };

        RestClient.Request(param).Then(
            response =>
            {
                CheckForLoadingJson(response.Text);
                return;
            }).Catch(
            err =>
            {
                // An empty string parses to a LoadWrapper whose save is null, which
                // CanUseCloudData treats as no cloud data, so only the local copy is used.
                Debug.LogWarning("Error getting cloud save. Falling back to local data. Details: " + err.Message);
                CheckForLoadingJson(string.Empty);
            });
    }

    
    #endregion

    #region Get Data From Local

    /// <summary>
    /// Returns an empty string when nothing is stored for this email, and ParseLoadGameData turns
    /// that into an empty LoadGameData.
    /// </summary>
    private static string GetLocalPlayerData()
    {
        return PlayerPrefs.GetString(GameDataSaverKey + ManagerLogin.UserEmail, "");
    }

    /// <summary>
    /// Parses both copies, lets CanUseCloudData pick one, and makes sure a save id is set before
    /// SaveDataInPrefs persists the winner. When cloud wins, its gender is first aligned with the
    /// local gender sources.
    /// </summary>
    private void CheckForLoadingJson(string json)
    {
        var dataFromStorage = ParseLoadGameData(GetLocalPlayerData(), "local");

        var dataFromCloud = ParseLoadWrapper(json, "cloud");

        // Both branches end in SaveDataInPrefs, so the chosen data is written locally and
        // broadcast either way.
        if (CanUseCloudData(dataFromStorage, dataFromCloud))
        {
            ReconcileSelectedCloudDataWithLocalState(dataFromCloud.save, dataFromStorage);
            if (!string.IsNullOrEmpty(dataFromCloud.save.save_id))
            {
                MainMenuController.SetSaveId(dataFromCloud.save.save_id);
            }
            else
            {
                // The cloud save has no id, so the line after this call copies whatever SaveId
                // holds then into the cloud data before it is stored.
                MainMenuController.SetSaveId("");
                dataFromCloud.save.save_id = SaveId;
            }
            SaveDataInPrefs(dataFromCloud.save);
        }
        else
        {
            // The local copy is stored again even when it came back empty. SaveDataInPrefs fills
            // in missing pieces such as game_save and save_id.
            SaveDataInPrefs(dataFromStorage);
            if (!string.IsNullOrEmpty(dataFromStorage.save_id))
            {
                MainMenuController.SetSaveId(dataFromStorage.save_id);
            }
            // Covers an empty local save_id when no id was set earlier in the session.
            if (string.IsNullOrEmpty(SaveId))
            {
                MainMenuController.SetSaveId("");
            }
        }
    }

    /// <summary>
    /// Overwrites the cloud genderId only when it is a valid id (0 or 1) that differs from the
    /// local one. For example, a local per-user key of 1 and a cloud value of 0 leave the cloud
    /// save with 1. An unassigned cloud value such as 3 is left alone for SetGender to resolve.
    /// </summary>
    private static void ReconcileSelectedCloudDataWithLocalState(LoadGameData selectedCloudData, LoadGameData localData)
    {
        if (selectedCloudData == null || selectedCloudData.game_save == null)
        {
            return;
        }

        if (!TryGetTrustedLocalGender(localData, out int trustedLocalGenderId))
        {
            return;
        }

        int cloudGenderId = selectedCloudData.game_save.genderId;
        // If the cloud id is invalid there is nothing to compare, and if the ids are equal no
        // change is needed.
        if (!IsValidGenderId(cloudGenderId) || cloudGenderId == trustedLocalGenderId)
        {
            return;
        }

        selectedCloudData.game_save.genderId = trustedLocalGenderId;
    }

    /// <summary>
    /// Tries four sources in order: the per-user PlayerPrefs key, the in-memory currentLoadedData,
    /// the parsed local save, and finally TryGetLastGenderForCurrentUser, which can fall back to
    /// the device-wide LastGender key.
    /// </summary>
    private static bool TryGetTrustedLocalGender(LoadGameData localData, out int genderId)
    {
        if (TryGetScopedLastGenderForCurrentUser(out genderId))
        {
            return true;
        }

        if (currentLoadedData != null && currentLoadedData.game_save != null && IsValidGenderId(currentLoadedData.game_save.genderId))
        {
            genderId = currentLoadedData.game_save.genderId;
            return true;
        }

        if (localData != null && localData.game_save != null && IsValidGenderId(localData.game_save.genderId))
        {
            genderId = localData.game_save.genderId;
            return true;
        }

        // This repeats the per-user lookup and then adds the unscoped LastGender key as a last
        // resort.
        return TryGetLastGenderForCurrentUser(out genderId);
    }

    /// <summary>
    /// Never returns null, but on blank or unparsable input the returned wrapper's save is null,
    /// and callers test for that. Errors are logged, not thrown.
    /// </summary>
    private static LoadWrapper ParseLoadWrapper(string json, string source)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new LoadWrapper();
        }

        try
        {
            var parsed = JsonUtility.FromJson<LoadWrapper>(json);
            // JsonUtility can produce an object whose nested save is missing, so that case is
            // treated like a parse failure.
            if (parsed == null || parsed.save == null)
            {
                Debug.LogError("Failed to parse " + source + " save payload. Wrapper/save object is null.");
                return new LoadWrapper();
            }

            return parsed;
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to parse " + source + " save payload: " + ex.GetType().Name + " - " + ex.Message);
            return new LoadWrapper();
        }
    }

    /// <summary>
    /// Never returns null: blank input, a null result or an exception all yield a new empty
    /// LoadGameData.
    /// </summary>
    private static LoadGameData ParseLoadGameData(string json, string source)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new LoadGameData();
        }

        try
        {
            return JsonUtility.FromJson<LoadGameData>(json) ?? new LoadGameData();
        }
        catch (Exception ex)
        {
            Debug.LogError("Failed to parse " + source + " save payload: " + ex.GetType().Name + " - " + ex.Message);
            return new LoadGameData();
        }
    }


    /// <summary>
    /// Decides whether the cloud copy should replace the local one. A side counts as present if it
    /// has a save_id, any game data, or a parseable date. With both present, a missing date loses
    /// to a real one, and otherwise cloud wins ties. For example, local 10:00 and cloud 10:05 gives
    /// cloud, and equal times also give cloud.
    /// </summary>
    private static bool CanUseCloudData(LoadGameData dataFromStorage, LoadWrapper dataFromCloud)
    {
        var hasLocalData = dataFromStorage != null &&
                           (!string.IsNullOrEmpty(dataFromStorage.save_id) ||
                            HasGameSaveData(dataFromStorage.game_save) ||
                            dataFromStorage.GetParsedDate() != DateTime.MinValue);

        var hasCloudData = dataFromCloud != null && dataFromCloud.save != null &&
                           (!string.IsNullOrEmpty(dataFromCloud.save.save_id) ||
                            HasGameSaveData(dataFromCloud.save.game_save) ||
                            dataFromCloud.save.GetParsedDate() != DateTime.MinValue);

        if (!hasCloudData && !hasLocalData)
        {
            return false;
        }

        if (hasCloudData && !hasLocalData)
        {
            return true;
        }

        if (hasLocalData && !hasCloudData)
        {
            return false;
        }

        // Each date comes from GetParsedDate, which falls back from updated_at to created_at to
        // game_save.dateTime and then to DateTime.MinValue.
        DateTime localDate = dataFromStorage.GetParsedDate();
        DateTime cloudDate = dataFromCloud.save.GetParsedDate();

        if (cloudDate == DateTime.MinValue && localDate != DateTime.MinValue)
        {
            return false;
        }

        if (localDate == DateTime.MinValue && cloudDate != DateTime.MinValue)
        {
            return true;
        }

        // Reached when both dates are real, or when both are MinValue, in which case they are
        // equal and cloud is chosen.
        return localDate <= cloudDate;
    }

    /// <summary>
    /// Any one signal counts as data. A new GameDataSaver has empty lists, null strings and
    /// genderId 3, so it reports false.
    /// </summary>
    private static bool HasGameSaveData(GameDataSaver gameSave)
    {
        if (gameSave == null)
        {
            return false;
        }

        // The default genderId of 3 fails this check, so an untouched save is not counted through
        // gender.
        if (IsValidGenderId(gameSave.genderId))
        {
            return true;
        }

        if (gameSave.keys != null && gameSave.keys.Count > 0)
        {
            return true;
        }

        if (gameSave.jsonValues != null && gameSave.jsonValues.Count > 0)
        {
            return true;
        }

        if (gameSave.ownedOutfitIds != null && gameSave.ownedOutfitIds.Count > 0)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(gameSave.bestShoeItemId))
        {
            return true;
        }

        return !string.IsNullOrEmpty(gameSave.equippedOutfitId)
               || !string.IsNullOrEmpty(gameSave.dateTime);
    }

    /// <summary>
    /// Normalizes the data, resolves gender, outfits and shoes into it, and only then serializes.
    /// The steps must stay before ToJson or their values would be missing from the stored JSON.
    /// </summary>
    private void SaveDataInPrefs(LoadGameData data)
    {
        if (data == null)
        {
            data = new LoadGameData();
        }

        if (data.game_save == null)
        {
            data.game_save = new GameDataSaver();
        }

        // Keeps an id already present. Otherwise it takes the session SaveId, or lets
        // MainMenuController.SetSaveId("") set one first and copies SaveId after that call.
        if (string.IsNullOrEmpty(data.save_id))
        {
            if (!string.IsNullOrEmpty(SaveId))
            {
                data.save_id = SaveId;
            }
            else
            {
                MainMenuController.SetSaveId("");
                data.save_id = SaveId;
            }
        }

        // SetGender may rewrite data.game_save.genderId, and SetOutfits and the shoe sync replace
        // fields in data.game_save before serialization.
        SetGender(data);
        SetOutfits(data.game_save);
        ShoeSaveSync.SyncBestShoesToGameSave(data.game_save);
        string json = JsonUtility.ToJson(data);
        PlayerPrefs.SetString(GameDataSaverKey + ManagerLogin.UserEmail, json);
        PlayerPrefs.Save();
        // Called after the PlayerPrefs write so the cache is rebuilt from the new JSON.
        MMSaveLoadManagerMethodJson.ReloadCache();
        // The same object that was serialized becomes the in-memory save, so later edits to
        // currentLoadedData are not in PlayerPrefs until it is written again.
        currentLoadedData = data;
        IsGameLoaded = true;
        OnLoadGame?.Invoke();
    }

    /// <summary>
    /// Precedence: per-user key, then the save's own genderId, then an explicit UI selection, then
    /// the device-wide LastGender key, then male. For example, with no per-user key and a save
    /// genderId of 1, female is applied and stored as the per-user key, and the save is not
    /// rewritten.
    /// </summary>
    private void SetGender(LoadGameData data)
    {
        // The per-user key overrides the save's own gender and is written back into game_save.
        if (TryGetScopedLastGenderForCurrentUser(out int savedGenderId))
        {
            SetGenderGlobal(data, savedGenderId, false, true, true);
            return;
        }

        // writeToSave is false here because the save already holds this value.
        if (data.game_save != null && IsValidGenderId(data.game_save.genderId))
        {
            SetGenderGlobal(data, data.game_save.genderId, false, true, false);
            return;
        }

        // This step is reached only when neither stored source had a valid id, so a UI choice
        // never overrides a stored gender.
        if (SelectionGenderUIController.HasExplicitGenderSelection && SelectionGenderUIController.genderId.HasValue)
        {
            SetGenderGlobal(data, SelectionGenderUIController.genderId.Value, true, true, true);
            return;
        }

        // This step can read the device-wide LastGender key, which is not tied to any one user.
        if (TryGetLastGenderForCurrentUser(out int lastSavedGenderId))
        {
            SetGenderGlobal(data, lastSavedGenderId, false, true, true);
            return;
        }

        // The male default is applied without persisting, so genderSelected stays false and no
        // per-user key or save field is written.
        SetGenderGlobal(data, MaleGenderId, false, false, false);
    }

    /// <summary>
    /// Applies genderId to the UI settings, the gender ScriptableObject and the selection
    /// controller. The flags control whether the choice is persisted to PlayerPrefs and the gender
    /// settings, whether it counts as explicit, and whether it is copied into game_save.
    /// </summary>
    private void SetGenderGlobal(LoadGameData data, int genderId, bool explicitSelection, bool persistSelection, bool writeToSave)
    {
        if (persistSelection)
        {
            SetLastGenderForCurrentUser(genderId);
        }

        // Any id other than MaleGenderId selects the female reference.
        genderUISettings.GetGenderData(genderId == MaleGenderId ? maleReference : femaleReference);
        genderSettings.genderSelection = genderId;
        // genderSelected mirrors persistSelection, so only a persisted choice is marked as
        // selected.
        genderSettings.genderSelected = persistSelection;

        if (persistSelection)
        {
            genderSettings.SaveData();
        }

        if (explicitSelection)
        {
            SelectionGenderUIController.SetExplicitGenderSelection(genderId);
        }
        else
        {
            SelectionGenderUIController.SetLoadedGenderSelection(genderId);
        }

        // SaveDataInPrefs creates game_save before calling SetGender, so in that path this null
        // check always passes.
        if (writeToSave && data.game_save != null)
        {
            data.game_save.genderId = genderId;
        }
    }

    /// <summary>
    /// The per-user key is checked first, then the device-wide LastGender key. A stored but invalid
    /// value returns false while leaving that value in genderId.
    /// </summary>
    public static bool TryGetLastGenderForCurrentUser(out int genderId)
    {
        if (TryGetAuthoritativeGenderForCurrentUser(out genderId))
        {
            return true;
        }

        // The fallback key is shared by every user on the device.
        if (PlayerPrefs.HasKey(LastGenderKey))
        {
            genderId = PlayerPrefs.GetInt(LastGenderKey, MaleGenderId);
            return IsValidGenderId(genderId);
        }

        genderId = MaleGenderId;
        return false;
    }

    public static void SetLastGenderForCurrentUser(int genderId)
    {
        SetAuthoritativeGenderForUser(GetCurrentUserEmailForPrefs(), genderId);
    }

    public static void SetLastGenderForUser(string userEmail, int genderId)
    {
        SetAuthoritativeGenderForUser(userEmail, genderId);
    }

    public static bool TryGetAuthoritativeGenderForCurrentUser(out int genderId)
    {
        return TryGetAuthoritativeGenderForUser(GetCurrentUserEmailForPrefs(), out genderId);
    }

    /// <summary>
    /// The normalized key is read first. If it is absent, a key built from the unmodified email is
    /// copied forward when valid. For example, an email of " Abc " gives the normalized key
    /// "LastGender_abc" and the raw key "LastGender_ Abc ", and the raw value is copied over. A
    /// normalized key that holds an invalid value returns false without checking the raw key.
    /// </summary>
    public static bool TryGetAuthoritativeGenderForUser(string userEmail, out int genderId)
    {
        string scopedKey = GetLastGenderKeyForUser(userEmail);
        if (PlayerPrefs.HasKey(scopedKey))
        {
            genderId = PlayerPrefs.GetInt(scopedKey, MaleGenderId);
            return IsValidGenderId(genderId);
        }

        // Runs logged in before a per-user marker existed only have the raw email-suffixed
        // marker. Copy it forward once so later offline relaunches do not reset the profile.
        string rawKey = GetRawLastGenderKeyForUser(userEmail);
        // When the email is already trimmed and lowercase, the two keys are identical and the
        // migration step is skipped.
        if (rawKey != scopedKey && PlayerPrefs.HasKey(rawKey))
        {
            genderId = PlayerPrefs.GetInt(rawKey, MaleGenderId);
            if (IsValidGenderId(genderId))
            {
                PlayerPrefs.SetInt(scopedKey, genderId);
                PlayerPrefs.Save();
                return true;
            }
        }

        genderId = MaleGenderId;
        return false;
    }

    /// <summary>
    /// Invalid ids are dropped silently, so an unassigned value such as 3 never overwrites a stored
    /// gender.
    /// </summary>
    public static void SetAuthoritativeGenderForUser(string userEmail, int genderId)
    {
        if (!IsValidGenderId(genderId))
        {
            return;
        }

        PlayerPrefs.SetInt(GetLastGenderKeyForUser(userEmail), genderId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes the gender both to the per-user key and into that user's stored save JSON, without
    /// touching currentLoadedData or the UI. It does nothing for an empty email or an invalid id.
    /// </summary>
    public static void SaveGenderToLocalGameDataForUser(string userEmail, int genderId)
    {
        if (string.IsNullOrEmpty(userEmail) || !IsValidGenderId(genderId))
        {
            return;
        }

        SetAuthoritativeGenderForUser(userEmail, genderId);

        string key = GameDataSaverKey + userEmail;
        LoadGameData local = ParseLoadGameData(PlayerPrefs.GetString(key, string.Empty), "local gender registration");
        if (local.game_save == null)
        {
            local.game_save = new GameDataSaver();
        }

        // Gives a save created here its own id so it counts as local data in CanUseCloudData.
        if (string.IsNullOrEmpty(local.save_id))
        {
            local.save_id = Guid.NewGuid().ToString();
        }

        local.game_save.genderId = genderId;
        // Stamps both dateTime and updated_at with the current time in round-trip format.
        // GetParsedDate reads updated_at first, so CanUseCloudData compares this time against the
        // cloud date.
        local.game_save.dateTime = DateTime.Now.ToString("o");
        local.updated_at = local.game_save.dateTime;
        PlayerPrefs.SetString(key, JsonUtility.ToJson(local));
        PlayerPrefs.Save();
        MMSaveLoadManagerMethodJson.ReloadCache();
    }

    /// <summary>
    /// Uses the same order as TryGetTrustedLocalGender, except that the last resort parses the
    /// stored save instead of using the device-wide key.
    /// </summary>
    public static bool TryGetCurrentLoadedGenderId(out int genderId)
    {
        if (TryGetScopedLastGenderForCurrentUser(out genderId))
        {
            return true;
        }

        if (currentLoadedData != null && currentLoadedData.game_save != null && IsValidGenderId(currentLoadedData.game_save.genderId))
        {
            genderId = currentLoadedData.game_save.genderId;
            return true;
        }

        // Parses PlayerPrefs on each call that reaches this point, because the earlier sources had
        // no valid id.
        LoadGameData localData = ParseLoadGameData(GetLocalPlayerData(), "local current gender lookup");
        if (localData.game_save != null && IsValidGenderId(localData.game_save.genderId))
        {
            genderId = localData.game_save.genderId;
            return true;
        }

        genderId = MaleGenderId;
        return false;
    }

    private static string GetLastGenderKeyForCurrentUser()
    {
        return GetLastGenderKeyForUser(GetCurrentUserEmailForPrefs());
    }

    private static bool TryGetScopedLastGenderForCurrentUser(out int genderId)
    {
        return TryGetAuthoritativeGenderForCurrentUser(out genderId);
    }

    /// <summary>
    /// Trims and lowercases the email so differently spelled or padded emails share one key.
    /// </summary>
    private static string GetLastGenderKeyForUser(string userEmail)
    {
        return LastGenderKey + "_" + NormalizeUserEmail(userEmail);
    }

    /// <summary>
    /// Keeps the email unmodified, so it matches keys written before normalization was applied.
    /// </summary>
    private static string GetRawLastGenderKeyForUser(string userEmail)
    {
        return LastGenderKey + "_" + (string.IsNullOrEmpty(userEmail) ? UnknownUserGenderKey : userEmail);
    }

    /// <summary>
    /// A blank or whitespace email maps to the UnknownUser suffix, so every anonymous session
    /// shares one gender key.
    /// </summary>
    private static string NormalizeUserEmail(string userEmail)
    {
        return string.IsNullOrWhiteSpace(userEmail) ? UnknownUserGenderKey : userEmail.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Falls back to the email cached in PlayerPrefs when ManagerLogin has none, for example in a
    /// session without a login.
    /// </summary>
    private static string GetCurrentUserEmailForPrefs()
    {
        if (!string.IsNullOrEmpty(ManagerLogin.UserEmail))
        {
            return ManagerLogin.UserEmail;
        }

        return PlayerPrefs.GetString("UserEmail", string.Empty);
    }

    /// <summary>
    /// Only 0 and 1 are valid, so the default 3 in GameDataSaver and any other value mean no
    /// gender.
    /// </summary>
    private static bool IsValidGenderId(int genderId)
    {
        return genderId == MaleGenderId || genderId == FemaleGenderId;
    }
    #endregion
    
    #region Outfit Save

    /// <summary>
    /// The save is the source when it holds outfit data, and the outfit settings' own storage is
    /// the source otherwise. Either way, the resulting state is copied back into the save so both
    /// agree.
    /// </summary>
    private void SetOutfits(GameDataSaver gameSave)
    {
        if (outfitSettings == null || gameSave == null)
        {
            return;
        }

        EnsureOutfitSettingsInitialized();

        // Outfit data counts as present when there is any owned id or an equipped id.
        if ((gameSave.ownedOutfitIds != null && gameSave.ownedOutfitIds.Count > 0) || !string.IsNullOrEmpty(gameSave.equippedOutfitId))
        {
            outfitSettings.SetState(gameSave.ownedOutfitIds, gameSave.equippedOutfitId);
        }
        else
        {
            outfitSettings.LoadData();
        }

        // The list is copied, so the save and the outfit settings do not share one list instance.
        CharacterOutfitSaveData outfitState = outfitSettings.GetSaveData();
        gameSave.ownedOutfitIds = new List<string>(outfitState.unlockedOutfitIds);
        gameSave.equippedOutfitId = outfitState.equippedOutfitId;
    }

    /// <summary>
    /// One-way copy from the outfit settings into the save, used before upload. Unlike SetOutfits,
    /// it never pushes save data into the settings.
    /// </summary>
    private void SyncOutfitsToGameSave(GameDataSaver gameSave)
    {
        if (outfitSettings == null || gameSave == null)
        {
            return;
        }

        EnsureOutfitSettingsInitialized();
        CharacterOutfitSaveData outfitState = outfitSettings.GetSaveData();

        gameSave.ownedOutfitIds = new List<string>(outfitState.unlockedOutfitIds);
        gameSave.equippedOutfitId = outfitState.equippedOutfitId;
    }

    /// <summary>
    /// Binds the outfit saver to the current login email before any outfit state is read or
    /// written.
    /// </summary>
    private void EnsureOutfitSettingsInitialized()
    {
        if (outfitSettings == null)
        {
            return;
        }

        outfitSettings.InitializeSaver(ManagerLogin.UserEmail);
    }
    #endregion
    
    #region Set Post Data
    
    /// <summary>
    /// Builds the upload from the stored local save rather than currentLoadedData. It applies
    /// gender, outfits and shoes, POSTs the result, and on success makes the posted data the new
    /// local and in-memory save.
    /// </summary>
    private void OnSetDataToCloud()
    {
        LoadGameData json = ParseLoadGameData(GetLocalPlayerData(), "local");

        // A save id already set in this session is kept, even if the stored save has a different
        // one.
        if (string.IsNullOrEmpty(SaveId))
        {
            if (!string.IsNullOrEmpty(json.save_id))
            {
                MainMenuController.SetSaveId(json.save_id);
            }
            else
            {
               
                MainMenuController.SetSaveId("");
            }
        }

        // An explicit UI selection is written first. TryGetTrustedGenderForCloudSave also prefers
        // it, so the two steps agree.
        if (SelectionGenderUIController.HasExplicitGenderSelection && SelectionGenderUIController.genderId != null)
        {
            if (json.game_save == null)
            {
                json.game_save = new GameDataSaver();
            }

            json.game_save.genderId = (int) SelectionGenderUIController.genderId;
        }

        if (json.game_save == null)
        {
            json.game_save = new GameDataSaver();
        }

        // When no source has a valid id, the stored genderId is uploaded unchanged.
        if (TryGetTrustedGenderForCloudSave(json.game_save, out int trustedGenderId))
        {
            if (json.game_save.genderId != trustedGenderId)
            {
                json.game_save.genderId = trustedGenderId;
            }
        }

        SyncOutfitsToGameSave(json.game_save);
        ShoeSaveSync.SyncBestShoesToGameSave(json.game_save);
        // The constructor stamps json.game_save.dateTime with the current time, because it keeps a
        // reference to that same object.
        PostGameSaveDataCloud postGameData = new PostGameSaveDataCloud(json.game_save);
        json.save_id = postGameData.save_id;
        json.scene = postGameData.scene;

        var param = new RequestHelper
        {
            Uri = enviroment.CurrentServerUrl + saveKey,
            Method = "POST",
            Headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "Authorization", "Bearer " + ApiManager.Instance.bearerToken }
            },
            Body = postGameData
        };

        // The success and failure handlers both clear IsSaving and raise OnGameSavedInCloud, so a
        // listener always receives one result per upload.
        RestClient.Request(param).Then(
            response =>
            {
                if (currentLoadedData == null)
                {
                    currentLoadedData = new LoadGameData();
                }
                // The posted object replaces the in-memory save field by field. game_save is
                // shared by reference with postGameData.
                currentLoadedData.save_id       = postGameData.save_id;
                currentLoadedData.scene         = postGameData.scene;
                currentLoadedData.device        = postGameData.device;
                currentLoadedData.game_save     = postGameData.game_save;
                // updated_at takes the posted timestamp, so a later CanUseCloudData sees local and
                // cloud as equal and picks cloud on the tie.
                currentLoadedData.updated_at    = postGameData.game_save.dateTime;

                // An existing created_at is kept, and only a first save uses the update time.
                if (string.IsNullOrEmpty(currentLoadedData.created_at))
                {
                    currentLoadedData.created_at = currentLoadedData.updated_at;
                }

                // Persist as the identical update it just posted, so future login/upload cycles do
                // not see a stale local timestamp and push the same save again.
                PlayerPrefs.SetString(GameDataSaverKey + ManagerLogin.UserEmail,
                    JsonUtility.ToJson(currentLoadedData));
                PlayerPrefs.Save();
                MMSaveLoadManagerMethodJson.ReloadCache();

                StorageIconsController.SetStorageIcons?.Invoke(StorageIcons.CloudIcon);
                // Attempt one bounded drain of the pending API request queue before
                // reporting the save as complete.
                CompleteCloudSaveAfterTelemetryDrain();

            }).Catch(err =>
            {
                // Extra network and HTTP details are logged only when the error is a
                // RequestException.
                RequestException requestError = err as RequestException;
                if (requestError != null)
                {
                    Debug.LogError(
                        "Error saving game data to /save: " + requestError.Message +
                        " | " +
                        "networkError=" + requestError.IsNetworkError +
                        " | httpError=" + requestError.IsHttpError +
                        " | " +
                        "statusCode=" + requestError.StatusCode +
                        " | response=" + requestError.Response);
                }
                else
                {
                    Debug.LogError("Error saving game data to /save: " + err.Message);
                }

                // The failed upload leaves the local save and currentLoadedData untouched.
                IsSaving = false;
                OnGameSavedInCloud?.Invoke(false);
            });
    }
    
    /// <summary>
    /// Finishes a successful save. The result is true whether or not the queue fully drains, and an
    /// unfinished drain only logs a warning.
    /// </summary>
    private void CompleteCloudSaveAfterTelemetryDrain()
    {
        // Without an ApiManager there is no queue to drain, so the save is reported as complete
        // immediately.
        if (ApiManager.Instance == null)
        {
            IsSaving = false;
            OnGameSavedInCloud?.Invoke(true);
            return;
        }

        // The callback runs after the drain finishes or the 4-second limit passes, and only then
        // is the save reported.
        ApiManager.Instance.DrainQueueBeforeExit(TelemetryDrainTimeoutSeconds, drained =>
        {
            if (!drained)
            {
                Debug.LogWarning(
                    "Cloud save completed, but API telemetry queue still has " +
                    ApiManager.Instance.PendingRequestCount + " pending request(s). " +
                    "The queue was persisted and will retry while the session remains active or on the next launch.");
            }

            IsSaving = false;
            OnGameSavedInCloud?.Invoke(true);
        });
    }

    /// <summary>
    /// Precedence: an explicit UI selection (returned even when invalid, with false), then the
    /// per-user key, the in-memory save, and the stored save. If none applies, it returns false and
    /// the caller keeps the stored genderId.
    /// </summary>
    private static bool TryGetTrustedGenderForCloudSave(GameDataSaver localGameSave, out int genderId)
    {
        if (SelectionGenderUIController.HasExplicitGenderSelection && SelectionGenderUIController.genderId != null)
        {
            genderId = (int)SelectionGenderUIController.genderId;
            return IsValidGenderId(genderId);
        }

        if (TryGetScopedLastGenderForCurrentUser(out genderId))
        {
            return true;
        }

        if (currentLoadedData != null && currentLoadedData.game_save != null && IsValidGenderId(currentLoadedData.game_save.genderId))
        {
            genderId = currentLoadedData.game_save.genderId;
            return true;
        }

        if (localGameSave != null && IsValidGenderId(localGameSave.genderId))
        {
            genderId = localGameSave.genderId;
            return true;
        }

        genderId = MaleGenderId;
        return false;
    }
    #endregion
    
}

/// <summary>
/// Body of the POST to the save endpoint, serialized from these public fields.
/// </summary>
[System.Serializable]
public class PostGameSaveDataCloud
{
    public string scene;
    public string save_id;
    public string device;
    public GameDataSaver game_save;

    public string sourceId; // my App version

    /// <summary>
    /// Captures the active scene name, the current static SaveId and the runtime platform at
    /// construction, so it must be built after SaveId is settled.
    /// </summary>
    public PostGameSaveDataCloud(GameDataSaver gameData)
    {
        scene = SceneManager.GetActiveScene().name;
        save_id = GameDataSaveLoaderController.SaveId;
        device = Application.platform.ToString();
        game_save = gameData;
        // Mutates the caller's GameDataSaver. The round-trip "o" format is what GetParsedDate
        // later parses back with DateTime.Parse.
        game_save.dateTime = DateTime.Now.ToString("o");
        sourceId = Application.version;
    }
}

/// <summary>
/// Payload stored inside each save. The generic keys and jsonValues lists sit alongside typed
/// outfit, shoe and gender fields.
/// </summary>
[System.Serializable]
public class GameDataSaver
{
    public string email;
    public string dateTime;
    public string equippedOutfitId;
    public string bestShoeItemId;
    public int bestShoeLevel;
    public float bestShoeRunSpeed;
    public float bestShoeRunAnimationSpeedMultiplier;

    /// <summary>
    /// A blank dateTime yields DateTime.MinValue, which the loader treats as no date.
    /// </summary>
    public DateTime GetParsedDate()
    {
        if (string.IsNullOrWhiteSpace(dateTime))
        {
            return DateTime.MinValue;
        }

        return DateTime.Parse(dateTime);
    }
    
    public List<string> keys = new List<string>();
    public List<string> jsonValues = new List<string>();
    /// <summary>
    /// The initial value 3 fails IsValidGenderId, so a new save has no gender until one is
    /// resolved.
    /// </summary>
    public int         genderId = 3;
    public List<string> ownedOutfitIds = new List<string>();
}

/// <summary>
/// Moves the player's best shoes between the inventory system and the save: the sync writes the
/// highest-level shoe's stats into the save, and the restore adds the saved shoe back to the
/// inventory when it is missing.
/// </summary>
public static class ShoeSaveSync
{
    private const string ShoesInventoryName = "KoalaKeyInventory";
    private const string ResourceItemPath = "Items/";
    private const string ShoeResourceItemPath = "Items/Shoes/";

    /// <summary>
    /// When no shoe is found in any inventory, the save's existing shoe fields are left as they
    /// were.
    /// </summary>
    public static void SyncBestShoesToGameSave(GameDataSaver gameSave)
    {
        if (gameSave == null)
        {
            return;
        }

        // Scans every registered inventory with the configured name, not only the current
        // player's.
        ShoeInventory bestShoes = FindBestShoesInInventory();
        if (bestShoes == null)
        {
            return;
        }

        gameSave.bestShoeItemId = bestShoes.ItemID;
        gameSave.bestShoeLevel = bestShoes.shoeLevel;
        gameSave.bestShoeRunSpeed = bestShoes.runSpeed;
        gameSave.bestShoeRunAnimationSpeedMultiplier = bestShoes.runAnimationSpeedMultiplier;
    }

    /// <summary>
    /// Returns true only when the saved shoe was actually added. It returns false when nothing is
    /// saved, the inventory is not found, the shoe is already present, the resource cannot be
    /// loaded or AddItem fails.
    /// </summary>
    public static bool EnsureSavedShoesInInventory(string playerId)
    {
        GameDataSaver gameSave = GameDataSaveLoaderController.currentLoadedData?.game_save;
        if (gameSave == null || string.IsNullOrEmpty(gameSave.bestShoeItemId))
        {
            return false;
        }

        // Looks up the named inventory for this player id.
        var inventory = Inventory.FindInventory(ShoesInventoryName, playerId);
        if (inventory == null)
        {
            return false;
        }

        // A shoe already in the inventory is not added a second time.
        if (InventoryContainsShoe(inventory, gameSave.bestShoeItemId))
        {
            return false;
        }

        // The inventory stores item assets, so the saved id is resolved back to a ShoeInventory
        // asset from Resources.
        ShoeInventory savedShoes = LoadShoeResource(gameSave.bestShoeItemId);
        if (savedShoes == null)
        {
            Debug.LogWarning("Unable to restore saved shoes. Missing item resource: " + gameSave.bestShoeItemId);
            return false;
        }

        // The inventory is saved only after a successful add.
        bool added = inventory.AddItem(savedShoes, 1);
        if (added)
        {
            inventory.SaveInventory();
        }

        return added;
    }

        /// <summary>
        /// Returns the ShoeInventory with the highest shoeLevel, or null when no matching inventory
        /// holds shoes.
        /// </summary>
        private static ShoeInventory FindBestShoesInInventory()
        {
            if (Inventory.RegisteredInventories == null)
        {
            return null;
        }

        ShoeInventory best = null;
        for (int i = 0; i < Inventory.RegisteredInventories.Count; i++)
        {
            var inventory = Inventory.RegisteredInventories[i];
            if (inventory == null || inventory.name != ShoesInventoryName || inventory.Content == null)
            {
                continue;
            }

            for (int j = 0; j < inventory.Content.Length; j++)
            {
                ShoeInventory shoes = inventory.Content[j] as ShoeInventory;
                if (shoes == null)
                {
                    continue;
                }

                // The comparison is strict, so ties keep the first match. For example, levels 2,
                // 5, 5 select the first level-5 item.
                if (best == null || shoes.shoeLevel > best.shoeLevel)
                {
                    best = shoes;
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Tries three lookups in order: a file named by the id under Items/Shoes/, then under Items/,
    /// then a scan of everything loaded from Items/ for a matching ItemID. The last step finds
    /// assets whose file name differs from their id.
    /// </summary>
    private static ShoeInventory LoadShoeResource(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return null;
        }

        // Resources paths are relative to a Resources folder and have no file extension.
        ShoeInventory loadedItem = Resources.Load<ShoeInventory>(ShoeResourceItemPath + itemId);
        if (loadedItem != null)
        {
            return loadedItem;
        }

        loadedItem = Resources.Load<ShoeInventory>(ResourceItemPath + itemId);
        if (loadedItem != null)
        {
            return loadedItem;
        }

        // This loads every ShoeInventory asset at that path, so it is the slowest step and runs
        // only when both direct paths fail.
        ShoeInventory[] shoes = Resources.LoadAll<ShoeInventory>(ResourceItemPath);
        for (int i = 0; i < shoes.Length; i++)
        {
            if (shoes[i] != null && shoes[i].ItemID == itemId)
            {
                return shoes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Matches by ItemID and skips empty slots and items that are not ShoeInventory.
    /// </summary>
    private static bool InventoryContainsShoe(Inventory inventory, string itemId)
    {
        if (inventory.Content == null)
        {
            return false;
        }

        for (int i = 0; i < inventory.Content.Length; i++)
        {
            ShoeInventory shoes = inventory.Content[i] as ShoeInventory;
            if (shoes != null && shoes.ItemID == itemId)
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>
/// Matches the cloud response, whose save data sits under a "save" field.
/// </summary>
[System.Serializable]
public class LoadWrapper
{
    public LoadGameData save;
}

/// <summary>
/// One save record, used both for the stored local JSON and for the cloud save. The timestamps are
/// strings that GetParsedDate parses on demand.
/// </summary>
[System.Serializable]
public class LoadGameData
{
    public string created_at;
    public string updated_at;
    public bool send_zoho;
    public string id;

    public string scene;

    public string save_id;
    public string device;

    public GameDataSaver game_save;

    /// <summary>
    /// Uses the first non-blank date among updated_at, created_at and game_save.dateTime. For
    /// example, a blank updated_at with a set created_at returns created_at. If all three are
    /// blank, it returns DateTime.MinValue.
    /// </summary>
    public DateTime GetParsedDate()
    {
        if (!string.IsNullOrWhiteSpace(updated_at))
        {
            return DateTime.Parse(updated_at);
        }

        if (!string.IsNullOrWhiteSpace(created_at))
        {
            return DateTime.Parse(created_at);
        }

        if (game_save != null && !string.IsNullOrWhiteSpace(game_save.dateTime))
        {
            return game_save.GetParsedDate();
        }

        return DateTime.MinValue;
    }
}
