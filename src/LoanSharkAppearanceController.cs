/*
 * Keeps the NPC hidden until the save holds a qualifying owned property or investment. Awake hides
 * it at once, Start forces a first check, and Update rechecks on an interval of at least 0.1
 * seconds. When the root is this GameObject, visibility is applied by toggling the child
 * renderers, 2D colliders and 2D lights captured in Awake, because deactivating this GameObject
 * would also stop this component's Update. Otherwise the separate root is activated or
 * deactivated. A property counts only when it is owned, backed by known settings, not owned by
 * default and not listed as ignored. An investment counts unless it is ignored by NPC name or,
 * when that option is set, is a starter one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Keeps the authored Loan Shark NPC scene-hidden until the player owns a real property or investment.
/// Ownership conditions are configurable per instance, useful while testing with an empty save.
/// </summary>
public class LoanSharkAppearanceController : MonoBehaviour
{
    [SerializeField] private GameObject loanSharkRoot;
    [SerializeField] private InvestmentsStorage investmentsStorage;
    [SerializeField] private PropertiesStorage propertiesStorage;
    [SerializeField] private float refreshInterval = 1f;
    [SerializeField] private bool ignoreDefaultOwnedProperties = true;
    /// <summary>
    /// Each entry is compared case-insensitively against both the saved property id and the
    /// settings' farmName.
    /// </summary>
    [SerializeField] private string[] ignoredPropertyIds = new[] { "granja_solaria", "Granja Solaria" };
    /// <summary>
    /// Each entry is compared case-insensitively to the investment NPC's npcName, so "farm" also
    /// matches "Farm".
    /// </summary>
    [SerializeField] private string[] ignoredInvestmentNpcNames = new[] { "Farm" };
    [SerializeField] private bool ignoreStarterInvestments = false;
    [SerializeField] private bool logDebugState = false;

    /// <summary>
    /// This is the Time.time before which Update skips its check; it starts at 0, so the first
    /// Update checks immediately.
    /// </summary>
    private float _nextRefreshTime;
    private bool _lastVisible;
    private bool _usesSelfAsRoot;
    private Renderer[] _selfRenderers;
    private Collider2D[] _selfColliders;
    private Light2D[] _selfLights;

    private void Awake()
    {
        if (loanSharkRoot == null)
        {
            loanSharkRoot = gameObject;
        }

        // When this is true, visibility works through component toggles instead of SetActive on
        // the root.
        _usesSelfAsRoot = loanSharkRoot == gameObject;
        if (_usesSelfAsRoot)
        {
            // Passing true includes inactive children; components added after Awake are not
            // captured and are never toggled.
            _selfRenderers = GetComponentsInChildren<Renderer>(true);
            _selfColliders = GetComponentsInChildren<Collider2D>(true);
            _selfLights = GetComponentsInChildren<Light2D>(true);
        }

        ResolveDependencies();
        // Hiding in Awake keeps the NPC from showing for any frame before ownership has been
        // evaluated.
        SetVisible(false);
        _lastVisible = false;
    }

    private void Start()
    {
        // Forcing the refresh applies the result even when it equals the initial hidden state.
        RefreshVisibility(true);
    }

    private void Update()
    {
        if (Time.time < _nextRefreshTime)
        {
            return;
        }

        // For example, a refreshInterval of 0 gives a check every 0.1 s, while the default of 1
        // gives one check per second.
        _nextRefreshTime = Time.time + Mathf.Max(0.1f, refreshInterval);
        RefreshVisibility(false);
    }

    private void ResolveDependencies()
    {
        if (propertiesStorage == null)
        {
            propertiesStorage = PropertiesStorage.GetOrCreate();
        }

        if (investmentsStorage == null)
        {
            investmentsStorage = FindObjectOfType<InvestmentsStorage>();
        }
    }

    private void RefreshVisibility(bool force)
    {
        // Resolving on every refresh lets storages that appear after Awake be picked up.
        ResolveDependencies();

        bool shouldShow = HasOwnedProperty() || HasOwnedInvestment();
        // A refresh is skipped only when it is unforced, the result is unchanged and the actual
        // objects still match it, so anything else toggling the root or its components gets
        // corrected on the next check.
        if (!force && shouldShow == _lastVisible && IsRootVisibilitySynced(shouldShow))
        {
            return;
        }

        _lastVisible = shouldShow;
        SetVisible(shouldShow);
    }

    private bool IsRootVisibilitySynced(bool visible)
    {
        if (loanSharkRoot == null)
        {
            // With no root there is nothing to compare, so the state counts as synced and no
            // reapply is triggered.
            return true;
        }

        if (!_usesSelfAsRoot)
        {
            return loanSharkRoot.activeSelf == visible;
        }

        return AreSelfVisibilityComponentsSynced(visible);
    }

    private bool AreSelfVisibilityComponentsSynced(bool visible)
    {
        if (_selfRenderers != null)
        {
            for (int i = 0; i < _selfRenderers.Length; i++)
            {
                if (_selfRenderers[i] != null && _selfRenderers[i].enabled != visible)
                {
                    return false;
                }
            }
        }

        if (_selfColliders != null)
        {
            for (int i = 0; i < _selfColliders.Length; i++)
            {
                if (_selfColliders[i] != null && _selfColliders[i].enabled != visible)
                {
                    return false;
                }
            }
        }

        if (_selfLights != null)
        {
            for (int i = 0; i < _selfLights.Length; i++)
            {
                if (_selfLights[i] != null && _selfLights[i].enabled != visible)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void SetVisible(bool visible)
    {
        if (loanSharkRoot == null)
        {
            return;
        }

        if (!_usesSelfAsRoot)
        {
            loanSharkRoot.SetActive(visible);
            return;
        }

        if (_selfRenderers != null)
        {
            for (int i = 0; i < _selfRenderers.Length; i++)
            {
                if (_selfRenderers[i] != null)
                {
                    _selfRenderers[i].enabled = visible;
                }
            }
        }

        if (_selfColliders != null)
        {
            for (int i = 0; i < _selfColliders.Length; i++)
            {
                if (_selfColliders[i] != null)
                {
                    _selfColliders[i].enabled = visible;
                }
            }
        }

        if (_selfLights != null)
        {
            for (int i = 0; i < _selfLights.Length; i++)
            {
                if (_selfLights[i] != null)
                {
                    _selfLights[i].enabled = visible;
                }
            }
        }
    }

    private bool HasOwnedProperty()
    {
        if (propertiesStorage == null)
        {
            return false;
        }

        if (!ignoreDefaultOwnedProperties)
        {
            // When defaults are not ignored, the storage's own ownership check decides alone.
            return propertiesStorage.HasOwnedProperty();
        }

        List<PropertyDataSave> owned = propertiesStorage.GetOwnedProperties();
        for (int i = 0; i < owned.Count; i++)
        {
            PropertyDataSave data = owned[i];
            // Entries with no state or with isOwned false are skipped even though the storage
            // returned them.
            if (data == null || data.state == null || !data.state.isOwned)
            {
                continue;
            }

            FarmSettingsSO settings = propertiesStorage.GetSettings(data.propertyId);
            if (IsIgnoredProperty(data.propertyId, settings))
            {
                continue;
            }

            if (settings != null && settings.ownedByDefault)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    private bool HasOwnedInvestment()
    {
        if (HasOwnedInvestment(investmentsStorage))
        {
            return true;
        }

        // This scene-wide search runs on every refresh in which the cached storage has no
        // qualifying investment; the first storage that has one replaces the cached reference, so
        // later checks query it first.
        InvestmentsStorage[] allStorages = FindObjectsOfType<InvestmentsStorage>();
        for (int i = 0; i < allStorages.Length; i++)
        {
            InvestmentsStorage storage = allStorages[i];
            if (storage == null || storage == investmentsStorage)
            {
                continue;
            }

            if (HasOwnedInvestment(storage))
            {
                investmentsStorage = storage;
                return true;
            }
        }

        return false;
    }

    private bool HasOwnedInvestment(InvestmentsStorage storage)
    {
        if (storage == null)
        {
            return false;
        }

        List<InvestData> current = storage.DisplayCurrentInvestments();
        for (int i = 0; i < current.Count; i++)
        {
            // The first non-null investment that is not ignored unlocks the NPC; the debug log
            // below names its NPC and storage.
            if (current[i] == null || IsIgnoredInvestment(current[i]))
            {
                continue;
            }

            if (logDebugState)
            {
                string npcName = current[i].npc != null ? current[i].npc.npcName : "null";
                Debug.Log("[LoanSharkAppearanceController] Unlocking from investment npc=" + npcName + " storage=" + storage.name + " root=" + (loanSharkRoot != null ? loanSharkRoot.name : "null") + ".", this);
            }

            return true;
        }

        if (logDebugState)
        {
            Debug.Log("[" + nameof(LoanSharkAppearanceController) + "] No qualifying investments in storage=" + storage.name + " count=" + current.Count + ".", this);
        }

        return false;
    }

    private bool IsIgnoredProperty(string propertyId, FarmSettingsSO settings)
    {
        // The id is checked first, then default ownership and the settings' farmName; a property
        // with no settings at all is also treated as ignored.
        if (MatchesAny(propertyId, ignoredPropertyIds))
        {
            return true;
        }

        if (settings != null)
        {
            if (settings.ownedByDefault)
            {
                return true;
            }

            if (MatchesAny(settings.farmName, ignoredPropertyIds))
            {
                return true;
            }
        }

        // A saved owned property string is no longer enough on its own after
        // the properties system was auto-discover-only.
        return settings == null;
    }

    private bool IsIgnoredInvestment(InvestData investment)
    {
        if (investment == null)
        {
            return true;
        }

        // Starter investments are ignored only while the flag is enabled; by default they unlock
        // the NPC.
        if (ignoreStarterInvestments && investment.IsStarterInvestment)
        {
            return true;
        }

        string npcName = investment.npc != null ? investment.npc.npcName : null;
        return MatchesAny(npcName, ignoredInvestmentNpcNames);
    }

    private bool MatchesAny(string value, string[] ignoredValues)
    {
        // A null or blank value never matches, so an investment with no NPC is never ignored by
        // name.
        if (string.IsNullOrWhiteSpace(value) || ignoredValues == null)
        {
            return false;
        }

        for (int i = 0; i < ignoredValues.Length; i++)
        {
            if (string.Equals(value, ignoredValues[i], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
