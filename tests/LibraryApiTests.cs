/*
 * Exercises HelpLibrary against the running game: equipment colour picks by enemy tech level,
 * merging of other mods' unit databases, blueprint set-up, and the GameObject extensions that edit
 * weapons, projectiles, explosions, effects, colours, phrases and transforms. Tests that edit
 * catalog prefabs from SLMALoader.SDic work on clones. The two tests that swap static HelpLibrary
 * lists or settings restore them in finally blocks, since every test in the Game collection shares
 * one game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using QuasaVex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// xUnit gives every class in the Game collection one shared GameFixture and runs them one
    /// after another, so static game state carries over between tests.
    /// </summary>
    [Collection("Game")]
    public class LibraryApiTests
    {
        private static LandfallUnitDatabase Db => LandfallUnitDatabase.GetDatabase();
        private static GameObject Get(string kind, string name) => (GameObject)SLMALoader.SDic[kind][name];
        /// <summary>
        /// Get returns the shared catalog prefab; Clone gives an instance whose edits leave that
        /// prefab as it was.
        /// </summary>
        private static GameObject Clone(string kind, string name) => Object.Instantiate(Get(kind, name));

        public LibraryApiTests(GameFixture game) { }

        [Fact]
        public async Task GetColors_is_the_games_when_off_or_nothing_is_allowed_and_one_the_tech_level_allows_from_the_sliders_when_on()
        {
            var palette = Db.colorPalette.Colors;
            var patch = AccessTools.TypeByName("QuasaVex.Help_UnitPersonality");
            var prefix = AccessTools.Method(patch, "Prefix");
            // The four static sliders are found by reflection as showMeThe plus Money, Time, Tech
            // or Script; finally resets each to 0.25.
            var sliders = new[] { "Money", "Time", "Tech", "Script" }.Select(n => (Slider)AccessTools.Field(patch, "showMeThe" + n).GetValue(null)).ToList();
            var before = HelpLibrary.EquipmentColors;
            HelpLibrary.EquipmentColors = palette;
            // Each call draws picks from 40 fresh personalities at one tech level, since a pick
            // can vary and a single draw could miss a colour.
            EquipmentColor[] Colors(float tech) => Enumerable.Range(0, 40).Select(_ => new UnitPersonality { enemyTechLevel = { value = tech } }.GetColors()).ToArray();
            try
            {
                // With AllowEquipments null or false, the Harmony prefix must return true, which
                // lets the game's own GetColors run.
                foreach (bool? off in new bool?[] { null, false })
                {
                    HelpLibrary.Settings.AllowEquipments = off;
                    Assert.True((bool)prefix.Invoke(null, new object[] { new UnitPersonality(), null }));
                }
                HelpLibrary.Settings.AllowEquipments = true;
                Assert.All(Colors(0f), c => Assert.Same(palette[1], c));
                var mid = Colors(1f);
                Assert.All(mid, c => Assert.Contains(c, palette.GetRange(1, 2)));
                Assert.Contains(palette[2], mid);
                // The four shipped sliders add up to the whole palette, so the top colour can be picked.
                Assert.Contains(palette[3], Colors(2f));
                // No table, or one shorter than the palette, restricts nothing.
                foreach (var table in new[] { null, new List<EquipmentColor>() })
                {
                    HelpLibrary.EquipmentColors = table;
                    // The picks are raced against a five-second delay, so a pick that never
                    // returns fails the Same assertion instead of stalling the run.
                    var picks = Task.Run(() => Colors(0f));
                    Assert.Same(picks, await Task.WhenAny(picks, Task.Delay(5000)));
                    Assert.All(await picks, c => Assert.Contains(c, palette.GetRange(1, 3)));
                }
                // A tech level below every colour gets the game's own pick.
                HelpLibrary.EquipmentColors = palette.Select(_ => new EquipmentColor { UploadNumber = 1 }).ToList();
                Assert.All(Colors(0f), c => Assert.Same(palette[0], c));
                // Sliders that add up past the palette still pick inside it.
                HelpLibrary.EquipmentColors = palette;
                // All four sliders at 1 sum to 4, four times the total of four sliders at 0.25.
                sliders.ForEach(s => s.value = 1f);
                Assert.All(Colors(2f), c => Assert.Contains(c, palette.GetRange(1, 3)));
            }
            finally { HelpLibrary.Settings.AllowEquipments = null; HelpLibrary.EquipmentColors = before; sliders.ForEach(s => s.value = 0.25f); }
        }

        [Fact]
        public void Other_mods_assets_join_HelpLibrary_once_and_no_data_adds_nothing()
        {
            // The cast assumes every public field of HelpLibrary is a list. Equal counts before
            // and after show that an empty and a null name add nothing.
            int[] Counts() => typeof(HelpLibrary).GetFields().Select(f => ((IList)f.GetValue(null)).Count).ToArray();
            var before = Counts();
            HelpLibrary.ModList.OtherModAssetsData = new List<string> { "", null };
            new QuasaVexAssetsRead();
            Assert.Equal(before, Counts());
            // Each generic field of the database gets one new item in a fresh instance: a
            // GameObject through its constructor, any other element type through its parameterless
            // constructor.
            var fs = typeof(LandfallUnitDatabase).GetFields().Where(f => f.FieldType.IsGenericType).ToArray();
            var mod = ScriptableObject.CreateInstance<LandfallUnitDatabase>();
            mod.name = "Mod_" + Guid.NewGuid();
            var items = fs.Select(f =>
            {
                Type t = f.FieldType.GetGenericArguments()[0];
                object item = t == typeof(GameObject) ? new GameObject("ModItem") : Activator.CreateInstance(t);
                ((IList)f.GetValue(mod)).Add(item);
                return item;
            }).ToArray();
            // Help pairs the i-th database field with the HelpLibrary field of the same name.
            IList Help(int i) => (IList)typeof(HelpLibrary).GetField(fs[i].Name).GetValue(null);
            // One weapon is already in HelpLibrary before the read, so Single also checks that an
            // item already present is not added again.
            HelpLibrary.Weapons.Add(mod.Weapons[0]);
            HelpLibrary.ModList.OtherModAssetsData = new List<string> { "", mod.name };
            try
            {
                // Two reads in a row must still leave each item exactly once in its list.
                new QuasaVexAssetsRead();
                new QuasaVexAssetsRead();
                for (int i = 0; i < fs.Length; i++)
                    Assert.Single(Help(i).Cast<object>(), x => x == items[i]);
            }
            finally
            {
                HelpLibrary.ModList.OtherModAssetsData = new List<string>();
                // Every copy of each item is removed, so a duplicate left by a read does not reach
                // later tests.
                for (int i = 0; i < fs.Length; i++)
                    while (Help(i).Contains(items[i])) Help(i).Remove(items[i]);
            }
        }

        [Fact]
        public void Unit_set_up_sets_stats_movement_and_riders()
        {
            var u = ScriptableObject.CreateInstance<UnitBlueprint>();
            var moves = new[] { typeof(KeepPreferredDistance), typeof(KeepRangedDistance), typeof(NeverStopRunning) };
            // MoveType 0, 1 and 2 must each leave exactly one movement component of the matching
            // type, so a repeated Init replaces the earlier movement.
            for (int i = 0; i < 3; i++)
            {
                u.Init(3f, 2f, 1.5f, 0.5f, 1.2f, "UNIT_SET_UP", (HelpLibrary.MoveType)i);
                Assert.IsType(moves[i], Assert.Single(u.MovementComponents));
            }
            // The size argument 1.2 is expected in sizeMultiplier and in both random size bounds.
            Assert.Equal((3f, 2f, 1.5f, 0.5f, 1.2f, 1.2f, 1.2f, "UNIT_SET_UP"),
                (u.health, u.massMultiplier, u.movementSpeedMuiltiplier, u.attackSpeedMultiplier, u.sizeMultiplier, u.minSizeRandom, u.maxSizeRandom, u.Entity.Name));
            UnitBlueprint[] riders = { Db.Units[0] };
            u.SetRiders(riders);
            Assert.Same(riders, AccessTools.Field(typeof(UnitBlueprint), "Riders").GetValue(u));
        }

        [Fact]
        public void Weapon_edits_change_melee_collision_and_range_weapons_and_add_spawns_and_effects()
        {
            GameObject club = Clone("weapons", "Club"), bow = Clone("weapons", "Bow"), boom = Get("explosions", "Explosion");
            var poison = Get("effects", "Poison").GetComponent<UnitEffectBase>();
            club.EditMeleeWeapon(2f, 0.5f);
            club.EditCollsionWeapon(80f, 300f, 0.4f);
            club.AddCollsionSpawn(new[] { boom }, 1.5f);
            club.AddMeleeEffect(new[] { poison });
            bow.EditRangeWeapon(30f, 200f, 0.7f, 3, 5f);
            bow.EditRangeWeaponProjectile(boom);
            var m = club.GetComponent<MeleeWeapon>();
            // EditMeleeWeapon(2, 0.5) gives curveForce 2 and puts 0.5 in attackSpeedM,
            // internalCooldown and internalCounter.
            Assert.Equal((0.5f, 2f, 0.5f, 0.5f), (m.attackSpeedM, m.curveForce, m.internalCooldown, m.internalCounter));
            var hit = club.GetComponent<CollisionWeapon>();
            // EditCollsionWeapon(80, 300, 0.4) lands as damage 80, impact force 300 and cooldown
            // 0.4.
            Assert.Equal((0.4f, 80f, 300f), (hit.cooldown, hit.damage, hit.onImpactForce));
            var spawn = Assert.Single(club.GetComponents<MeleeWeaponSpawn>());
            var effect = Assert.Single(club.GetComponents<MeleeWeaponAddEffect>());
            Assert.Equal((boom, 1.5f, poison, true), (spawn.objectToSpawn, spawn.cd, effect.EffectPrefab, effect.ignoreTeamMates));
            var r = bow.GetComponent<RangeWeapon>();
            // EditRangeWeapon(30, 200, 0.7, 3, 5) gives force 200, 0.7 for attack speed, cooldown
            // and counter, three objects per shot and spread 5.
            Assert.Equal((0.7f, 200f, 0.7f, 0.7f, 3, 5f, boom), (r.attackSpeedM, r.force, r.internalCooldown, r.internalCounter, r.numberOfObjects, r.spread, r.ObjectToSpawn));
        }

        [Fact]
        public void Projectile_explosion_and_effect_edits_change_their_values()
        {
            GameObject arrow = Clone("projectiles", "Arrow"), boom = Clone("explosions", "Explosion"), poison = Clone("effects", "Poison");
            var hit = arrow.GetComponent<ProjectileHit>();
            // The count is read before the edits so that AddProjectileSpawn must grow the array by
            // exactly one.
            int n = hit.objectsToSpawn.Length;
            arrow.EditProjectHit(60f, 90f);
            arrow.AddProjectileSpawn(new[] { boom });
            boom.EditExplosion(10f, 20f, 4f);
            poison.EditEffect(3f, 9f);
            Assert.Equal((60f, 90f, n + 1), (hit.damage, hit.force, hit.objectsToSpawn.Length));
            Assert.Equal((boom, ObjectToSpawn.SpawnRotation.ParentProjectileDirection), (hit.objectsToSpawn.Last().objectToSpawn, hit.objectsToSpawn.Last().spawnRotation));
            var e = boom.GetComponent<Explosion>();
            Assert.Equal((10f, 20f, 4f, false), (e.damage, e.force, e.radius, e.randomForce));
            var d = poison.GetComponent<DamageOverTimeEffect>();
            Assert.Equal((3f, 9f), (d.damageMultiplier, d.effectTime));
        }

        [Fact]
        public void Edits_leave_an_object_without_their_component_unchanged()
        {
            GameObject empty = new GameObject("NoComponents"), boom = Get("explosions", "Explosion");
            empty.EditMeleeWeapon(2f, 0.5f);
            empty.EditCollsionWeapon(80f, 300f, 0.4f);
            empty.AddCollsionSpawn(new[] { boom }, 1.5f);
            empty.AddMeleeEffect(new UnitEffectBase[1]);
            var melee = new GameObject("MeleeOnly").AddComponent<MeleeWeapon>();
            // An effect array holding only null must not add a MeleeWeaponAddEffect, even where a
            // MeleeWeapon exists.
            melee.gameObject.AddMeleeEffect(new UnitEffectBase[1]);
            Assert.Null(melee.GetComponent<MeleeWeaponAddEffect>());
            empty.EditRangeWeapon(30f, 200f, 0.7f, 3, 5f);
            empty.EditRangeWeaponProjectile(boom);
            empty.EditProjectHit(60f, 90f);
            empty.AddProjectileSpawn(new[] { boom });
            empty.EditExplosion(10f, 20f, 4f);
            empty.EditEffect(3f, 9f);
            // A new GameObject holds only its Transform, so one component left means no edit added
            // anything.
            Assert.Single(empty.GetComponents<Component>());
        }

        [Fact]
        public void TryChangeColor_sets_a_transparent_material_on_renderers_else_on_team_colours()
        {
            var h = Clone("clothes", "Tribal_Helmet");
            h.TryChangeColor(Color.blue);
            var rend = h.GetComponentInChildren<Renderer>();
            var mat = rend.materials[0];
            Assert.Equal(("Standard", Color.blue, 3f, 3000, true), (mat.shader.name, mat.GetColor("_Color"), mat.GetFloat("_Mode"), mat.renderQueue, mat.IsKeywordEnabled("_ALPHABLEND_ON")));
            Assert.Same(mat, rend.material);
            // After the renderers are recoloured, the TeamColor is expected to hold no blue
            // material.
            Assert.Null(h.GetComponentInChildren<TeamColor>().blueMaterial);
            var team = new GameObject("TeamColorOnly").AddComponent<TeamColor>();
            // An object with a TeamColor and no renderer instead gets one coloured material in
            // both its blue and red slots.
            team.gameObject.TryChangeColor(Color.blue);
            Assert.Same(team.blueMaterial, team.redMaterial);
            Assert.Equal(Color.blue, team.blueMaterial.GetColor("_Color"));
        }

        [Fact]
        public void AddLocalizer_adds_a_phrase_and_leaves_an_existing_key()
        {
            string key = "PHRASE_" + Guid.NewGuid();
            HelpLibrary.AddLocalizer(Localizer.Language.English, key, "Phrase");
            // WEAPON_CLUB already exists, so its English text must stay Club.
            HelpLibrary.AddLocalizer(Localizer.Language.English, "WEAPON_CLUB", "Stick");
            Assert.Equal(("Phrase", "Club"), (Localizer.GetSinglePhrase(key), Localizer.GetSinglePhrase("WEAPON_CLUB")));
        }

        [Fact]
        public void EditLocal_vector_helpers_and_GetComponentSafe()
        {
            Vector3 one = new Vector3(1f, 1f, 1f), turn = new Vector3(0f, 90f, 0f);
            var go = new GameObject("EditLocal");
            // AddV3 adds per axis: (1,1,1) plus (1,1,1) is the scale (2,2,2), and (1,1,1) plus
            // (0,1,2) is the position (1,2,3).
            go.EditLocal(one.AddV3(1f, 1f, 1f), one.AddV3(0f, 1f, 2f), turn);
            Assert.Equal((new Vector3(2f, 2f, 2f), new Vector3(1f, 2f, 3f), Quaternion.Euler(turn)), (go.transform.localScale, go.transform.localPosition, go.transform.localRotation));
            Assert.Equal(new Vector2(3f, 5f), new Vector2(1f, 1f).AddV2(2f, 4f));
            var added = go.GetComponentSafe<MeleeWeapon>();
            // The second call must return the MeleeWeapon the first one added rather than add
            // another.
            Assert.Same(added, go.GetComponentSafe<MeleeWeapon>());
        }
    }
}
