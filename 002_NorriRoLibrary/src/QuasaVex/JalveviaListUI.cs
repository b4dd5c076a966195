/*
 * Builds a vertical list of selectable rows from a prefab and shows the selected item's info text.
 * AddCell and AddItem create one row per item, place each 35 units below the previous one, and
 * store the row on the item so selection can move the selector onto it. Clicking an unselected
 * item selects it; clicking the item that is already selected runs its trigger hook.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace QuasaVex
{
    public class JalveviaListUI : MonoBehaviour
    {
        /// <summary>
        /// Wraps the trigger string in the hook returned by BoltHelper.CreateHook, then adds the
        /// row through AddItem.
        /// </summary>
        public void AddCell(string title, string info, string trigger)
        {
            ItemData item = new ItemData
            {
                title = title,
                info = info,
                trigger = BoltHelper.CreateHook(trigger, false)
            };
            this.AddItem(item);
        }
        public void AddItem(ItemData item)
        {
            this.targetList.Add(item);
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.itemPrefab);
            gameObject.transform.SetParent(this.listBody);
            Debug.Log("A1");
            gameObject.GetComponentInChildren<TextMeshProUGUI>().text = item.title;
            Debug.Log("A5");
            gameObject.GetComponent<ItemScript>().data = item;
            Debug.Log("A6");
            gameObject.transform.localPosition = this.position;
            Debug.Log("A7");
            gameObject.transform.localScale = this.scale;
            Debug.Log("A8");
            // Moves the slot for the next row downward; starting from y = 0, rows land at 0, −35,
            // −70 and so on.
            this.position.y = this.position.y - 35f;
            Debug.Log("A2");
            // SetItemData reads listItem to parent the selector, so an item must go through
            // AddItem before it can be selected.
            item.listItem = gameObject;
            Debug.Log("A3");
        }

		private void Awake()
		{

		}

		private void Start()
		{
            Debug.Log("A1");
            // Selects the first item added before Start, or clears the selection when the list is
            // empty.
            this.SetItemData(this.targetList.Count > 0 ? this.targetList[0] : null);
            Debug.Log("A");
		}

		private void Item_OnClickCallback(ItemData data)
		{
			// A second click on the same item executes its trigger instead of selecting it again.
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

		private void SetItemData(ItemData data)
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
				// An empty info string leaves the previous item's text in infoText.
				if (data.info != "")
				{
					this.infoText.text = data.info;
				}
			}
		}

		private void ClearSelectedItem()
		{
			this.selectedItem = null;
			// Parents the selector back to this object so that it no longer sits on any row.
			this.itemSelector.SetParent(base.gameObject.transform);
			this.itemSelector.anchoredPosition = Vector2.zero;
			this.infoText.text = "";
		}

		private void Update()
        {
			
        }
        public List<ItemData> targetList = new List<ItemData>();

		public GameObject itemPrefab;

		public Transform listBody;

		public RectTransform itemSelector;

		public Text infoText;

		public AudioSource sound;

		public Vector3 scale;

		public Vector3 position;

		private ItemData selectedItem;
    }
}
