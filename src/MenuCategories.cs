/*
 * Switches between menu sections from category buttons, showing one CanvasGroup at a time. Start
 * finds an InvestController if none is assigned, resolves the shared information and cash objects
 * by name, wires button i to section i and shows section 0. Showing a section also tells each
 * section's RealEstateSectionController whether it is visible. It hides the shared objects when
 * the investment section or a real estate section is shown, and toggles the investment display.
 * CloseInventory resets the menu to section 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MenuCategories : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private InvestController investController;
    [SerializeField] private GameObject informationObject;
    [SerializeField] private GameObject cashProfileObject;

    [Header("Category Buttons")]
    [SerializeField] private List<Button> categoryButtons;

    [Header("Menu Components")]
    [SerializeField] private List<CanvasGroup> menuSection;

    [Header("Settings")]
    [SerializeField] private int investmentInventoryIndex;

    void Start()
    {
        if (investController == null)
        {
            investController = FindObjectOfType<InvestController>();
        }

        ResolveSharedInventoryObjects();

        for (int i = 0; i < categoryButtons.Count; i++)
        {
            // A per-iteration copy is needed because the lambda would otherwise capture the shared
            // loop variable and see Count for every button, which ShowMenuSection ignores as out
            // of range.
            int index = i;
            categoryButtons[i].onClick.AddListener(() => OnCategoryButtonClick(index));
        }

        ShowMenuSection(0);
    }

    private void OnCategoryButtonClick(int index)
    {
        ShowMenuSection(index);
    }

    private void ShowMenuSection(int index)
    {
        // An out-of-range index changes nothing, so buttons beyond the number of sections do
        // nothing.
        if (index >= 0 && index < menuSection.Count)
        {
            bool showInvestment = (index == investmentInventoryIndex);
            bool showRealEstateMission = false;

            for (int i = 0; i < menuSection.Count; i++)
            {
                bool showThisSection = (i == index);
                // Sections are hidden through alpha, interactable and raycast blocking rather than
                // deactivation, so their objects stay active.
                menuSection[i].alpha = showThisSection ? 1 : 0; 
                menuSection[i].interactable = showThisSection;
                menuSection[i].blocksRaycasts = showThisSection;

                // The true argument also finds controllers on inactive children.
                RealEstateSectionController realEstateSection = menuSection[i].GetComponentInChildren<RealEstateSectionController>(true);
                if (showThisSection && realEstateSection != null)
                {
                    showRealEstateMission = true;
                }

                if (realEstateSection != null)
                {
                    realEstateSection.SetMenuSectionVisible(showThisSection);
                }
            }

            // The shared objects are visible only for ordinary sections; for example, with
            // investmentInventoryIndex 2, showing section 2 hides them.
            SetSharedInventoryObjectsVisible(!showInvestment && !showRealEstateMission);
            ShowInvestmentSection(showInvestment);
        }
    }

    private void ShowInvestmentSection(bool show)
    {
        if (investController != null)
        {
            investController.ShowInvestmentOnInventory(show);
        }
    }

    public void CloseInventory()
    {
        ShowMenuSection(0);
    }

    private void ResolveSharedInventoryObjects()
    {
        // The name search runs only when the reference was not assigned in the inspector.
        if (informationObject == null)
        {
            Transform infoTransform = FindInHierarchy(transform, "Information");
            if (infoTransform != null)
            {
                informationObject = infoTransform.gameObject;
            }
        }

        if (cashProfileObject == null)
        {
            // Both spellings of the name are accepted, with the unspaced one tried first.
            Transform cashTransform = FindInHierarchy(transform, "CashProfile") ??
                                      FindInHierarchy(transform, "Cash Profile");
            if (cashTransform != null)
            {
                cashProfileObject = cashTransform.gameObject;
            }
        }
    }

    private void SetSharedInventoryObjectsVisible(bool visible)
    {
        // Resolving again lets objects that were not found at Start be found later, while
        // references already found are kept.
        ResolveSharedInventoryObjects();

        if (informationObject != null)
        {
            informationObject.SetActive(visible);
        }

        if (cashProfileObject != null)
        {
            cashProfileObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Depth-first search that checks each child, then that child's subtree, before moving to the
    /// next sibling; the root itself is never matched.
    /// </summary>
    private static Transform FindChildRecursive(Transform root, string childName)
    {
        if (root == null || string.IsNullOrEmpty(childName))
        {
            return null;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }

            Transform foundInChild = FindChildRecursive(child, childName);
            if (foundInChild != null)
            {
                return foundInChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches the origin's subtree, then each ancestor's subtree outward, so the nearest
    /// enclosing match wins; the search stops at the top of this hierarchy and does not look at
    /// other root objects.
    /// </summary>
    private static Transform FindInHierarchy(Transform origin, string childName)
    {
        Transform current = origin;
        while (current != null)
        {
            Transform found = FindChildRecursive(current, childName);
            if (found != null)
            {
                return found;
            }

            current = current.parent;
        }

        return null;
    }

}
