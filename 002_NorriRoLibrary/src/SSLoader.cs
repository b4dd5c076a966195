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
    public GameObject UI;

    public SSLoader() => SceneManager.sceneLoaded += SceneLoaded;

    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name.ToLower().Contains("menu") && GameObject.Find("Mod List") is null && GameObject.Find("Canvas") is GameObject gbj)
        {
            foreach (var UIButton in gbj.GetComponentsInChildren<Button>())
                if (UIButton.gameObject.name == "Quit")
                {
                    var gameObject3 = Object.Instantiate(UIButton.gameObject);
                    gameObject3.name = "Mod List";
                    gameObject3.transform.parent = UIButton.transform.parent;
                    gameObject3.transform.SetSiblingIndex(UIButton.transform.GetSiblingIndex());
                    TMPro.TextMeshProUGUI tMPro = gameObject3.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>();
                    tMPro.GetComponent<LocalizeText>().LocaleID = "Mod List";
                    gameObject3.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                    gameObject3.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                    {
                        if (gameObject3.transform.parent.parent.parent.Find("List"))
                            gameObject3.transform.parent.parent.parent.Find("List").gameObject.SetActive(true);
                        else
                        {
                            GameObject gb = Object.Instantiate(UI, new Vector3(), Quaternion.identity, gameObject3.transform.parent.parent.parent);
                            gb.name = "List";
                            var list = gb.AddComponent<JalveviaListUI>();
                            var v = gb.AddComponent<ItemBox>();
                            v.dragTarget = gb.GetComponent<RectTransform>();
                            list.itemPrefab = gb.transform.Find("Item").gameObject;
                            list.listBody = gb.transform.Find("Body");
                            list.itemSelector = gb.transform.Find("Selector").GetComponent<RectTransform>();
                            list.infoText = gb.GetComponentInChildren<Text>();
                            list.scale = Vector3.one;
                            gb.transform.parent.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
                            gb.transform.parent.GetComponent<Canvas>().worldCamera = Camera.main;
                        }
                    });
                    tMPro.text = "Mod List";
                    tMPro.color = Color.blue;
                    return;
                }
        }
        if (scene.name == "UnitCreator_GamepadUI")
        {
            var unitEditorManager = scene.GetRootGameObjects().ToList().Find(x => x.GetComponent<UnitEditorManager>()).GetComponent<UnitEditorManager>();
            Debug.LogWarning(unitEditorManager);

            foreach (var obj in HelpLibrary.UnitBases)
                if (obj.GetComponentInChildren<Unit>() && obj.GetComponentInChildren<Unit>().unitBlueprint != null)
                {
                    Debug.Log("Add Unit:"+obj.name + "successfully");
                    unitEditorManager.UnitBases = new List<UnitEditorManager.UnitBaseWrapper>(unitEditorManager.UnitBases) { new UnitEditorManager.UnitBaseWrapper() { BaseDisplayName = obj.name, UnitBaseBlueprint = obj.GetComponentInChildren<Unit>().unitBlueprint, BaseIcon = obj.GetComponentInChildren<Unit>().unitBlueprint.Entity.SpriteIcon, UnitBaseRestriction = Landfall.TABS.CharacterItem.UnitBaseRestrictions.None} }.ToArray();
                }
        }
    }
}
