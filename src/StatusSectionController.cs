/*
 * Fills a status panel with the player's weapon and shoes, read from two named inventories of one
 * player. A refresh runs at Start and then on inventory events for that player: picks, content
 * changes and loads redraw the section whose inventory changed, and a use request shows the used
 * item directly. The weapon shown is the first weapon in its inventory, the shoes are the
 * highest-level pair. Both sections are forced active and given a fallback size on Awake, on
 * enable and before each refresh, and missing items fall back to blank text and default icons.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

public class StatusSectionController : MonoBehaviour, MMEventListener<MMInventoryEvent>
{
    [Header("Inventory")]
    [SerializeField] private string PlayerID = "Player1";
    [SerializeField] private string WeaponInventoryName = "KoalaWeaponInventory";
    [SerializeField] private string ShoesInventoryName = "KoalaKeyInventory";

    [Header("Weapon Section")]
    [SerializeField] private GameObject WeaponSectionContainer;
    [SerializeField] private Image WeaponBoardImage;
    [SerializeField] private Sprite WeaponDefaultIcon;
    [SerializeField] private Image WeaponIcon;
    [SerializeField] private Text WeaponTitle;
    [SerializeField] private Text WeaponShortDescription;
    [SerializeField] private Text WeaponDescription;
    [SerializeField] private Text WeaponQuantityText;
    [SerializeField] private Text WeaponStrengthText;
    [SerializeField] private Text WeaponAttackSpeedText;
    /// <summary>
    /// Applied only when the container's rect has collapsed to near zero, see EnsureRectSize.
    /// </summary>
    [SerializeField] private Vector2 WeaponSectionSize = new Vector2(400f, 200f);

    [Header("Shoes Section")]
    [SerializeField] private GameObject ShoesSectionContainer;
    [SerializeField] private Image ShoesBoardImage;
    [SerializeField] private Sprite ShoesDefaultIcon;
    [SerializeField] private Image ShoesIcon;
    [SerializeField] private Text ShoesTitle;
    [SerializeField] private Text ShoesSpeedText;
    [SerializeField] private Vector2 ShoesSectionSize = new Vector2(400f, 200f);

    private void Awake()
    {
        EnsureSectionsVisible();
    }

    private void OnEnable()
    {
        EventRegister.MMEventStartListening<MMInventoryEvent>(this);
        EnsureSectionsVisible();
    }

    private void Start()
    {
        RefreshAll();
    }

    private void OnDisable()
    {
        EventRegister.MMEventStopListening<MMInventoryEvent>(this);
    }

    public void OnMMEvent(MMInventoryEvent inventoryEvent)
    {
        if (inventoryEvent.PlayerID != PlayerID)
        {
            return;
        }

        switch (inventoryEvent.InventoryEventType)
        {
            case MMInventoryEventType.Pick:
            case MMInventoryEventType.ContentChanged:
            case MMInventoryEventType.InventoryLoaded:
                RefreshByInventoryName(inventoryEvent.TargetInventoryName);
                break;
            case MMInventoryEventType.UseRequest:
                // The used item is shown even if it is not the first weapon or the best shoes; the
                // next content refresh recomputes from the inventory.
                RefreshUsedItem(inventoryEvent.EventItem);
                break;
        }
    }

    public void RefreshAll()
    {
        EnsureSectionsVisible();
        DisplayWeapon(FindCurrentWeapon());
        DisplayShoes(FindBestOwnedShoes());
    }

    private void RefreshByInventoryName(string targetInventoryName)
    {
        // An event with no target name redraws both sections.
        if (string.IsNullOrEmpty(targetInventoryName))
        {
            RefreshAll();
            return;
        }

        EnsureSectionsVisible();

        // A name matching neither inventory causes no redraw, though the sections are still forced
        // visible.
        if (targetInventoryName == WeaponInventoryName)
        {
            DisplayWeapon(FindCurrentWeapon());
        }
        else if (targetInventoryName == ShoesInventoryName)
        {
            DisplayShoes(FindBestOwnedShoes());
        }
    }

    private void RefreshUsedItem(InventoryItem item)
    {
        WeaponInventory weapon = item as WeaponInventory;
        if (weapon != null)
        {
            DisplayWeapon(weapon);
            return;
        }

        ShoeInventory shoes = item as ShoeInventory;
        if (shoes != null)
        {
            DisplayShoes(shoes);
        }
    }

    private void EnsureSectionsVisible()
    {
        if (WeaponSectionContainer != null)
        {
            WeaponSectionContainer.SetActive(true);
            EnsureRectSize(WeaponSectionContainer.transform as RectTransform, WeaponSectionSize);
        }

        if (ShoesSectionContainer != null)
        {
            ShoesSectionContainer.SetActive(true);
            EnsureRectSize(ShoesSectionContainer.transform as RectTransform, ShoesSectionSize);
        }

        if (WeaponBoardImage != null)
        {
            WeaponBoardImage.enabled = true;
        }

        if (ShoesBoardImage != null)
        {
            ShoesBoardImage.enabled = true;
        }
    }

    private static void EnsureRectSize(RectTransform rectTransform, Vector2 size)
    {
        if (rectTransform == null)
        {
            return;
        }

        // Width or height at or below 0.01 counts as collapsed: a 0 by 0 rect with the default
        // settings becomes 400 by 200, while a rect that already has a size is left alone.
        if (rectTransform.rect.width <= 0.01f || rectTransform.rect.height <= 0.01f)
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }

    private void DisplayWeapon(WeaponInventory weapon)
    {
        if (weapon == null)
        {
            SetText(WeaponTitle, string.Empty);
            SetText(WeaponShortDescription, string.Empty);
            SetText(WeaponDescription, string.Empty);
            SetText(WeaponQuantityText, string.Empty);
            SetText(WeaponStrengthText, string.Empty);
            SetText(WeaponAttackSpeedText, string.Empty);
            SetIcon(WeaponIcon, WeaponDefaultIcon);
            return;
        }

        // The strength text is formatted once and written to both the quantity and the strength
        // labels.
        string strengthText = FormatStat(weapon.strength);
        SetText(WeaponTitle, weapon.ItemName);
        SetText(WeaponShortDescription, weapon.ShortDescription);
        SetText(WeaponDescription, weapon.Description);
        SetText(WeaponQuantityText, strengthText);
        SetText(WeaponStrengthText, strengthText);
        SetText(WeaponAttackSpeedText, FormatStat(weapon.attackSpeedMultiplier));
        SetIcon(WeaponIcon, weapon.Icon);
    }

    private void DisplayShoes(ShoeInventory shoes)
    {
        if (shoes == null)
        {
            SetText(ShoesTitle, string.Empty);
            SetText(ShoesSpeedText, string.Empty);
            SetIcon(ShoesIcon, ShoesDefaultIcon);
            return;
        }

        SetText(ShoesTitle, shoes.ItemName);
        SetText(ShoesSpeedText, FormatStat(shoes.runSpeed));
        SetIcon(ShoesIcon, shoes.Icon != null ? shoes.Icon : ShoesDefaultIcon);
    }

    private WeaponInventory FindCurrentWeapon()
    {
        Inventory weaponInventory = Inventory.FindInventory(WeaponInventoryName, PlayerID);
        if (weaponInventory == null || weaponInventory.Content == null)
        {
            return null;
        }

        // Scans slots in order and returns the first that is a WeaponInventory; empty slots and
        // other item types are skipped.
        for (int i = 0; i < weaponInventory.Content.Length; i++)
        {
            WeaponInventory weapon = weaponInventory.Content[i] as WeaponInventory;
            if (weapon != null)
            {
                return weapon;
            }
        }

        return null;
    }

    private ShoeInventory FindBestOwnedShoes()
    {
        Inventory shoesInventory = Inventory.FindInventory(ShoesInventoryName, PlayerID);
        if (shoesInventory == null || shoesInventory.Content == null)
        {
            return null;
        }

        ShoeInventory bestShoes = null;
        for (int i = 0; i < shoesInventory.Content.Length; i++)
        {
            ShoeInventory shoes = shoesInventory.Content[i] as ShoeInventory;
            if (shoes == null)
            {
                continue;
            }

            // Strict greater-than keeps the earlier slot on a tie: levels 2, 3, 3 in slots 0 to 2
            // pick slot 1.
            if (bestShoes == null || shoes.shoeLevel > bestShoes.shoeLevel)
            {
                bestShoes = shoes;
            }
        }

        return bestShoes;
    }

    private static void SetText(Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    private static void SetIcon(Image image, Sprite sprite)
    {
        if (image == null)
        {
            return;
        }

        image.sprite = sprite;
        // An Image with no sprite is disabled instead of being drawn as a plain rectangle.
        image.enabled = sprite != null;
    }

    private static string FormatStat(float value)
    {
        // Up to two decimals with no trailing zeros, using the current culture's decimal
        // separator: 2.5 gives "2.5", 3 gives "3", 1.25 gives "1.25".
        return value.ToString("0.##");
    }
}
