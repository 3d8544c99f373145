/*
 * Finds the minimap view and the interest-point handler on this object or, failing that, among its
 * children, inactive ones included. In Awake it hands the handler its settings asset; a missing
 * handler only logs a warning.
 */
using UnityEngine;

public class MinimapUIController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private MinimapInterestSettingsSO interestPointSettings;

    private MinimapUIView _minimapView;
    private MinimapInterestHandler _minimapInterestHandler;

    public MinimapUIView MinimapView => _minimapView;
    public MinimapInterestHandler MinimapInterestHandler => _minimapInterestHandler;

    void Awake()
    {
        ResolveReferences();

        if (_minimapInterestHandler != null)
        {
            _minimapInterestHandler.Initialize(interestPointSettings);
        }
        else
        {
            Debug.LogWarning("MinimapUIController on " + name + " is missing MinimapInterestHandler.", this);
        }
    }

    private void ResolveReferences()
    {
        // References that are already set are kept, so a repeated call does not search again.
        if (_minimapView == null)
        {
            _minimapView = GetComponent<MinimapUIView>();

            if (_minimapView == null)
            {
                // The true argument lets an inactive child be found.
                _minimapView = GetComponentInChildren<MinimapUIView>(true);
            }
        }

        if (_minimapInterestHandler == null)
        {
            _minimapInterestHandler = GetComponent<MinimapInterestHandler>();

            if (_minimapInterestHandler == null)
            {
                _minimapInterestHandler = GetComponentInChildren<MinimapInterestHandler>(true);
            }
        }
    }
}
