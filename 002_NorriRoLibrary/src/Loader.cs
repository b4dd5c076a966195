/*
 * Adds mod-related entries to game scenes as they load. The constructor subscribes SceneLoaded to
 * SceneManager.sceneLoaded. In menu scenes, SceneLoaded clones the Quit button into a "Mod List"
 * button whose click shows, or else builds from the UI prefab, a window named "List". In the
 * UnitCreator_GamepadUI scene, it appends each usable entry of QuasaVex.HelpLibrary.UnitBases to
 * the unit editor's base list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using QuasaVex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Loader : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned for the list window; it must be assigned before the Mod List button is first
    /// clicked.
    /// </summary>
    public GameObject UI;
    public Loader()
    {
        // From construction on, every scene load, including additive ones, calls SceneLoaded.
        SceneManager.sceneLoaded += SceneLoaded;
    }

    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        // Case-insensitive substring match, so a name such as "MainMenu" also qualifies.
        if (scene.name.ToLowerInvariant().Contains("menu"))
        {
            // GameObject.Find sees only active objects, so an existing active "Mod List" button
            // stops a second one from being added when the menu reloads.
            if (GameObject.Find("Mod List") == null)
            {
                var canvas = GameObject.Find("Canvas");
                if (canvas != null)
                {
                    var buttons = canvas.GetComponentsInChildren<Button>();
                    foreach (var button in buttons)
                    {
                        if (button.gameObject.name == "Quit")
                        {
                            // The clone keeps Quit's look; taking Quit's sibling index puts the
                            // clone just before Quit, which moves down one slot.
                            var modListButton = Instantiate(button.gameObject);
                            modListButton.name = "Mod List";
                            modListButton.transform.parent = button.transform.parent;
                            modListButton.transform.SetSiblingIndex(button.transform.GetSiblingIndex());
                            var label = modListButton.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                            label.GetComponent<LocalizeText>().LocaleID = "Mod List";
                            // Clears the runtime listeners on the clone before the mod list
                            // handler is attached.
                            modListButton.GetComponent<Button>().onClick.RemoveAllListeners();
                            modListButton.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                // Searches three levels above the button (its parent's
                                // grandparent) for an existing "List" window, which is shown again
                                // instead of being rebuilt.
                                if (modListButton.transform.parent.parent.parent.Find("List"))
                                {
                                    modListButton.transform.parent.parent.parent.Find("List").gameObject.SetActive(true);
                                }
                                else
                                {
                                    GameObject window = Instantiate(UI, new Vector3(), Quaternion.identity,
                                        modListButton.transform.parent.parent.parent);
                                    window.name = "List";
                                    window.AddComponent<JalveviaListUI>();
                                    window.AddComponent<ItemBox>().dragTarget = window.GetComponent<RectTransform>();
                                    Component parent = window.transform.parent;
                                    // The window's direct parent must carry a Canvas; it is
                                    // switched to camera space and rendered by Camera.main.
                                    parent.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
                                    parent.GetComponent<Canvas>().worldCamera = Camera.main;
                                }
                                


                            });
                            label.text = "Mod List";
                            label.color = Color.blue;
                            // Stops at the first button named Quit, which also ends this
                            // SceneLoaded call.
                            return;
                        }
                    }
                }
            }
            
        }

        if (scene.name == "UnitCreator_GamepadUI")
        {
            // Takes the first root object carrying a UnitEditorManager; Find gives null when none
            // is present.
            UnitEditorManager unitEditorManager = scene.GetRootGameObjects().ToList().Find(x => x.GetComponent<UnitEditorManager>() != null).GetComponent<UnitEditorManager>();
            Debug.LogWarning(unitEditorManager);
            foreach (var unitBase in QuasaVex.HelpLibrary.UnitBases)
            {
                // Skips bases without a child Unit or without a blueprint; the blueprint also
                // supplies the icon.
                if (unitBase.GetComponentInChildren<Unit>() && unitBase.GetComponentInChildren<Unit>().unitBlueprint != null)
                {
                    Debug.Log("Add Unit:" + unitBase.name +"successfully");
                    // Copies the current array into a list with one extra wrapper and stores it
                    // back, so three qualifying bases add three entries.
                    unitEditorManager.UnitBases = new List<UnitEditorManager.UnitBaseWrapper>(unitEditorManager.UnitBases)
                    {
                        new UnitEditorManager.UnitBaseWrapper
                        {
                            BaseDisplayName = unitBase.name,
                            UnitBaseBlueprint = unitBase.GetComponentInChildren<Unit>().unitBlueprint,
                            BaseIcon = unitBase.GetComponentInChildren<Unit>().unitBlueprint.Entity.SpriteIcon,
                            UnitBaseRestriction = default,
                        }
                    }.ToArray();

                }
            }
        }
    }

    private void YUI()
    {
        // Parents the new window under a freshly created empty GameObject.
        GameObject window = Instantiate(UI, new Vector3(), new Quaternion(), new GameObject().transform);
    }
    
    private void List()
    {
        // Reuses a "List" window found anywhere in the scene; otherwise it builds one from the
        // prefab.
        if (GameObject.Find("List"))
        {
            GameObject.Find("List").SetActive(true);
        }
        else
        {
            GameObject window = Instantiate(UI, new Vector3(), new Quaternion(), new GameObject().transform);
            window.name = "List";
            window.AddComponent<JalveviaListUI>();
        }
        
    }
}
