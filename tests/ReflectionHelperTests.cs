/*
 * Checks reading, writing and copying fields by name, deep copies, hide flags over a hierarchy,
 * key lookup, method invocation, list joining and list syncing on the unit database. Where both
 * helper classes offer a method, the test calls both and checks each result.
 */
using System.Collections.Generic;
using Landfall.TABS;
using QuasaVex;
using SLMA;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The reflection helpers both parts offer: SLMA.ReflectionExtensions and QuasaVex.OtherLibrary.
    [Collection("Game")]
    public class ReflectionHelperTests
    {
        [Fact]
        public void GetField_and_SetField_reach_a_private_field()
        {
            var unit = ScriptableObject.CreateInstance<UnitBlueprint>();
            var riders = new[] { unit };
            // Riders is a private field of UnitBlueprint; the same array object must come back
            // from GetField.
            ReflectionExtensions.SetField(unit, "Riders", riders);
            Assert.Same(riders, ReflectionExtensions.GetField(unit, "Riders"));
            var others = new UnitBlueprint[0];
            OtherLibrary.SetField(unit, "Riders", others);
            Assert.Same(others, OtherLibrary.GetField(unit, "Riders"));
            // An unknown field name reads as null.
            Assert.Null(ReflectionExtensions.GetField(unit, "NoSuchField"));
        }

        [Fact]
        public void CopyField_copies_by_name_and_skips_a_missing_name()
        {
            var from = new GameObject("CopyFrom").AddComponent<MeleeWeapon>();
            from.maxRange = 9f;
            from.curveForce = 4f;
            var slma = new GameObject("CopyToSlma").AddComponent<MeleeWeapon>();
            var quasa = new GameObject("CopyToQuasa").AddComponent<MeleeWeapon>();

            ReflectionExtensions.CopyField(slma, "curveForce", from);
            OtherLibrary.CopyField(quasa, "curveForce", from);
            Assert.Equal(4f, slma.curveForce);
            Assert.Equal(4f, quasa.curveForce);

            // With several names, the unknown one is skipped and maxRange is still copied, giving
            // 9 from the source.
            ReflectionExtensions.CopyField(slma, new[] { "NoSuchField", "maxRange" }, from);
            OtherLibrary.CopyField(quasa, new[] { "NoSuchField", "maxRange" }, from);
            Assert.Equal(9f, slma.maxRange);
            Assert.Equal(9f, quasa.maxRange);
        }

        [Fact]
        public void DeepCopyOf_and_AddCopiedComponent_copy_every_field()
        {
            var source = new GameObject("Source").AddComponent<CollisionWeapon>();
            source.damage = 7f;
            source.onImpactForce = 9f;
            // The returned object's CollisionWeapon must carry the source's damage 7 and impact
            // force 9.
            var slma = ReflectionExtensions.AddCopiedComponent(new GameObject("Slma"), source).GetComponent<CollisionWeapon>();
            var quasa = OtherLibrary.AddCopiedComponent(new GameObject("Quasa"), source).GetComponent<CollisionWeapon>();
            Assert.Equal((7f, 9f), (slma.damage, slma.onImpactForce));
            Assert.Equal((7f, 9f), (quasa.damage, quasa.onImpactForce));

            var faction = ScriptableObject.CreateInstance<Faction>();
            // DeepCopyOf fills the new faction from the database's first faction, entity name
            // included.
            ReflectionExtensions.DeepCopyOf(faction, LandfallUnitDatabase.GetDatabase().Factions[0]);
            Assert.Equal("FACTION_TRIBAL", faction.Entity.Name);
        }

        [Fact]
        public void SetHideFlagsChildren_sets_the_whole_hierarchy()
        {
            var root = new GameObject("HideRoot");
            var child = new GameObject("HideChild");
            var grandchild = new GameObject("HideGrandchild");
            child.transform.SetParent(root.transform);
            grandchild.transform.SetParent(child.transform);

            // With no flags given, HideInHierarchy, HideInInspector and DontSave must reach the
            // grandchild too.
            ReflectionExtensions.SetHideFlagsChildren(root.transform);
            Assert.All(new[] { root, child, grandchild }, g => Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontSave, g.hideFlags));
            OtherLibrary.SetHideFlagsChildren(root.transform, HideFlags.HideAndDontSave);
            Assert.All(new[] { root, child, grandchild }, g => Assert.Equal(HideFlags.HideAndDontSave, g.hideFlags));
        }

        [Fact]
        public void GetVal_finds_exact_then_partial_keys()
        {
            var dic = new Dictionary<string, int> { ["Club"] = 1, ["Club_Big"] = 2, ["Bow"] = 3 };
            // An exact key wins, so Club gives 1 even though Club_Big also contains it. Failing
            // that, a partial match finds Bow from Bo, or Club_Big from Big in the other class,
            // and no match gives the default 0.
            Assert.Equal(1, ReflectionExtensions.GetVal(dic, "Club"));
            Assert.Equal(3, ReflectionExtensions.GetVal(dic, "Bo"));
            Assert.Equal(0, ReflectionExtensions.GetVal(dic, "Axe"));
            Assert.Equal(1, OtherLibrary.GetVal(dic, "Club"));
            Assert.Equal(2, OtherLibrary.GetVal(dic, "Big"));
            Assert.Equal(0, OtherLibrary.GetVal(dic, "Axe"));
        }

        [Fact]
        public void InvokeMethod_calls_the_named_method_and_returns_what_it_returns()
        {
            UPool pool = UPool.MyPool;
            GameObject added = pool.AddObject("Invoked", new GameObject("Invoked"));
            // InvokeMethod returns the called method's result. It returns null for an unknown name
            // and null for RemoveObject, whose effect shows when the object is no longer found.
            Assert.Same(added, OtherLibrary.InvokeMethod(pool, "GetObject", new object[] { "Invoked" }));
            Assert.Null(OtherLibrary.InvokeMethod(pool, "NoSuchMethod", new object[0]));
            Assert.Null(OtherLibrary.InvokeMethod(pool, "RemoveObject", new object[] { "Invoked" }));
            Assert.Null(pool.GetObject("Invoked"));
        }

        [Fact]
        public void CombineLists_appends_and_leaves_a_null_list_alone()
        {
            var list = new List<int> { 1 };
            // combineLists appends the second list. It returns the first list itself when the
            // second is null, returns null when the first is null, and also accepts arrays.
            Assert.Equal(new[] { 1, 2 }, OtherLibrary.combineLists(list, new List<int> { 2 }));
            Assert.Same(list, OtherLibrary.combineLists(list, null));
            Assert.Null(OtherLibrary.combineLists(null, list));
            Assert.Equal(new[] { 1, 2 }, OtherLibrary.combineLists(new[] { 1 }, new[] { 2 }));
        }

        [Fact]
        public void SyncField_sets_a_unit_database_list()
        {
            var database = ScriptableObject.CreateInstance<LandfallUnitDatabase>();
            var weapons = new List<GameObject> { new GameObject("SyncedWeapon") };
            var units = new List<UnitBlueprint>();
            // Both overloads must store the given list objects themselves in the database, not
            // copies.
            OtherLibrary.syncField(database, "Weapons", weapons);
            OtherLibrary.syncField((object)database, "Units", units);
            Assert.Same(weapons, database.Weapons);
            Assert.Same(units, database.Units);
        }
    }
}
