/*
 * Drives the main menu's Mod List in the running game: the menu button and the window it opens,
 * the list's cells with their selection and trigger events, dragging the window, and the unit
 * creator's use of HelpLibrary unit bases. Each test starts by loading a scene. Several tests
 * destroy the window they open, so that window does not turn up in a later test's search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using QuasaVex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    [Collection("Game")]
    public class ModListTests
    {
        /// <summary>
        /// The fixture is kept for its captured game log, which is read when checking which
        /// handlers ran.
        /// </summary>
        private readonly GameFixture game;
        public ModListTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// OpenModList loads a fresh main menu, clicks its Mod List button and returns the window
        /// found by the name List; Find only sees active objects.
        /// </summary>
        private static GameObject OpenModList()
        {
            SceneManager.LoadScene("MainMenu");
            GameObject.Find("Mod List").GetComponent<Button>().onClick.Invoke();
            return GameObject.Find("List");
        }

        private static GameObject Item(JalveviaListUI list, int index) => list.listBody.GetChild(index).gameObject;

        /// <summary>
        /// Click raises a pointer click through the event system, the same route a real click
        /// takes.
        /// </summary>
        private static void Click(GameObject target) => ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerClickHandler);

        [Fact]
        public void Each_menu_load_adds_one_Mod_List_button_whose_click_opens_one_list_window()
        {
            // After two loads, the reloaded menu must still list exactly Play, Mod List and Quit,
            // in that order.
            for (int load = 0; load < 2; load++) SceneManager.LoadScene("MainMenu");
            Transform buttons = GameObject.Find("Quit").transform.parent;
            Assert.Equal(new[] { "Play", "Mod List", "Quit" }, Enumerable.Range(0, buttons.childCount).Select(i => buttons.GetChild(i).name));
            GameObject modList = buttons.GetChild(1).gameObject;
            var text = modList.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            Assert.Equal(("Mod List", Color.blue, "Mod List"), (text.text, text.color, text.GetComponent<LocalizeText>().LocaleID));

            // Equal counts of the Quit pressed log line before and after the click show that the
            // Mod List button does not run the quit action.
            int quits = game.Log.Count(line => line.Contains("Quit pressed"));
            modList.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(quits, game.Log.Count(line => line.Contains("Quit pressed")));

            GameObject canvas = GameObject.Find("Canvas"), window = GameObject.Find("List");
            Assert.Same(canvas.transform, window.transform.parent);
            Assert.NotNull(window.GetComponent<JalveviaListUI>());
            Assert.Same(window.GetComponent<RectTransform>(), window.GetComponent<ItemBox>().dragTarget);
            Assert.Equal(RenderMode.WorldSpace, canvas.GetComponent<Canvas>().renderMode);
            Assert.Same(Camera.main, canvas.GetComponent<Canvas>().worldCamera);
            // A second click must leave a single List under the canvas rather than open another.
            modList.GetComponent<Button>().onClick.Invoke();
            Assert.Single(Enumerable.Range(0, canvas.transform.childCount).Select(canvas.transform.GetChild), t => t.name == "List");
            Object.Destroy(window);
        }

        [Fact]
        public void Added_cells_are_listed_the_first_is_selected_on_start_a_click_selects_and_a_click_on_the_selected_triggers()
        {
            JalveviaListUI list = OpenModList().GetComponent<JalveviaListUI>();
            string trigger = "ModListTest_" + Guid.NewGuid().ToString("N");
            list.AddCell("Alpha", "about alpha", trigger + "_A");
            list.AddCell("Beta", "about beta", trigger + "_B");
            list.AddCell("Delta", "", trigger + "_D");
            // One frame lets the list run its start-up step, which selects the first cell.
            PlayerLoop.Frame();

            GameObject alpha = Item(list, 0), beta = Item(list, 1);
            Assert.Equal(3, list.listBody.childCount);
            Assert.Equal(("Alpha", "Beta"), (alpha.GetComponentInChildren<TextMeshProUGUI>().text, beta.GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.Equal(("Alpha", "Beta"), (alpha.GetComponent<ItemScript>().data.title, beta.GetComponent<ItemScript>().data.title));
            // Alpha sits 35 units above Beta, and Beta is at unit scale.
            Assert.Equal((35f, Vector3.one), (alpha.transform.localPosition.y - beta.transform.localPosition.y, beta.transform.localScale));
            Assert.Same(alpha.transform, list.itemSelector.parent);
            Assert.Equal("about alpha", list.infoText.text);

            var raised = new List<(string, object[])>();
            Action<string, object[]> listen = (name, args) => raised.Add((name, args));
            // Listening on BoltHook.Raised records each named trigger; finally unsubscribes so
            // later tests are not recorded.
            BoltHook.Raised += listen;
            try
            {
                // The first click on Beta only selects it. The second, on the selected cell,
                // raises its trigger with the cell's data as the first argument.
                Click(beta);
                Assert.Equal(("about beta", beta.transform), (list.infoText.text, list.itemSelector.parent));
                Assert.Empty(raised);
                Click(beta);
                var (name, args) = Assert.Single(raised);
                Assert.Equal(trigger + "_B", name);
                Assert.Same(beta.GetComponent<ItemScript>().data, args[0]);
            }
            finally { BoltHook.Raised -= listen; }
            // Delta's description is empty, so selecting it moves the selector but leaves Beta's
            // text showing.
            Click(Item(list, 2));
            Assert.Equal(("about beta", Item(list, 2).transform), (list.infoText.text, list.itemSelector.parent));
        }

        [Fact]
        public void A_window_with_no_cells_starts_with_nothing_selected_and_dragging_moves_it_by_the_delta()
        {
            GameObject window = OpenModList();
            var list = window.GetComponent<JalveviaListUI>();
            // Stale text set before the first frame must be cleared to empty when there are no
            // cells.
            list.infoText.text = "stale";
            PlayerLoop.Frame();
            Assert.Equal(("", window.transform), (list.infoText.text, list.itemSelector.parent));
            var rect = window.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(10f, 20f);
            // A drag delta of (3, -4) moves (10, 20) to (13, 16).
            ExecuteEvents.Execute(window, new PointerEventData { delta = new Vector2(3f, -4f) }, ExecuteEvents.dragHandler);
            Assert.Equal(new Vector2(13f, 16f), rect.anchoredPosition);
            Object.Destroy(window);
        }

        [Fact]
        public void Unit_creator_load_appends_HelpLibrary_bases_with_a_Unit_and_skips_one_without()
        {
            string id = Guid.NewGuid().ToString("N");
            var blueprint = ScriptableObject.CreateInstance<UnitBlueprint>();
            blueprint.Entity.SpriteIcon = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), Vector2.zero);
            // Only the base carrying a Unit with a blueprint is expected in the editor; the bare
            // one has no Unit.
            var bare = new GameObject("ModListBare_" + id).MarkAsset();
            var withUnit = new GameObject("ModListBase_" + id).MarkAsset();
            withUnit.AddComponent<Unit>().unitBlueprint = blueprint;
            HelpLibrary.UnitBases.Add(bare);
            HelpLibrary.UnitBases.Add(withUnit);
            try
            {
                SceneManager.LoadScene("UnitCreator_GamepadUI");
                var bases = Object.FindObjectOfType<UnitEditorManager>().UnitBases;
                var added = Assert.Single(bases, b => b.BaseDisplayName == withUnit.name);
                // The new base takes its blueprint, that blueprint's icon and no restrictions.
                Assert.Equal((blueprint, blueprint.Entity.SpriteIcon, CharacterItem.UnitBaseRestrictions.None), (added.UnitBaseBlueprint, added.BaseIcon, added.UnitBaseRestriction));
                Assert.DoesNotContain(bases, b => b.BaseDisplayName == bare.name);
                // The game's own humanoid base must remain alongside the added one.
                Assert.Contains(bases, b => b.BaseDisplayName == "Humanoid_0 UnitBases_VB");
            }
            finally { HelpLibrary.UnitBases.Remove(bare); HelpLibrary.UnitBases.Remove(withUnit); }
        }
    }
}
