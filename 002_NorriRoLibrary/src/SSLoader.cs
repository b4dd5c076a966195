/*
 * Adds a mod list button to menu scenes and registers extra unit bases in the gamepad unit
 * creator, both from one sceneLoaded handler. In a menu scene it clones the Quit button, relabels
 * it and wires it to open a list window; the window is built from the UI prefab on the first click
 * and only reactivated after that. In the unit creator scene it appends each HelpLibrary unit base
 * that has a Unit with a blueprint to the editor manager's base array.
 */
using BepInEx;
using QuasaVex;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SSLoader : MonoBehaviour
{
    /// <summary>
    /// Prefab for the list window; the click handler looks up its children named Item, Body and
    /// Selector and a Text inside it.
    /// </summary>
    public GameObject UI;

    /// <summary>
    /// Subscribing in the constructor makes the handler run for every scene loaded after this
    /// component exists.
    /// </summary>
    public SSLoader() => SceneManager.sceneLoaded += SceneLoaded;

    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // The Mod List check stops a second button from being added when a menu scene loads again.
        if (scene.name.ToLower().Contains("menu") && GameObject.Find("Mod List") is null && GameObject.Find("Canvas") is GameObject canvas)
        {
            foreach (var button in canvas.GetComponentsInChildren<Button>())
                if (button.gameObject.name == "Quit")
                {
                    var modListButton = Object.Instantiate(button.gameObject);
                    modListButton.name = "Mod List";
                    modListButton.transform.parent = button.transform.parent;
                    // Taking Quit's current sibling index places the copy just before Quit in the
                    // layout.
                    modListButton.transform.SetSiblingIndex(button.transform.GetSiblingIndex());
                    TMPro.TextMeshProUGUI label = modListButton.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                    label.GetComponent<LocalizeText>().LocaleID = "Mod List";
                    // Clearing the cloned listeners keeps the copy from also running Quit's
                    // action.
                    modListButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                    modListButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                    {
                        // The window is parented three levels above the button, so later clicks
                        // find and reactivate it instead of instantiating another.
                        if (modListButton.transform.parent.parent.parent.Find("List"))
                            modListButton.transform.parent.parent.parent.Find("List").gameObject.SetActive(true);
                        else
                        {
                            GameObject window = Object.Instantiate(UI, new Vector3(), Quaternion.identity, modListButton.transform.parent.parent.parent);
                            window.name = "List";
                            var list = window.AddComponent<JalveviaListUI>();
                            var itemBox = window.AddComponent<ItemBox>();
                            itemBox.dragTarget = window.GetComponent<RectTransform>();
                            list.itemPrefab = window.transform.Find("Item").gameObject;
                            list.listBody = window.transform.Find("Body");
                            list.itemSelector = window.transform.Find("Selector").GetComponent<RectTransform>();
                            list.infoText = window.GetComponentInChildren<Text>();
                            list.scale = Vector3.one;
                            window.transform.parent.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                            window.transform.parent.GetComponent<Canvas>().worldCamera = Camera.main;
                        }
                    });
                    label.text = "Mod List";
                    label.color = Color.blue;
                    // Stops at the first Quit button, so only one copy is made.
                    return;
                }
        }
        if (scene.name == "UnitCreator_GamepadUI")
        {
            var unitEditorManager = scene.GetRootGameObjects().ToList().Find(x => x.GetComponent<UnitEditorManager>()).GetComponent<UnitEditorManager>();
            Debug.LogWarning(unitEditorManager);

            foreach (var unitBase in HelpLibrary.UnitBases)
                if (unitBase.GetComponentInChildren<Unit>() && unitBase.GetComponentInChildren<Unit>().unitBlueprint != null)
                {
                    Debug.Log("Add Unit:"+unitBase.name + "successfully");
                    // The array is copied to a list, one wrapper is appended, and the result is
                    // converted back, so 5 existing bases plus 2 qualifying unit bases give 7.
                    unitEditorManager.UnitBases = new List<UnitEditorManager.UnitBaseWrapper>(unitEditorManager.UnitBases) { new UnitEditorManager.UnitBaseWrapper() { BaseDisplayName = unitBase.name, UnitBaseBlueprint = unitBase.GetComponentInChildren<Unit>().unitBlueprint, BaseIcon = unitBase.GetComponentInChildren<Unit>().unitBlueprint.Entity.SpriteIcon, UnitBaseRestriction = Landfall.TABS.CharacterItem.UnitBaseRestrictions.None} }.ToArray();
                }
        }
    }
}
