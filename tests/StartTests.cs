/*
 * Checks the state each plug-in's start leaves in the shared game fixture before any test runs.
 * For MileRix these are the Main component, the fifteen-category SLMALoader.SDic catalogue, the
 * text files written under the work directory and a UnitEditDispatcher on every catalogued prefab.
 * For QuasaVex they are its Harmony patches, one loader of each SSLoader type, its log lines, and
 * a database initialisation that merges HelpLibrary.Units.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using QuasaVex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // Each plug-in's start, as the chainloader runs it on the game stand-in.
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void MileRix_start_catalogues_the_game_and_puts_dispatchers_on_its_prefabs()
        {
            Assert.NotNull(GameObject.Find("MileRix").GetComponent<MileRix.Main>());

            var sdic = SLMALoader.SDic;
            // Fifteen categories in all; the checks below sample one entry each from nine of them.
            Assert.Equal(15, sdic.Count);
            Assert.Contains("Club", sdic["weapons"].Keys);
            Assert.Contains("Tribal_Helmet", sdic["clothes"].Keys);
            Assert.Contains("Dodge", sdic["moves"].Keys);
            Assert.Contains("Arrow", sdic["projectiles"].Keys);
            Assert.Contains("Humanoid", sdic["bases"].Keys);
            Assert.IsType<UnitBlueprint>(sdic["blueprints"]["UNIT_TRIBAL_CLUB"]);
            Assert.Contains("Tribal", sdic["factions"].Keys);
            Assert.Contains("CAMPAIGN_TRIBAL", sdic["campaigns"].Keys);
            Assert.Contains("Poison", sdic["damageovertimeeffects"].Keys);

            string folder = Path.Combine(game.WorkDir, "史莱姆的粘液");
            // Each written list puts a name with its id on the next line, such as Club then 1001;
            // carriage returns are stripped so either line ending passes.
            Assert.Equal(23, Directory.GetFiles(folder).Length);
            Assert.Contains("Club\n1001", File.ReadAllText(Path.Combine(folder, "Weapons.txt")).Replace("\r", ""));
            Assert.Contains("Arrow\n77", File.ReadAllText(Path.Combine(folder, "Projectiles.txt")).Replace("\r", ""));
            Assert.Contains("Bow/Reload", File.ReadAllText(Path.Combine(folder, "Sounds.txt")));

            // Every prefab in these five object categories carries a dispatcher, which is what
            // routes the spawn callbacks tested in SpawnTests.
            foreach (string kind in new[] { "weapons", "clothes", "moves", "projectiles", "bases" })
                foreach (GameObject prefab in sdic[kind].Values)
                    Assert.NotNull(prefab.GetComponent<UnitEditDispatcher>());
        }

        [Fact]
        public void QuasaVex_start_patches_merges_keeps_its_loader_and_refreshes()
        {
            // Exactly one prefix on GetColors, registered under that Harmony id, and exactly one
            // postfix on InitializeDatabase.
            var prefix = Harmony.GetPatchInfo(AccessTools.Method(typeof(UnitPersonality), "GetColors")).Prefixes.Single();
            Assert.Equal("JalveviaSlimeLibrary", prefix.owner);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(LandfallUnitDatabase), "InitializeDatabase")).Postfixes);

            // InitPatch's loader runs the menu and the unit creator; Main's keeps the view.
            var loader = Assert.Single(Resources.FindObjectsOfTypeAll<global::SSLoader>());
            // The global and QuasaVex SSLoader are different types; each exists once, and both
            // share the name, the hide flags and the list UI.
            var kept = Assert.Single(Resources.FindObjectsOfTypeAll<QuasaVex.SSLoader>());
            Assert.Equal(("Loader", HideFlags.HideAndDontSave, "QuasaVexListUI"), (loader.name, loader.gameObject.hideFlags, loader.UI.name));
            Assert.Equal(("Loader", HideFlags.HideAndDontSave, "QuasaVexListUI"), (kept.name, kept.gameObject.hideFlags, kept.UI.name));
            Assert.True(game.Logged("Error: 8"));
            Assert.True(game.Logged("QuickRefresh(" + (WorkshopContentType)5 + ")"));

            // A blueprint added to HelpLibrary.Units shows up in the database's Units after
            // InitializeDatabase runs through the patched postfix.
            var unit = ScriptableObject.CreateInstance<UnitBlueprint>();
            unit.name = "MergedUnit";
            HelpLibrary.Units.Add(unit);
            LandfallUnitDatabase.GetDatabase().InitializeDatabase();
            Assert.Contains(unit, LandfallUnitDatabase.GetDatabase().Units);
            // Initialising again creates a second global loader; it is found by excluding the
            // first, unhooked from sceneLoaded and destroyed, so later tests still find just one
            // loader.
            var again = Resources.FindObjectsOfTypeAll<global::SSLoader>().Except(new[] { loader }).Single();
            SceneManager.sceneLoaded -= again.SceneLoaded;
            Object.Destroy(again.gameObject);
        }
    }
}
