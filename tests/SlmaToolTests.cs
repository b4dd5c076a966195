/*
 * Covers SLMATool's factory methods, which build or clone content under a new name and register it
 * in HelpLibrary's tables, SLMATool.SLMADic or the unit database. Also covered are the value
 * editors, the team colour setter, sprite loading and the per-assembly UPool. Each test instance
 * appends its own eight-character id to every name it creates, keeping names unique within the
 * shared game. Kept checks that a source keeps its ID and name after cloning, and Hidden that a
 * clone sits under an inactive parent with HideAndDontSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM;
using HighlightingSystem;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using QuasaVex;
using SLMA;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    // SLMATool's content jobs and SLMA.UPool, on the game's base content after MileRix's start.
    [Collection("Game")]
    public class SlmaToolTests
    {
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        public SlmaToolTests(GameFixture game) { }

        private static LandfallUnitDatabase Db => LandfallUnitDatabase.GetDatabase();
        private static T Cat<T>(string kind, string name) => (T)SLMALoader.SDic[kind][name];
        private static UnitBlueprint Clubber => Cat<UnitBlueprint>("blueprints", "UNIT_TRIBAL_CLUB");
        private static Sprite Icon() => Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        /// <summary>
        /// Id takes the IDatabaseEntity component of a GameObject, or casts any other object to
        /// IDatabaseEntity, and returns the numeric ID of its entity.
        /// </summary>
        private static int Id(Object o) => ((o as GameObject)?.GetComponent<IDatabaseEntity>() ?? (IDatabaseEntity)o).Entity.GUID.m_ID;
        private static void Kept(Object original, int oldId, string name) => Assert.Equal((oldId, name), (Id(original), original.name));

        private static void Hidden(GameObject clone, string name)
        {
            Assert.False(clone.transform.parent.gameObject.activeSelf);
            Assert.Equal((name, HideFlags.HideAndDontSave), (clone.name, clone.hideFlags));
        }

        [Fact]
        public void CreateFaction_and_AddUnitToFaction_at_an_index_the_end_or_an_empty_faction()
        {
            Sprite icon = Icon();
            Faction made = SLMATool.CreateFaction("F" + id, null, icon);
            // A faction made without units has an empty array, a nonzero ID and entries in both
            // lookups.
            Assert.Equal(("F" + id, "F" + id, icon, 0), (made.name, made.Entity.Name, made.Entity.SpriteIcon, made.Units.Length));
            Assert.NotEqual(0, Id(made));
            Assert.Equal((made, made), (HelpLibrary.m_factions[made.Entity.GUID], SLMATool.SLMADic["F" + id]));
            // A given ID, 75501, becomes the faction's database key.
            Faction given = SLMATool.CreateFaction("G" + id, new[] { Clubber }, null, 75501);
            Assert.Same(given, HelpLibrary.m_factions[new DatabaseID(75501)]);

            UnitBlueprint first = ScriptableObject.CreateInstance<UnitBlueprint>(), last = ScriptableObject.CreateInstance<UnitBlueprint>();
            // Without an index the unit goes to the end, and with 0 it goes to the front, so the
            // order becomes first, Clubber, last.
            SLMATool.AddUnitToFaction(last, given);
            SLMATool.AddUnitToFaction(first, given, 0);
            Assert.Equal(new[] { first, Clubber, last }, given.Units);
            // A faction whose Units is null gets a one-element array.
            made.Units = null;
            SLMATool.AddUnitToFaction(first, made);
            Assert.Equal(new[] { first }, made.Units);
        }

        [Fact]
        public void CreateUnit_clones_a_blueprint_or_makes_a_bare_ranged_unit_and_UnitCost_UnitRiders_set_it()
        {
            Faction faction = SLMATool.CreateFaction("UF" + id);
            Sprite icon = Icon();
            // Cloning Clubber keeps its right weapon but needs an ID other than its 6001.
            UnitBlueprint unit = SLMATool.CreateUnit("U" + id, Clubber, faction, icon);
            Assert.Equal(("U" + id, "U" + id, icon, Clubber.RightWeapon), (unit.name, unit.Entity.Name, unit.Entity.SpriteIcon, unit.RightWeapon));
            Assert.NotEqual(6001, Id(unit));
            Assert.Same(unit, HelpLibrary.m_unitBlueprints[unit.Entity.GUID]);
            Assert.Equal(new[] { unit }, faction.Units);
            // UnitCost 250 ends as forceCost 250, and UnitRiders stores the very array in Riders.
            SLMATool.UnitCost(unit, 250);
            UnitBlueprint[] riders = { Clubber };
            SLMATool.UnitRiders(unit, riders);
            Assert.Equal((250u, riders), (unit.forceCost, (UnitBlueprint[])ReflectionExtensions.GetField(unit, "Riders")));

            // With no source blueprint the unit is bare: Clubber's base, no props, no right weapon
            // and a KeepRangedDistance movement. It is also listed among the content database's
            // user blueprints and follows the first unit in the faction.
            unit = SLMATool.CreateUnit("R" + id, null, faction, null);
            Assert.Equal(("R" + id, "R" + id, Clubber.UnitBase, null, null), (unit.name, unit.Entity.Name, unit.UnitBase, unit.m_props, unit.RightWeapon));
            Assert.IsType<KeepRangedDistance>(Assert.Single(unit.MovementComponents));
            Assert.NotEqual(6001, Id(unit));
            Assert.Equal((unit, unit, unit), (HelpLibrary.m_unitBlueprints[unit.Entity.GUID], SLMATool.SLMADic["R" + id], faction.Units[1]));
            Assert.Contains(unit, (List<UnitBlueprint>)ReflectionExtensions.GetField(ContentDatabase.Instance(), "m_userUnitBlueprints"));
            Kept(Clubber, 6001, "UNIT_TRIBAL_CLUB");
        }

        [Fact]
        public void CreateWeapon_clones_a_weapon_and_EditMeleeWeapon_and_EditRangeWeapon_set_it()
        {
            GameObject club = SLMATool.CreateWeapon("Club", "W" + id);
            Hidden(club, "W" + id);
            Assert.Equal(("W" + id, true, club), (club.GetComponent<WeaponItem>().Entity.Name, Db.Weapons.Contains(club), SLMATool.SLMADic["W" + id]));
            Assert.NotEqual(1001, Id(club));
            Kept(Cat<GameObject>("weapons", "Club"), 1001, "Club_1 Weapons_VB");

            // The six values land in order as melee cooldown, melee range, hit damage, impact
            // force, screen shake and the power needed to parry.
            SLMATool.EditMeleeWeapon(club, 1f, 2f, 3f, 4f, 5f, 6f);
            var melee = club.GetComponent<MeleeWeapon>();
            var hit = club.GetComponent<CollisionWeapon>();
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, new[] { melee.internalCooldown, melee.maxRange, hit.damage, hit.onImpactForce, hit.screenShakeMultiplier, melee.requiredPowerToParry });

            GameObject bow = SLMATool.CreateWeapon("Bow", "B" + id), arrow = Object.Instantiate(Cat<GameObject>("projectiles", "Arrow"));
            // The range edit also makes the given arrow the spawned object and sets cooldown,
            // range, damage, force, shake and block power from the six values.
            SLMATool.EditRangeWeapon(bow, arrow, 1f, 2f, 3f, 4f, 5f, 6f);
            var range = bow.GetComponent<RangeWeapon>();
            var shot = arrow.GetComponent<ProjectileHit>();
            Assert.Same(arrow, range.ObjectToSpawn);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, new[] { range.internalCooldown, range.maxRange, shot.damage, shot.force, shot.shakeAmount, shot.blockPoweredNeeded });
            // The arrow is an instance made for this test, so it is destroyed afterwards.
            Object.Destroy(arrow);
        }

        [Fact]
        public void CreateCombatMove_Effect_UnitBase_and_Clothing_clone_hidden_and_register()
        {
            GameObject move = SLMATool.CreateCombatMove("Dodge", "M" + id);
            Hidden(move, "M" + id);
            Assert.Equal((true, move), (SLMATool.super组<GameObject>("CombatMoves").Contains(move), SLMATool.SLMADic["M" + id]));
            Kept(Cat<GameObject>("moves", "Dodge"), 4001, "Dodge_4 Moves_VB");

            var poison = Cat<GameObject>("effects", "Poison").GetComponent<DamageOverTimeEffect>();
            UnitEffectBase effect = SLMATool.CreateEffect(poison, "E" + id);
            Hidden(effect.gameObject, "E" + id);
            // The effect clone is renamed while the source component's object stays Poison.
            Assert.Equal((effect, "Poison"), (SLMATool.SLMADic["E" + id], poison.name));

            GameObject humanoid = Cat<GameObject>("bases", "Humanoid"), unitBase = SLMATool.CreateUnitBase("Humanoid");
            Hidden(unitBase, unitBase.name);
            Assert.NotEqual(5001, Id(unitBase));
            // The unit base clone drops every GooglyEye and the Highlighter, and joins
            // 组("UnitBases").
            Assert.Equal((true, 0, null), (SLMATool.组("UnitBases").Contains(unitBase), unitBase.GetComponentsInChildren<GooglyEye>().Length, unitBase.GetComponent<Highlighter>()));
            Kept(humanoid, 5001, "Humanoid_0 UnitBases_VB");

            GameObject helmet = Cat<GameObject>("clothes", "Tribal_Helmet"), clothing = SLMATool.CreateClothing("C" + id, helmet);
            Hidden(clothing, "C" + id);
            Assert.NotEqual(3001, Id(clothing));
            Assert.Equal((true, clothing), (Db.CharacterProps.Contains(clothing), SLMATool.SLMADic["C" + id]));
            Kept(helmet, 3001, "CP_Tribal_Helmet");
        }

        [Fact]
        public void CreateCampaign_CampaignLevel_and_Map_append_a_renamed_clone_with_a_new_id()
        {
            // Each of the three takes the source at index 0 and appends its clone, so the clones
            // are the last entries of their lists.
            var clones = new Object[] { SLMATool.CreateCampaign("CA" + id, 0), SLMATool.CreateCampaignLevel("CL" + id, 0), SLMATool.CreateMap("MA" + id, 0) };
            Assert.Equal(clones, new Object[] { Db.Campaigns.Last(), Db.CampaignLevels.Last(), Db.Maps.Last() });
            Assert.Equal(clones, new[] { "CA", "CL", "MA" }.Select(n => SLMATool.SLMADic[n + id]));
            Assert.Equal(new[] { "CA" + id, "CL" + id, "MA" + id }, clones.Select(c => ((IDatabaseEntity)c).Entity.Name));
            // None of the clones may keep a source's ID of 8001, 8101 or 9001.
            Assert.Empty(clones.Select(Id).Intersect(new[] { 8001, 8101, 9001 }));
            Kept(Db.Campaigns[0], 8001, "Campaign_Tribal");
            Kept(Db.CampaignLevels[0], 8101, "Level_Tribal_01");
            Kept(Db.Maps[0], 9001, "Map_Farmer");
        }

        [Fact]
        public void 材料替换者_sets_each_renderers_TeamColor_skips_one_without_and_adds_it_where_the_root_has_none()
        {
            Material blue = Cat<Material>("materials", "M_Team_Blue"), red = Cat<Material>("materials", "M_Team_Red");
            GameObject helmet = Object.Instantiate(Cat<GameObject>("clothes", "Tribal_Helmet"));
            helmet.AddComponent<TeamColor>();
            // Bare has a Renderer but no TeamColor while the root has one, so it must be skipped.
            // The first child must end with exactly one TeamColor holding blue and red.
            new GameObject("Bare", typeof(Renderer)).transform.SetParent(helmet.transform);
            SLMATool.材料替换者(helmet, blue, red);
            Assert.Null(helmet.transform.Find("Bare").GetComponent<TeamColor>());
            TeamColor mesh = Assert.Single(helmet.transform.GetChild(0).GetComponents<TeamColor>());
            Assert.Equal((blue, red), (mesh.blueMaterial, mesh.redMaterial));
            Object.Destroy(helmet);

            GameObject plain = new GameObject("P" + id);
            new GameObject("Mesh", typeof(Renderer)).transform.SetParent(plain.transform);
            // With no TeamColor on the root, one is added to the renderer's child object, not to
            // the root.
            SLMATool.材料替换者(plain, blue, red);
            TeamColor added = Assert.Single(plain.transform.GetChild(0).GetComponents<TeamColor>());
            Assert.Equal((blue, red, null), (added.blueMaterial, added.redMaterial, plain.GetComponent<TeamColor>()));
        }

        [Fact]
        public void SpritesSLMA_reads_a_png_of_its_size_and_a_missing_file_gives_null()
        {
            string path = Path.Combine(Path.GetTempPath(), id + ".png");
            // The file holds only a short byte array, and SpritesSLMA is expected to give a 48 by
            // 32 sprite from it.
            File.WriteAllBytes(path, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 48, 0, 0, 0, 32 });
            Sprite sprite = SLMATool.SpritesSLMA(path);
            Assert.Equal((48, 32, new Rect(0f, 0f, 48f, 32f)), (sprite.texture.width, sprite.texture.height, sprite.rect));
            // A path with no file gives null.
            Assert.Null(SLMATool.SpritesSLMA(path + ".missing"));
        }

        [Fact]
        public void UPool_per_assembly_AddObject_copies_each_kind_or_moves_with_a_given_id_and_RemoveObject()
        {
            UPool pool = UPool.MyPool;
            // MyPool's getter runs through a delegate invoked by Lazy, so the call comes from
            // another assembly, and that caller must get a different pool.
            var other = new Lazy<UPool>(typeof(UPool).GetProperty("MyPool").GetMethod.CreateDelegate<Func<UPool>>()).Value;
            Assert.Equal((true, false), (pool == UPool.MyPool, pool == other));
            foreach (var (kind, key, oldId, dic) in new (string, string, int, Dictionary<DatabaseID, GameObject>)[] {
                ("moves", "Dodge", 4001, HelpLibrary.m_combatMoves), ("clothes", "Tribal_Helmet", 3001, HelpLibrary.m_characterProps),
                ("bases", "Humanoid", 5001, HelpLibrary.m_unitBases), ("weapons", "Club", 1001, HelpLibrary.m_weapons),
                ("projectiles", "Arrow", 2001, HelpLibrary.m_projectiles) })
            {
                GameObject prefab = Cat<GameObject>(kind, key);
                string name = prefab.name;
                // Given only a name and a prefab, AddObject returns a copy. The copy is named with
                // the prefix Tests:, flagged DontSave, parented under the pool's Pooler, and
                // registered under a new ID in the matching table and in m_nonStreamableAssets.
                GameObject copy = pool.AddObject(key + id, prefab);
                DatabaseEntity entity = copy.GetComponent<IDatabaseEntity>().Entity;
                Assert.Equal(("Tests:" + key + id, HideFlags.DontSave, key + id), (copy.name, copy.hideFlags, entity.Name));
                Assert.Equal((pool.Pooler.transform, copy, copy, copy), (copy.transform.parent, dic[entity.GUID], HelpLibrary.m_nonStreamableAssets[entity.GUID], pool.GetObject(key + id)));
                Assert.NotEqual(oldId, entity.GUID.m_ID);
                // Character items added this way are hidden from the editor.
                if (copy.GetComponent<CharacterItem>() is CharacterItem item) Assert.False((bool)ReflectionExtensions.GetField(item, "m_showInEditor"));
                Kept(prefab, oldId, name);
            }

            GameObject bow = Object.Instantiate(Cat<GameObject>("weapons", "Bow"));
            Sprite icon = Icon();
            // With the extra arguments, including ID 75502, an icon and editor visibility on,
            // AddObject returns the given bow itself rather than a copy.
            Assert.Same(bow, pool.AddObject("V" + id, bow, false, HideFlags.HideAndDontSave, icon, 75502, true));
            Assert.Equal((pool.Pooler.transform, "Tests:V" + id, HideFlags.HideAndDontSave), (bow.transform.parent, bow.name, bow.hideFlags));
            WeaponItem weapon = bow.GetComponent<WeaponItem>();
            Assert.Equal((75502, "V" + id, icon, true), (Id(bow), weapon.Entity.Name, weapon.Entity.SpriteIcon, (bool)ReflectionExtensions.GetField<CharacterItem>(weapon, "m_showInEditor")));
            Assert.Equal((bow, bow), (HelpLibrary.m_weapons[new DatabaseID(75502)], HelpLibrary.m_nonStreamableAssets[new DatabaseID(75502)]));
            // After RemoveObject, the bow tests false with Unity's destroyed-object check and its
            // name finds nothing; AddObject with a null object returns null.
            pool.RemoveObject("V" + id);
            Assert.Equal((false, null, null), ((bool)bow, pool.GetObject("V" + id), pool.AddObject("N" + id, null)));
        }
    }
}
