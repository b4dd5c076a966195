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
    public GameObject UI;
    public Loader()
    {
        SceneManager.sceneLoaded += SceneLoaded;
    }

    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name.ToLowerInvariant().Contains("menu"))
        {
            if (GameObject.Find("Mod List") == null)
            {
                var ui = GameObject.Find("Canvas");
                if (ui != null)
                {
                    var quit = ui.GetComponentsInChildren<Button>();
                    foreach (var VARIABLE in quit)
                    {
                        if (VARIABLE.gameObject.name == "Quit")
                        {
                            var gameObject3 = Instantiate(VARIABLE.gameObject);
                            gameObject3.name = "Mod List";
                            gameObject3.transform.parent = VARIABLE.transform.parent;
                            gameObject3.transform.SetSiblingIndex(VARIABLE.transform.GetSiblingIndex());
                            var text3 = gameObject3.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                            text3.GetComponent<LocalizeText>().LocaleID = "Mod List";
                            gameObject3.GetComponent<Button>().onClick.RemoveAllListeners();
                            gameObject3.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                if (gameObject3.transform.parent.parent.parent.Find("List"))
                                {
                                    gameObject3.transform.parent.parent.parent.Find("List").gameObject.SetActive(true);
                                }
                                else
                                {
                                    GameObject _object = Instantiate(UI, new Vector3(), Quaternion.identity,
                                        gameObject3.transform.parent.parent.parent);
                                    _object.name = "List";
                                    _object.AddComponent<JalveviaListUI>();
                                    _object.AddComponent<ItemBox>().dragTarget = _object.GetComponent<RectTransform>();
                                    Component parent = _object.transform.parent;
                                    parent.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
                                    parent.GetComponent<Canvas>().worldCamera = Camera.main;
                                }
                                


                            });
                            text3.text = "Mod List";
                            text3.color = Color.blue;
                            return;
                        }
                    }
                }
            }
            
        }

        if (scene.name == "UnitCreator_GamepadUI")
        {
            UnitEditorManager component = scene.GetRootGameObjects().ToList().Find(x => x.GetComponent<UnitEditorManager>() != null).GetComponent<UnitEditorManager>();
            Debug.LogWarning(component);
            foreach (var UNITBASE in QuasaVex.HelpLibrary.UnitBases)
            {
                if (UNITBASE.GetComponentInChildren<Unit>() && UNITBASE.GetComponentInChildren<Unit>().unitBlueprint != null)
                {
                    Debug.Log("Add Unit:" + UNITBASE.name +"successfully");
                    component.UnitBases = new List<UnitEditorManager.UnitBaseWrapper>(component.UnitBases)
                    {
                        new UnitEditorManager.UnitBaseWrapper
                        {
                            BaseDisplayName = UNITBASE.name,
                            UnitBaseBlueprint = UNITBASE.GetComponentInChildren<Unit>().unitBlueprint,
                            BaseIcon = UNITBASE.GetComponentInChildren<Unit>().unitBlueprint.Entity.SpriteIcon,
                            UnitBaseRestriction = default,
                        }
                    }.ToArray();

                }
            }
        }
    }

    private void YUI()
    {
        GameObject _object = Instantiate(UI, new Vector3(), new Quaternion(), new GameObject().transform);
    }
    
    private void List()
    {
        if (GameObject.Find("List"))
        {
            GameObject.Find("List").SetActive(true);
        }
        else
        {
            GameObject _object = Instantiate(UI, new Vector3(), new Quaternion(), new GameObject().transform);
            _object.name = "List";
            _object.AddComponent<JalveviaListUI>();
        }
        
    }
}
