/*
 * Swaps the character model's sprites for the equipped outfit's sprites and keeps the outfit
 * inventories in step with the saved outfit state. RefreshAppearance builds two sprite
 * dictionaries, base to outfit and outfit to base, from the catalog entry for the equipped id and
 * the current gender index. LateUpdate then uses them each frame to replace whatever base sprite
 * the animation set. On Start, and on each ContentChanged or InventoryLoaded event for this
 * player, owned outfits are added once to the main inventory, the worn inventory is reconciled
 * with the equipped id, and the appearance is refreshed.
 */
using System.Collections.Generic;
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class PlayerOutfitController : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    [Header("Settings")]
    [SerializeField] private CharacterGenderSelectedSO genderSettings;
    [SerializeField] private CharacterOutfitStateSO outfitSettings;
    [SerializeField] private OutfitCatalogSO outfitCatalog;
    [SerializeField] private string mainInventoryName = "KoalaMainInventory";
    [SerializeField] private string outfitInventoryName = "KoalaOutfitInventory";

    [Header("Debug")]
    [SerializeField] private OutfitDefinitionSO debugOutfitDefinition;
    [SerializeField, TextArea(3, 8)] private string debugStatus;
    [SerializeField] private int debugBuiltMappings;

    /// <summary>
    /// Maps each canonical base sprite to its replacement in the applied outfit; while it is empty
    /// LateUpdate does nothing.
    /// </summary>
    private readonly Dictionary<Sprite, Sprite> _baseToOutfit = new();
    /// <summary>
    /// Reverse of _baseToOutfit, used to get back to the base sprite when the renderer already
    /// shows an outfit sprite.
    /// </summary>
    private readonly Dictionary<Sprite, Sprite> _outfitToBase = new();
    private Character _character;
    private GameObject _activeModel;
    private SpriteRenderer _activeRenderer;
    /// <summary>
    /// Makes InitializeState load save data only once per component.
    /// </summary>
    private bool _stateInitialized;
    /// <summary>
    /// Set after a completed bootstrap pass, so unlocked outfits are pushed into the main inventory
    /// at most once per component lifetime.
    /// </summary>
    private bool _bootstrappedInventories;
    /// <summary>
    /// Record of what RefreshAppearance last applied; even failed attempts store an empty id and
    /// the gender index they used.
    /// </summary>
    private string _appliedOutfitId = string.Empty;
    private int _appliedGenderIndex = -1;
    /// <summary>
    /// Lazily built map from outfit id to inventory item; null until BuildOutfitItemCache first
    /// runs, and never rebuilt after that.
    /// </summary>
    private Dictionary<string, OutfitInventoryItem> _outfitItemsById;

    private void Awake()
    {
        _character = GetComponent<Character>();
        InitializeState();
    }

    /// <summary>
    /// Defers the first inventory pass to the end of the first frame, after every Start in that
    /// frame has run.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        BootstrapOwnedOutfits();
        SynchronizeEquippedInventoryItem();
        RefreshAppearance();
    }

    private void OnEnable()
    {
        this.MMEventStartListening<MMInventoryEvent>();
    }

    private void OnDisable()
    {
        this.MMEventStopListening<MMInventoryEvent>();
    }

    /// <summary>
    /// Runs after the animator has set this frame's sprite. The current sprite is first mapped back
    /// to its base if it is already an outfit sprite, then forward to its replacement. Example:
    /// with A mapped to A', a frame showing A becomes A', a frame showing A' stays A', and an
    /// unmapped sprite is left untouched.
    /// </summary>
    private void LateUpdate()
    {
        if (_activeRenderer == null || _baseToOutfit.Count == 0)
        {
            return;
        }

        var currentSprite = _activeRenderer.sprite;
        if (currentSprite == null)
        {
            return;
        }

        Sprite baseSprite;
        if (_outfitToBase.TryGetValue(currentSprite, out baseSprite))
        {
            currentSprite = baseSprite;
        }

        Sprite targetSprite;
        // The inequality check skips reassigning a sprite that is already in place.
        if (_baseToOutfit.TryGetValue(currentSprite, out targetSprite) &&
            targetSprite != null &&
            _activeRenderer.sprite != targetSprite)
        {
            _activeRenderer.sprite = targetSprite;
        }
    }

    /// <summary>
    /// Looks the id up in the catalog and validates the definition before writing it to the outfit
    /// settings. An unknown or invalid id returns false and leaves the equipped id unchanged.
    /// </summary>
    public bool EquipOutfit(string outfitId)
    {
        InitializeState();
        SetDebugStatus($"EquipOutfit requested for '{outfitId}'.");

        var outfitDefinition = outfitCatalog != null ? outfitCatalog.GetById(outfitId) : null;
        if (outfitDefinition == null)
        {
            SetDebugStatus($"Outfit '{outfitId}' was not found in the outfit catalog.");
            Debug.LogWarning(debugStatus);
            return false;
        }

        List<string> errors;
        if (!outfitDefinition.TryValidate(out errors))
        {
            SetDebugStatus($"Outfit '{outfitId}' is invalid.\n{string.Join("\n", errors)}");
            Debug.LogWarning(debugStatus);
            return false;
        }

        // True is returned even if RefreshAppearance then cannot build sprite maps; that outcome
        // shows only in debugStatus.
        outfitSettings.Equip(outfitId);
        RefreshAppearance();
        return true;
    }

    /// <summary>
    /// Empties the equipped id; the refresh then restores base sprites and leaves the maps empty,
    /// so LateUpdate stops swapping.
    /// </summary>
    public void ClearOutfit()
    {
        InitializeState();
        outfitSettings.ClearEquipped();
        RefreshAppearance();
    }

    /// <summary>
    /// Only records the unlock in the outfit settings. It touches neither the inventories nor the
    /// appearance.
    /// </summary>
    public bool UnlockOutfit(string outfitId)
    {
        InitializeState();
        return outfitSettings.Unlock(outfitId);
    }

    /// <summary>
    /// Always returns the renderer to its base sprite and empties both maps before reading the
    /// equipped id, so any early exit below leaves no outfit mappings from the previous outfit.
    /// </summary>
    public void RefreshAppearance()
    {
        InitializeState();
        ResolveVisualTargets();
        if (_activeRenderer == null)
        {
            SetDebugStatus("RefreshAppearance failed: active SpriteRenderer was not found.");
            return;
        }

        // Must come before ClearSpriteMaps, because it looks up the current sprite in the previous
        // outfit's _outfitToBase map.
        RestoreBaseSprite();
        ClearSpriteMaps();

        // An unassigned gender asset falls back to index 0; an unassigned outfit asset gives an
        // empty id, which is handled as wearing no outfit.
        var genderIndex = genderSettings != null ? genderSettings.genderSelection : 0;
        var outfitId = outfitSettings != null ? outfitSettings.equippedOutfitId : string.Empty;

        if (string.IsNullOrEmpty(outfitId))
        {
            _appliedOutfitId = string.Empty;
            _appliedGenderIndex = genderIndex;
            SetDebugStatus(
                $"No equipped outfit. Active model: {GetObjectName(_activeModel)}. " +
                $"Active sprite: {GetObjectName(_activeRenderer.sprite)}.");
            return;
        }

        var outfitDefinition = outfitCatalog != null ? outfitCatalog.GetById(outfitId) : null;
        if (outfitDefinition == null)
        {
            SetDebugStatus($"Equipped outfit '{outfitId}' is missing from the catalog.");
            Debug.LogWarning(debugStatus);
            _appliedOutfitId = string.Empty;
            _appliedGenderIndex = genderIndex;
            return;
        }

        if (!TryBuildSpriteMaps(outfitDefinition, genderIndex))
        {
            SetDebugStatus($"Equipped outfit '{outfitId}' could not build sprite mappings for gender index {genderIndex}.");
            Debug.LogWarning(debugStatus);
            _appliedOutfitId = string.Empty;
            _appliedGenderIndex = genderIndex;
            return;
        }

        _appliedOutfitId = outfitId;
        _appliedGenderIndex = genderIndex;
        SetDebugStatus(
            $"Applied outfit '{outfitId}' for gender {genderIndex}.\n" +
            $"Active model: {GetObjectName(_activeModel)}\n" +
            $"Active sprite: {GetObjectName(_activeRenderer.sprite)}\n" +
            $"Mappings built: {debugBuiltMappings}");
    }

    /// <summary>
    /// Only events whose PlayerID matches this character are handled, from any inventory name. The
    /// AddItem and RemoveItemByID calls below raise these same events, so this handler can run
    /// again while one of those methods is still executing.
    /// </summary>
    public void OnMMEvent(MMInventoryEvent eventType)
    {
        if (_character == null || eventType.PlayerID != _character.PlayerID)
        {
            return;
        }

        if (eventType.InventoryEventType == MMInventoryEventType.ContentChanged ||
            eventType.InventoryEventType == MMInventoryEventType.InventoryLoaded)
        {
            BootstrapOwnedOutfits();
            SynchronizeEquippedInventoryItem();
            RefreshAppearance();
        }
    }

    /// <summary>
    /// Selects the save slot by the login's user identifier, falling back to the value stored in
    /// PlayerPrefs, then loads once. While outfitSettings is unassigned it returns without setting
    /// the flag, so a later call tries again.
    /// </summary>
    private void InitializeState()
    {
        if (_stateInitialized || outfitSettings == null)
        {
            return;
        }

        var userEmail = ManagerLogin.UserEmail;
        if (string.IsNullOrEmpty(userEmail))
        {
            userEmail = PlayerPrefs.GetString("UserEmail", string.Empty);
        }

        outfitSettings.InitializeSaver(userEmail);
        outfitSettings.LoadData();
        _stateInitialized = true;
    }

    /// <summary>
    /// Resolved again on every refresh instead of being cached. It takes the SpriteRenderer on
    /// CharacterModel itself, or else the first one found among its children.
    /// </summary>
    private void ResolveVisualTargets()
    {
        if (_character == null)
        {
            _character = GetComponent<Character>();
        }

        _activeModel = _character != null ? _character.CharacterModel : null;
        _activeRenderer = _activeModel != null ? _activeModel.GetComponent<SpriteRenderer>() : null;

        if (_activeRenderer == null && _activeModel != null)
        {
            _activeRenderer = _activeModel.GetComponentInChildren<SpriteRenderer>();
        }
    }

    private void ClearSpriteMaps()
    {
        _baseToOutfit.Clear();
        _outfitToBase.Clear();
        debugBuiltMappings = 0;
    }

    /// <summary>
    /// Pairs sprites by index within each group: canonicalGroup.baseSprites[k] maps to
    /// replacementGroup.sprites[k]. A group missing from either set is skipped unless it is marked
    /// required. A length mismatch, an empty canonical array or a null sprite fails the whole
    /// build. Example: groups of 3 and 4 distinct base sprites give 7 entries. If nothing maps, as
    /// when every group is optional and absent, the result is false.
    /// </summary>
    private bool TryBuildSpriteMaps(OutfitDefinitionSO outfitDefinition, int genderIndex)
    {
        var replacementSet = outfitDefinition.GetVisualSet(genderIndex);
        var canonicalSet = outfitDefinition.GetCanonicalVisualSet(genderIndex);

        if (replacementSet == null || canonicalSet == null)
        {
            SetDebugStatus($"Missing visual set for gender {genderIndex}. Replacement set: {replacementSet != null}, canonical set: {canonicalSet != null}");
            return false;
        }

        // Each declared OutfitSpriteGroupId value is checked, so a new enum value becomes a group
        // to pair without further changes here.
        var supportedGroups = (OutfitSpriteGroupId[])System.Enum.GetValues(typeof(OutfitSpriteGroupId));
        for (var i = 0; i < supportedGroups.Length; i++)
        {
            CanonicalSpriteGroup canonicalGroup;
            var hasCanonicalGroup = canonicalSet.TryGetGroup(supportedGroups[i], out canonicalGroup);

            OutfitReplacementGroup replacementGroup;
            var hasReplacementGroup = replacementSet.TryGetGroup(supportedGroups[i], out replacementGroup);

            var groupIsRequired = OutfitSpriteGroupRules.IsRequired(supportedGroups[i]);
            if (!hasCanonicalGroup || !hasReplacementGroup || canonicalGroup == null || replacementGroup == null)
            {
                if (!groupIsRequired)
                {
                    continue;
                }

                SetDebugStatus($"Missing required group {supportedGroups[i]} for gender {genderIndex}. Canonical: {hasCanonicalGroup}, replacement: {hasReplacementGroup}");
                return false;
            }

            if (canonicalGroup.baseSprites == null ||
                replacementGroup.sprites == null ||
                canonicalGroup.baseSprites.Length == 0 ||
                canonicalGroup.baseSprites.Length != replacementGroup.sprites.Length)
            {
                SetDebugStatus(
                    $"Invalid group {supportedGroups[i]} for gender {genderIndex}. " +
                    $"Canonical count: {(canonicalGroup.baseSprites == null ? -1 : canonicalGroup.baseSprites.Length)}, " +
                    $"Replacement count: {(replacementGroup.sprites == null ? -1 : replacementGroup.sprites.Length)}");
                return false;
            }

            for (var index = 0; index < canonicalGroup.baseSprites.Length; index++)
            {
                var baseSprite = canonicalGroup.baseSprites[index];
                var replacementSprite = replacementGroup.sprites[index];
                if (baseSprite == null || replacementSprite == null)
                {
                    SetDebugStatus($"Null sprite found in group {supportedGroups[i]} at index {index}.");
                    return false;
                }

                // A base sprite repeated across groups keeps the replacement from the last group
                // processed.
                _baseToOutfit[baseSprite] = replacementSprite;
                _outfitToBase[replacementSprite] = baseSprite;
            }
        }

        debugBuiltMappings = _baseToOutfit.Count;
        return _baseToOutfit.Count > 0;
    }

    /// <summary>
    /// Relies on the previous outfit's reverse map; a sprite that is not one of its replacements is
    /// left as it is.
    /// </summary>
    private void RestoreBaseSprite()
    {
        if (_activeRenderer == null || _activeRenderer.sprite == null)
        {
            return;
        }

        Sprite baseSprite;
        if (_outfitToBase.TryGetValue(_activeRenderer.sprite, out baseSprite))
        {
            _activeRenderer.sprite = baseSprite;
        }
    }

    /// <summary>
    /// For each unlocked id that has an inventory item, adds one copy to the main inventory unless
    /// the main or the outfit inventory already holds it. A missing character or main inventory
    /// returns without setting the flag, so the next inventory event tries again.
    /// </summary>
    private void BootstrapOwnedOutfits()
    {
        if (_bootstrappedInventories)
        {
            return;
        }

        if (_character == null)
        {
            _character = GetComponent<Character>();
        }

        if (_character == null)
        {
            return;
        }

        var mainInventory = Inventory.FindInventory(mainInventoryName, _character.PlayerID);
        if (mainInventory == null)
        {
            return;
        }

        BuildOutfitItemCache();
        var saveData = outfitSettings.GetSaveData();
        for (var i = 0; i < saveData.unlockedOutfitIds.Count; i++)
        {
            var outfitId = saveData.unlockedOutfitIds[i];
            OutfitInventoryItem outfitItem;
            if (string.IsNullOrEmpty(outfitId) || !TryGetOutfitItem(outfitId, out outfitItem))
            {
                continue;
            }

            if (mainInventory.InventoryContains(outfitItem.ItemID).Count > 0)
            {
                continue;
            }

            var outfitInventory = Inventory.FindInventory(outfitInventoryName, _character.PlayerID);
            if (outfitInventory != null && outfitInventory.InventoryContains(outfitItem.ItemID).Count > 0)
            {
                continue;
            }

            // The ContentChanged raised here can re-enter this method before the flag is set; the
            // contains checks above make that nested pass skip items already added.
            mainInventory.AddItem(outfitItem, 1);
        }

        _bootstrappedInventories = true;
    }

    /// <summary>
    /// Leaves the outfit inventory holding only the equipped outfit's item. Example: equipped B
    /// while the outfit inventory holds A. One copy of A is removed and put back in main if main
    /// has none, then B is added to the outfit inventory and one copy is taken from main.
    /// </summary>
    private void SynchronizeEquippedInventoryItem()
    {
        if (_character == null)
        {
            _character = GetComponent<Character>();
        }

        if (_character == null)
        {
            return;
        }

        var mainInventory = Inventory.FindInventory(mainInventoryName, _character.PlayerID);
        var outfitInventory = Inventory.FindInventory(outfitInventoryName, _character.PlayerID);
        if (mainInventory == null || outfitInventory == null)
        {
            return;
        }

        BuildOutfitItemCache();
        // Candidate ids come from the cached catalog items, not from the inventory slots, so
        // outfit items without a cache entry are never moved.
        var outfitItemIds = new List<string>();
        if (_outfitItemsById != null)
        {
            foreach (var pair in _outfitItemsById)
            {
                if (!string.IsNullOrEmpty(pair.Value.ItemID))
                {
                    outfitItemIds.Add(pair.Value.ItemID);
                }
            }
        }

        // An empty equipped id means every outfit item found in the outfit inventory is moved
        // back.
        var equippedOutfitId = outfitSettings != null ? outfitSettings.equippedOutfitId : string.Empty;
        for (var i = 0; i < outfitItemIds.Count; i++)
        {
            var itemId = outfitItemIds[i];
            if (string.IsNullOrEmpty(itemId))
            {
                continue;
            }

            var ownedCount = outfitInventory.InventoryContains(itemId).Count;
            if (ownedCount <= 0)
            {
                continue;
            }

            OutfitInventoryItem itemOutfit;
            // The equipped item stays worn; for other items the lookup result is reused below to
            // return them to main.
            if (TryGetOutfitItemByItemId(itemId, out itemOutfit) && itemOutfit.OutfitId == equippedOutfitId)
            {
                continue;
            }

            // Removes one copy per pass, so extra copies of the same item remain until a later
            // pass.
            outfitInventory.RemoveItemByID(itemId, 1);
            if (mainInventory.InventoryContains(itemId).Count == 0 && itemOutfit != null)
            {
                mainInventory.AddItem(itemOutfit, 1);
            }
        }

        OutfitInventoryItem equippedOutfitItem;
        if (string.IsNullOrEmpty(equippedOutfitId) || !TryGetOutfitItem(equippedOutfitId, out equippedOutfitItem))
        {
            return;
        }

        var equippedItemId = equippedOutfitItem.ItemID;
        if (outfitInventory.InventoryContains(equippedItemId).Count > 0)
        {
            return;
        }

        // Added before the main copy is removed: the removal's ContentChanged runs this method again,
        // which must find the outfit already worn.
        outfitInventory.AddItem(equippedOutfitItem, 1);
        if (mainInventory.InventoryContains(equippedItemId).Count > 0)
        {
            mainInventory.RemoveItemByID(equippedItemId, 1);
        }
    }

    /// <summary>
    /// Loads every OutfitInventoryItem under the Resources path "Items" once. Entries without a
    /// definition or with an empty OutfitId are skipped, and a repeated OutfitId keeps the last one
    /// loaded.
    /// </summary>
    private void BuildOutfitItemCache()
    {
        if (_outfitItemsById != null)
        {
            return;
        }

        _outfitItemsById = new Dictionary<string, OutfitInventoryItem>();

        var outfitItems = Resources.LoadAll<OutfitInventoryItem>("Items");
        for (var i = 0; i < outfitItems.Length; i++)
        {
            var item = outfitItems[i];
            if (item == null || item.OutfitDefinition == null || string.IsNullOrEmpty(item.OutfitId))
            {
                continue;
            }

            _outfitItemsById[item.OutfitId] = item;
        }
    }

    private bool TryGetOutfitItem(string outfitId, out OutfitInventoryItem outfitItem)
    {
        BuildOutfitItemCache();
        return _outfitItemsById.TryGetValue(outfitId, out outfitItem);
    }

    /// <summary>
    /// Linear scan over the cached items; the first item whose ItemID matches is returned.
    /// </summary>
    private bool TryGetOutfitItemByItemId(string itemId, out OutfitInventoryItem outfitItem)
    {
        BuildOutfitItemCache();

        foreach (var pair in _outfitItemsById)
        {
            if (pair.Value != null && pair.Value.ItemID == itemId)
            {
                outfitItem = pair.Value;
                return true;
            }
        }

        outfitItem = null;
        return false;
    }

    /// <summary>
    /// Inspector context-menu helpers for trying outfits in the editor.
    /// </summary>
    [ContextMenu("Debug/Equip Assigned Outfit")]
    private void DebugEquipAssignedOutfit()
    {
        if (debugOutfitDefinition == null)
        {
            SetDebugStatus("Debug equip failed: debugOutfitDefinition is not assigned.");
            Debug.LogWarning(debugStatus, this);
            return;
        }

        var success = EquipOutfit(debugOutfitDefinition.outfitId);
        Debug.Log($"Debug equip requested for '{debugOutfitDefinition.outfitId}'. Success: {success}", this);
    }

    [ContextMenu("Debug/Clear Outfit")]
    private void DebugClearOutfit()
    {
        ClearOutfit();
        Debug.Log("Debug clear outfit requested.", this);
    }

    [ContextMenu("Debug/Log Status")]
    private void DebugLogStatus()
    {
        // Refreshes first so the logged status is current; this also rebuilds the sprite maps.
        RefreshAppearance();
        Debug.Log(debugStatus, this);
    }

    private void SetDebugStatus(string status)
    {
        debugStatus = status;
    }

    /// <summary>
    /// Unity's overloaded null check makes destroyed objects print as "&lt;null&gt;" as well.
    /// </summary>
    private static string GetObjectName(Object target)
    {
        return target != null ? target.name : "<null>";
    }
}
