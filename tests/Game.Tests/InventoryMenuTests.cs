/*
 * Covers two behaviours of the inventory canvas. The first test gives a menu component three
 * sections and three tabs. It expects one section to be shown at a time, the shared Information
 * and Cash Profile panels to be hidden only on the investment tab, and closing to return to the
 * first tab with the panels back. The second test puts a selection handler over a two-slot
 * display. While the inventory is open, a cleared selection must return to the last slot that can
 * still be used; once it is closed, nothing is forced.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.InventoryEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The inventory canvas: its category tabs and the slot selection kept while it is open.</summary>
    public class InventoryMenuTests : GameTest
    {
        /// <summary>
        /// Creates a named child under the parent and returns the added component, so the tests can
        /// find objects by name and nesting.
        /// </summary>
        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        [Fact]
        public void CategoryTabsShowOneSectionAndHideTheSharedPanelsOnTheInvestmentTab()
        {
            MenuCategories menu = null;
            List<CanvasGroup> sections = null;
            List<Button> tabs = null;
            GameObject information = null, cash = null;
            Engine.Build(() =>
            {
                var canvas = new GameObject("InventoryCanvas");
                information = Child<RectTransform>(canvas, "Information").gameObject;
                // Neither panel is passed to the menu component, so the test relies on their names
                // and on Cash Profile sitting under Header for them to be found.
                cash = Child<RectTransform>(Child<RectTransform>(canvas, "Header").gameObject, "Cash Profile").gameObject;
                var content = Child<RectTransform>(canvas, "Content").gameObject;
                menu = content.AddComponent<MenuCategories>();
                sections = new[] { "Items", "Status", "Investments" }.Select(n => Child<CanvasGroup>(content, n)).ToList();
                tabs = new[] { "ItemsTab", "StatusTab", "InvestmentsTab" }.Select(n => Child<Button>(content, n)).ToList();
                Engine.SetField(menu, "menuSection", sections);
                Engine.SetField(menu, "categoryButtons", tabs);
                // Index 2 is the Investments section, the tab that hides the shared panels.
                Engine.SetField(menu, "investmentInventoryIndex", 2);
            });
            Engine.RunFrames(2);
            // A section counts as shown only when it is fully opaque, interactable and blocks
            // raycasts all at once.
            bool[] Shown() => sections.Select(s => s.alpha == 1f && s.interactable && s.blocksRaycasts).ToArray();

            // After startup only the first section is shown.
            Assert.Equal(new[] { true, false, false }, Shown());
            Engine.Click(tabs[1].gameObject);
            Assert.Equal(new[] { false, true, false }, Shown());
            Assert.True(information.activeSelf && cash.activeSelf);

            Engine.Click(tabs[2].gameObject);
            Assert.Equal(new[] { false, false, true }, Shown());
            Assert.False(information.activeSelf || cash.activeSelf);

            // Closing resets the view to the first tab and brings back the panels the investment
            // tab hid.
            menu.CloseInventory();
            Assert.Equal(new[] { true, false, false }, Shown());
            Assert.True(information.activeSelf && cash.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WhileTheInventoryIsOpenALostSelectionReturnsToTheLastLiveSlot()
        {
            InventoryInputManager input = null;
            InventorySelectionHandler handler = null;
            InventorySlot first = null, second = null;
            Engine.Build(() =>
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
                var canvas = new GameObject("InventoryCanvas");
                var display = Child<InventoryDisplay>(canvas, "MainDisplay");
                first = Child<InventorySlot>(display.gameObject, "Slot0");
                second = Child<InventorySlot>(display.gameObject, "Slot1");
                input = canvas.AddComponent<InventoryInputManager>();
                input.TargetInventoryDisplay = display;
                handler = canvas.AddComponent<InventorySelectionHandler>();
            });
            // One step before reading the current event system, so it is in place for the lookups
            // below.
            Engine.Step();
            var events = EventSystem.current;

            input.OpenInventory();
            Engine.Step();
            // Opening the inventory is expected to select the first slot and report it as the
            // current item.
            Assert.Same(first, handler.CurrentItemSelected);

            events.SetSelectedGameObject(second.gameObject);
            // A step is needed between selecting and clearing so the handler records the second
            // slot as the last one.
            Engine.Step();
            events.SetSelectedGameObject(null);
            Engine.Step();
            Assert.Same(second.gameObject, events.currentSelectedGameObject);

            // A slot that went dead is not restored: the display picks its own.
            second.interactable = false;
            // The second slot can no longer be used, so it is not restored; the first slot is
            // selected instead.
            events.SetSelectedGameObject(null);
            Engine.Step();
            Assert.Same(first.gameObject, events.currentSelectedGameObject);
            Assert.Same(first, handler.CurrentItemSelected);

            // A selection outside the slots is left alone, and nothing is forced once the inventory is closed.
            var close = Child<Button>(input.gameObject, "Close");
            events.SetSelectedGameObject(close.gameObject);
            Engine.Step();
            Assert.Same(close.gameObject, events.currentSelectedGameObject);
            input.CloseInventory();
            events.SetSelectedGameObject(null);
            Engine.Step();
            Assert.Null(events.currentSelectedGameObject);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
