/*
 * Checks the panels that show the player's weapon, shoes, armour and investments. The first test
 * builds a weapon bag, a shoe bag, a status section and two detail panels. It expects empty
 * defaults with nothing owned, then the values of the first-slot weapon and of the highest-level
 * shoes, then the plain pair after a use request. Events for another player must redraw nothing.
 * The second test expects the armour panel to show the armour index in its quantity label and the
 * investment panel to show the projected return there instead of the stack count.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The inventory canvas panels that show the weapon, shoes, armour and investments of the player.</summary>
    public class InventoryPanelsTests : GameTest
    {
        private static Text Label(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<Text>();
        }

        /// <summary>
        /// A small 4×4 sprite, so the icon checks can compare sprite references.
        /// </summary>
        private static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);

        /// <summary>
        /// Persistent is turned off, so each bag starts from the content array set here.
        /// </summary>
        private static Inventory Bag(string name, int slots)
        {
            var bag = new GameObject(name).AddComponent<Inventory>();
            bag.Content = new InventoryItem[slots];
            bag.Persistent = false;
            return bag;
        }

        /// <summary>
        /// Sends an inventory event with quantity 1 and index 0, by default for Player1; the panels
        /// are expected to react only to their own player.
        /// </summary>
        private static void Raise(MMInventoryEventType type, string inventory, InventoryItem item, string player = "Player1")
        {
            MMInventoryEvent.Trigger(type, null, inventory, item, 1, 0, player);
        }

        [Fact]
        public void StatusAndDetailPanelsFollowTheFirstWeaponAndTheBestShoesOfTheirPlayer()
        {
            var blade = Engine.CreateAsset<WeaponInventory>(i => { i.ItemID = "Blade"; i.ItemName = "Peinilla"; i.strength = 7.5f; i.attackSpeedMultiplier = 1.25f; i.Icon = NewSprite(); });
            var plain = Engine.CreateAsset<ShoeInventory>(i => { i.ItemID = "Plain"; i.ItemName = "Alpargatas"; i.shoeLevel = 1; i.runSpeed = 12f; });
            // The second description line carries the rarity; the shoe panel is expected to show
            // "Rara" from it.
            var fast = Engine.CreateAsset<ShoeInventory>(i => { i.ItemID = "Fast"; i.ItemName = "Botas"; i.shoeLevel = 2; i.runSpeed = 15.5f; i.Description = "Ligeras\nRareza: Rara"; });
            Inventory weapons = null, shoes = null;
            GameObject status = null, weaponPanel = null, shoePanel = null;
            RectTransform weaponSection = null;
            Sprite defaultIcon = NewSprite();
            Engine.Build(() =>
            {
                weapons = Bag("KoalaWeaponInventory", 1);
                shoes = Bag("KoalaKeyInventory", 3);
                status = new GameObject("Status");
                var section = status.AddComponent<StatusSectionController>();
                weaponSection = new GameObject("WeaponSection").AddComponent<RectTransform>();
                // The section starts collapsed and inactive, so the asserts can show the
                // controller turns it on and gives it a size.
                weaponSection.sizeDelta = Vector2.zero;
                weaponSection.gameObject.SetActive(false);
                Engine.SetField(section, "WeaponSectionContainer", weaponSection.gameObject);
                Engine.SetField(section, "WeaponStrengthText", Label(status, "Strength"));
                Engine.SetField(section, "WeaponAttackSpeedText", Label(status, "AttackSpeed"));
                Engine.SetField(section, "WeaponIcon", status.AddComponent<Image>());
                Engine.SetField(section, "ShoesTitle", Label(status, "ShoesTitle"));
                Engine.SetField(section, "ShoesSpeedText", Label(status, "ShoesSpeed"));
                Engine.SetField(section, "ShoesIcon", Label(status, "ShoesIconHolder").gameObject.AddComponent<Image>());
                Engine.SetField(section, "ShoesDefaultIcon", defaultIcon);

                weaponPanel = new GameObject("WeaponDetails");
                var weaponDetails = weaponPanel.AddComponent<InventoryDetailsWeaponExtended>();
                Engine.SetField(weaponDetails, "Title", Label(weaponPanel, "Title"));
                Engine.SetField(weaponDetails, "attackText", Label(weaponPanel, "Attack"));

                shoePanel = new GameObject("ShoeDetails");
                shoePanel.AddComponent<CanvasGroup>();
                var shoeDetails = shoePanel.AddComponent<InventoryDetailsShoeExtended>();
                shoeDetails.TargetInventoryName = "KoalaKeyInventory";
                shoeDetails.Title = Label(shoePanel, "Title");
                shoeDetails.Quantity = Label(shoePanel, "Level");
                shoeDetails.Rarity = Label(shoePanel, "Rarity");
                Engine.SetField(shoeDetails, "runSpeedText", Label(shoePanel, "RunSpeed"));
            });
            Engine.RunFrames(2);
            // Reads the text of the child label with that name under a panel.
            string Text(GameObject panel, string name) => panel.transform.Find(name).GetComponent<Text>().text;

            // Nothing owned: the sections are shown (a collapsed one gets its size), empty, with the default shoe icon.
            Assert.True(weaponSection.gameObject.activeSelf);
            // The collapsed section is expected to get a size of 400 × 200.
            Assert.Equal(new Vector2(400f, 200f), weaponSection.rect.size);
            Assert.Equal("", Text(status, "Strength"));
            // With no weapon, the weapon icon image is turned off and the shoe icon falls back to
            // the default sprite.
            Assert.False(status.GetComponent<Image>().enabled);
            Assert.Same(defaultIcon, status.transform.Find("ShoesIconHolder").GetComponent<Image>().sprite);
            // The shoe detail panel stays hidden (alpha 0) while no shoes are owned.
            Assert.Equal(0f, shoePanel.GetComponent<CanvasGroup>().alpha);

            weapons.AddItem(blade, 1);
            shoes.AddItem(plain, 1);
            shoes.AddItem(fast, 1);
            // The asserts are made after 0.3 s of run time, not after a single frame.
            Engine.RunSeconds(0.3f);
            Assert.Equal(("7.5", "1.25"), (Text(status, "Strength"), Text(status, "AttackSpeed")));
            Assert.True(status.GetComponent<Image>().enabled);
            Assert.Equal(("Peinilla", "7.5"), (Text(weaponPanel, "Title"), Text(weaponPanel, "Attack")));
            // The level 2 pair wins over the level 1 pair, so the title is Botas with speed 15.5.
            // In the shoe panel the level goes in the quantity label as "2", and the rarity comes
            // from the description.
            Assert.Equal(("Botas", "15.5"), (Text(status, "ShoesTitle"), Text(status, "ShoesSpeed")));
            Assert.Equal(("Botas", "2", "Rara", "15.5"), (Text(shoePanel, "Title"), Text(shoePanel, "Level"), Text(shoePanel, "Rarity"), Text(shoePanel, "RunSpeed")));
            Assert.Equal(1f, shoePanel.GetComponent<CanvasGroup>().alpha);

            // Asking to use the plain pair shows it; another player's changes redraw nothing.
            Raise(MMInventoryEventType.UseRequest, "KoalaKeyInventory", shoes.Content[0]);
            Engine.Step();
            Assert.Equal(("Alpargatas", "12"), (Text(status, "ShoesTitle"), Text(status, "ShoesSpeed")));
            Assert.Equal(("Alpargatas", "1"), (Text(shoePanel, "Title"), Text(shoePanel, "Level")));
            // Emptying the slot directly raises no event; the Player2 event leaves the old 7.5,
            // and only the Player1 event clears both the strength and the attack labels.
            weapons.Content[0] = null;
            Raise(MMInventoryEventType.ContentChanged, "KoalaWeaponInventory", null, "Player2");
            Assert.Equal("7.5", Text(status, "Strength"));
            Raise(MMInventoryEventType.ContentChanged, "KoalaWeaponInventory", null);
            Assert.Equal(("", ""), (Text(status, "Strength"), Text(weaponPanel, "Attack")));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ArmourAndInvestmentPanelsShowTheArmourIndexAndTheProjectedReturn()
        {
            // The armour panel is expected to show the armour index 3 as its quantity, the first
            // description line as the description, and the text after the rarity label as the
            // rarity.
            var vest = Engine.CreateAsset<ArmorItemExtended>(i => { i.ItemID = "Vest"; i.ItemName = "Chaleco"; i.ArmorIndex = 3; i.Description = "Firme\nRareza: Épica"; });
            var data = new InvestData { investMoney = 1000, dailyEarned = 120, expectedDailyEarned = 120 };
            var shop = Engine.CreateAsset<InvestmentItem>(i => { i.ItemID = "Shop"; i.ItemName = "Tienda"; i.investData = data; });
            InventoryDetails armor = null, investment = null;
            Engine.Build(() =>
            {
                Bag("ArmorInventory", 1).AddItem(vest, 1);
                Bag("InvestmentInventory", 1).AddItem(shop, 1);
                armor = new GameObject("ArmorDetails").AddComponent<InventoryDetailsArmorExtended>();
                armor.TargetInventoryName = "ArmorInventory";
                investment = new GameObject("InvestmentDetails").AddComponent<InventoryDetailsInvestmentExtended>();
                investment.TargetInventoryName = "InvestmentInventory";
                foreach (var panel in new[] { armor, investment })
                {
                    // Panels are kept visible so their labels can be read whatever the slot state.
                    panel.HideOnEmptySlot = false;
                    panel.Title = Label(panel.gameObject, "Title");
                    panel.Description = Label(panel.gameObject, "Description");
                    panel.Quantity = Label(panel.gameObject, "Quantity");
                    panel.Rarity = Label(panel.gameObject, "Rarity");
                }
            });
            Engine.Step();

            // A select event for slot 0 of each bag fills in its panel.
            Raise(MMInventoryEventType.Select, "ArmorInventory", Inventory.FindInventory("ArmorInventory", "Player1").Content[0]);
            Raise(MMInventoryEventType.Select, "InvestmentInventory", Inventory.FindInventory("InvestmentInventory", "Player1").Content[0]);
            Engine.Step();
            Assert.Equal(("Chaleco", "Firme", "3", "Épica"), (armor.Title.text, armor.Description.text, armor.Quantity.text, armor.Rarity.text));
            Assert.Equal("Tienda", investment.Title.text);
            Assert.Equal(data.GetProjectedReturnEstimate().ToString(), investment.Quantity.text);
            // The estimate must differ from the stack count of 1, so this shows the label is not
            // holding the item quantity.
            Assert.NotEqual("1", investment.Quantity.text);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
