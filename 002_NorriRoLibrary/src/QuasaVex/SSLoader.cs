/*
 * Persistent component on the hidden Loader object that Main creates. It holds the UI prefab taken
 * from the embedded bundle and uses the same selection logic as JalveviaListUI: one click selects
 * an item, and clicking it again runs its trigger.
 */
using Landfall.TABS;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuasaVex
{
    public class SSLoader : MonoBehaviour
    {
        private void Awake()
        {
            
        }

        private void Start()
        {
            // Keeps the GameObject alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
        }
        /// <summary>
        /// Set by Main.LibraryStart to the first GameObject in the embedded bundle.
        /// </summary>
        public GameObject UI;
        private void Item_OnClickCallback(ItemData data)
        {
            // A second click on the selected item runs its trigger; a click on any other item
            // selects that item instead.
            if (this.selectedItem == data)
            {
                if (data != null)
                {
                    data.trigger.Execute(null, data, null);
                }
            }
            else
            {
                this.SetItemData(data);
            }
        }

        void SetItemData(ItemData data)
        {
            if (data == null)
            {
                this.ClearSelectedItem();
            }
            else
            {
                this.selectedItem = data;
                this.itemSelector.SetParent(data.listItem.transform);
                this.itemSelector.anchoredPosition = Vector2.zero;
                // An empty info string leaves the earlier text in place.
                if (data.info != "")
                {
                    this.infoText.text = data.info;
                }
            }
        }

        /// <summary>
        /// itemSelector and infoText must be assigned before any selection call, because both this
        /// method and SetItemData dereference them.
        /// </summary>
        void ClearSelectedItem()
        {
            this.selectedItem = null;
            this.itemSelector.SetParent(base.gameObject.transform);
            this.itemSelector.anchoredPosition = Vector2.zero;
            this.infoText.text = "";
        }

        public RectTransform itemSelector;

        public Text infoText;

        private ItemData selectedItem;
    }
}
