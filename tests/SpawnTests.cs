/*
 * Exercises spawn-time behaviour on the shared game fixture: catalogue look-ups by id and index,
 * the UnitEditDispatcher callbacks fired when a blueprint spawns and shoots, USpawner's delayed
 * and triggered spawning, and AmmoSystem's shot counting and reloads. Time moves only through
 * PlayerLoop.Frame and Frames, so every timing assertion is tied to a count of frames. Spawns are
 * measured by counting live clones by name, and the static dispatcher callbacks are cleared in a
 * finally block so no other test sees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using Xunit;

namespace Tests
{
    // MileRix's spawn-time jobs on the game stand-in: catalogue look-ups, dispatcher callbacks, USpawner, AmmoSystem.
    [Collection("Game")]
    public class SpawnTests
    {
        /// <summary>
        /// Shared fixture whose Log collects every logged line; tests compare counts before and
        /// after, because earlier tests may already have logged.
        /// </summary>
        private readonly GameFixture game;
        public SpawnTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Builds a named template object with the given components and passes it through
        /// MarkAsset; Unity clones of it are named with a "(Clone)" suffix, which Count relies on.
        /// </summary>
        private static GameObject Asset(string name, params Type[] components) => new GameObject(name, components).MarkAsset();
        /// <summary>
        /// FindObjectsOfTypeAll also returns inactive objects, and the `g &amp;&amp;` check uses
        /// Unity's bool operator to drop destroyed ones, so this counts live objects with exactly
        /// that name.
        /// </summary>
        private static int Count(string name) => Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g && g.name == name);

        [Fact]
        public void GetSDicByID_and_GetSDicByIndex_find_catalogue_entries()
        {
            // Ids map per category: 1002 is Bow among weapons, 77 is Arrow among projectiles, 6001
            // is UNIT_TRIBAL_CLUB among blueprints, and index 1 of weapons is Bow; an id not found
            // in the named category yields null rather than throwing.
            var sdic = SLMALoader.SDic;
            Assert.Same(sdic["weapons"]["Bow"], SLMALoader.GetSDicByID("weapons", 1002));
            Assert.Same(sdic["projectiles"]["Arrow"], SLMALoader.GetSDicByID("projectiles", 77));
            Assert.Same(sdic["blueprints"]["UNIT_TRIBAL_CLUB"], SLMALoader.GetSDicByID("blueprints", 6001));
            Assert.Same(sdic["weapons"]["Bow"], SLMALoader.GetSDicByIndex("weapons", 1));
            Assert.Null(SLMALoader.GetSDicByID("weapons", 9999));
            Assert.Null(SLMALoader.GetSDicByID("projectiles", 2001));
        }

        [Fact]
        public void Dispatcher_calls_each_callback_with_what_was_spawned_and_skips_one_left_unset()
        {
            // The edits below go onto an instantiated copy, so the catalogue entry other tests
            // read stays unchanged.
            var blueprint = UnityEngine.Object.Instantiate((UnitBlueprint)SLMALoader.SDic["blueprints"]["UNIT_TRIBAL_CLUB"]);
            blueprint.RightWeapon = (GameObject)SLMALoader.SDic["weapons"]["Bow"];
            // An extra prop and move are put ahead of the original first entries; the asserts then
            // expect index 1 for the helmet and the dodge and only one prop and one move call, so
            // these prepended assets raise no callback.
            blueprint.m_props = new[] { Asset("DispatchFirstProp"), blueprint.m_props[0] };
            blueprint.objectsToSpawnAsChildren = new[] { Asset("DispatchFirstMove"), blueprint.objectsToSpawnAsChildren[0] };
            var calls = new List<object[]>();
            // Each callback records a tag followed by its own arguments, so each assert below can
            // compare the whole argument list at once.
            UnitEditDispatcher.CodeAfterSpawn = (u, db) => calls.Add(new object[] { "unit", u, db });
            UnitEditDispatcher.EditWeapons = (w, team, u, melee, range, db) => calls.Add(new object[] { "weapon", w, team, u, melee, range, db });
            UnitEditDispatcher.EditCombatMoves = (m, i, u, db) => calls.Add(new object[] { "move", m, i, u, db });
            UnitEditDispatcher.EditClothes = (p, item, data, u, i, db) => calls.Add(new object[] { "prop", p, item, data, u, i, db });
            UnitEditDispatcher.EditProjectiles = (p, hit, u, db) => calls.Add(new object[] { "projectile", p, hit, u, db });
            try
            {
                GameObject root = blueprint.Spawn(Vector3.zero, Quaternion.identity, Team.Blue, 0f).Single();
                PlayerLoop.Frame();
                var unit = root.GetComponent<Unit>();
                var bow = root.GetComponentInChildren<RangeWeapon>();
                var helmet = root.GetComponentInChildren<PropItem>();
                var dodge = root.GetComponentInChildren<SpecialAbility>().gameObject;
                var db = ContentDatabase.Instance().LandfallContentDatabase;
                // The arrow is identified as the TeamHolder whose spawner is this unit's root,
                // which keeps projectiles from other tests out of the match.
                bow.Shoot();
                PlayerLoop.Frame();
                var arrow = Resources.FindObjectsOfTypeAll<TeamHolder>().Single(h => h.spawner == root).gameObject;

                // Five calls means exactly one per callback; the weapon call passes null for melee
                // and the bow for range, because the right weapon is the bow.
                Assert.Equal(5, calls.Count);
                Assert.Equal(new object[] { "unit", unit, db }, calls.Single(c => (string)c[0] == "unit"));
                Assert.Equal(new object[] { "weapon", bow.gameObject, Team.Blue, unit, null, bow, db }, calls.Single(c => (string)c[0] == "weapon"));
                Assert.Equal(new object[] { "move", dodge, 1, unit, db }, calls.Single(c => (string)c[0] == "move"));
                Assert.Equal(new object[] { "prop", helmet.gameObject, helmet, helmet.PropData, unit, 1, db }, calls.Single(c => (string)c[0] == "prop"));
                Assert.Equal(new object[] { "projectile", arrow, arrow.GetComponent<ProjectileHit>(), unit, db }, calls.Single(c => (string)c[0] == "projectile"));
            }
            finally
            {
                // Clearing in finally keeps a failed assert from leaving these static callbacks
                // set for later tests.
                UnitEditDispatcher.CodeAfterSpawn = null;
                UnitEditDispatcher.EditWeapons = null;
                UnitEditDispatcher.EditCombatMoves = null;
                UnitEditDispatcher.EditClothes = null;
                UnitEditDispatcher.EditProjectiles = null;
            }
            // With no callbacks set, as with MileRix alone, a spawn logs no error.
            int errors = game.Log.Count(line => line.StartsWith("Exception"));
            // Only the change against the earlier count is checked, so exceptions logged by other
            // tests do not affect the result.
            blueprint.Spawn(Vector3.zero, Quaternion.identity, Team.Red, 0f).Single().GetComponentInChildren<RangeWeapon>().Shoot();
            PlayerLoop.Frame();
            Assert.Equal(errors, game.Log.Count(line => line.StartsWith("Exception")));
        }

        /// <summary>
        /// Builds a projectile carrying the given components plus a USpawner with one object
        /// template and one blueprint whose UnitBase is a Unit template; the team is set only when
        /// a TeamHolder is present, and leaving TeamHolder out is how the self-destroy test removes
        /// a required component.
        /// </summary>
        private static USpawner Spawner(string name, Team team, params Type[] components)
        {
            var projectile = new GameObject(name, components);
            if (projectile.GetComponent<TeamHolder>()) projectile.GetComponent<TeamHolder>().team = team;
            var spawner = projectile.AddComponent<USpawner>();
            spawner.objectsToSpawn = new[] { Asset(name + "Object") };
            var blueprint = ScriptableObject.CreateInstance<UnitBlueprint>();
            blueprint.UnitBase = Asset(name + "Unit", typeof(Unit));
            spawner.unitsToSpawn = new[] { blueprint };
            return spawner;
        }

        [Fact]
        public void USpawner_spawns_after_its_delay_every_cooldown_up_to_its_count()
        {
            var spawner = Spawner("SpawnAll", Team.Blue, typeof(ProjectileHit), typeof(TeamHolder));
            (spawner.o_startDelay, spawner.ObjectCooldown, spawner.o_numOfObjects) = (0.11f, 0.19f, 2);
            (spawner.u_startDelay, spawner.UnitCooldown, spawner.u_numOfObjects) = (0.21f, 0.19f, 1);
            // After 14 frames the 0.11 object delay has not passed, and the 15th frame brings the
            // first object; 10 more frames bring the second object one cooldown later and the
            // single unit, and 30 further frames add nothing because the counts are capped at 2
            // and 1.
            PlayerLoop.Frames(14);
            Assert.Equal((0, 0), (Count("SpawnAllObject(Clone)"), Count("SpawnAllUnit(Clone)")));
            PlayerLoop.Frame();
            Assert.Equal((1, 0), (Count("SpawnAllObject(Clone)"), Count("SpawnAllUnit(Clone)")));
            PlayerLoop.Frames(10);
            Assert.Equal((2, 1), (Count("SpawnAllObject(Clone)"), Count("SpawnAllUnit(Clone)")));
            PlayerLoop.Frames(30);
            Assert.Equal((2, 1), (Count("SpawnAllObject(Clone)"), Count("SpawnAllUnit(Clone)")));
            var unit = Resources.FindObjectsOfTypeAll<Unit>().Single(u => u.name == "SpawnAllUnit(Clone)");
            // The spawned unit takes the team set on the projectile's TeamHolder, Blue here.
            Assert.Equal(Team.Blue, unit.Team);
        }

        [Fact]
        public void USpawner_counts_Moving_before_and_Still_after_the_projectile_is_done()
        {
            // With a Still trigger the object timer waits for ProjectileHit.done, while the Moving
            // unit spawns during the first 5 frames; seven frames after done is set the object
            // appears.
            var spawner = Spawner("SpawnTrigger", Team.Red, typeof(ProjectileHit), typeof(TeamHolder));
            (spawner.o_triggerType, spawner.o_startDelay, spawner.ObjectCooldown) = (USpawner.TriggerType.Still, 0.05f, 0.09f);
            (spawner.u_triggerType, spawner.UnitCooldown) = (USpawner.TriggerType.Moving, 0.09f);
            PlayerLoop.Frames(5);
            Assert.Equal((0, 1), (Count("SpawnTriggerObject(Clone)"), Count("SpawnTriggerUnit(Clone)")));
            spawner.GetComponent<ProjectileHit>().done = true;
            PlayerLoop.Frames(6);
            Assert.Equal((0, 1), (Count("SpawnTriggerObject(Clone)"), Count("SpawnTriggerUnit(Clone)")));
            PlayerLoop.Frame();
            Assert.Equal((1, 1), (Count("SpawnTriggerObject(Clone)"), Count("SpawnTriggerUnit(Clone)")));
        }

        [Fact]
        public void USpawner_without_its_components_destroys_itself()
        {
            // The spawner here lacks a TeamHolder; within 60 frames it logs its message once and
            // removes itself, and Assert.False uses Unity's bool operator, which is false for a
            // destroyed object.
            var noTeam = Spawner("SpawnNoTeam", Team.Red, typeof(ProjectileHit));
            int logged = game.Log.Count(l => l == "Log: [UModLoader] USpawner couldn't find required components, destroying...");
            PlayerLoop.Frames(60);
            Assert.Equal(logged + 1, game.Log.Count(l => l == "Log: [UModLoader] USpawner couldn't find required components, destroying..."));
            Assert.False(noTeam);
            Assert.Equal(0, Count("SpawnNoTeamObject(Clone)"));
        }

        /// <summary>
        /// Builds a bow whose own cooldown is 1 with an AmmoSystem that holds two shots, a cooldown
        /// of 0.3 and a reload time of 3; the frame afterwards lets AmmoSystem start, after which
        /// the weapon's cooldown reads 0.3.
        /// </summary>
        private static (RangeWeapon, AmmoSystem) Weapon(string name, int ammoMax)
        {
            var go = new GameObject(name);
            var range = go.AddComponent<RangeWeapon>();
            range.ObjectToSpawn = Asset(name + "Shot");
            (range.internalCooldown, range.soundDelay, range.attackSpeedM) = (1f, 0.1f, 0.5f);
            var ammo = go.AddComponent<AmmoSystem>();
            (ammo.ammoMax, ammo.ammoCount, ammo.ammoCooldown, ammo.ammoReloadtime, ammo.soundRefReload) = (ammoMax, 2, 0.3f, 3f, name + "/Reload");
            PlayerLoop.Frame();
            return (range, ammo);
        }

        [Fact]
        public void AmmoSystem_counts_shots_and_reloads_on_the_emptying_one()
        {
            var (range, ammo) = Weapon("AmmoBow", 2);
            int reloads = 0;
            ammo.reloadEvent.AddListener(() => reloads++);
            Assert.Equal(0.3f, range.internalCooldown);
            range.Shoot();
            // ammoCount was preset to 2 yet reads 1 after one shot, so startup reset it and it now
            // counts shots fired since the last reload.
            Assert.Equal((1, 0.3f, 0), (ammo.ammoCount, range.internalCooldown, reloads));
            range.Shoot();
            // The second shot reaches ammoMax of 2: the cooldown becomes the reload time 3 and the
            // reload event fires once; the third shot below wraps the count to 1 and restores 0.3.
            Assert.Equal((2, 3f, 1), (ammo.ammoCount, range.internalCooldown, reloads));
            PlayerLoop.Frames(6);
            // The reload sound is delayed: it has not played after 6 frames but has after 11.
            Assert.False(game.Logged("plays 'AmmoBow/Reload'"));
            PlayerLoop.Frames(5);
            Assert.True(game.Logged("[TABS] SoundPlayer plays 'AmmoBow/Reload'"));
            range.Shoot();
            Assert.Equal((1, 0.3f, 1), (ammo.ammoCount, range.internalCooldown, reloads));
        }

        [Fact]
        public void AmmoSystem_with_no_ammoMax_leaves_the_weapon_alone()
        {
            // With ammoMax 0, two shots and 20 frames leave the preset count of 2, the weapon's
            // own cooldown of 1 and no reload sound.
            var (range, ammo) = Weapon("AmmoNone", 0);
            range.Shoot();
            range.Shoot();
            PlayerLoop.Frames(20);
            Assert.Equal((2, 1f), (ammo.ammoCount, range.internalCooldown));
            Assert.False(game.Logged("plays 'AmmoNone/Reload'"));
        }
    }
}
