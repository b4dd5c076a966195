/*
 * Holds a list entry's data and handles its pointer input. A click on an ItemScript sends its
 * ItemData up the hierarchy to any Item_OnClickCallback method, and a drag on an ItemBox moves
 * dragTarget's anchored position by the pointer's movement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuasaVex
{
    public class ItemData
    {
        public string title;
        public string info;
        public BoltHook trigger;
        public GameObject listItem;
    }

    public class ItemScript : MonoBehaviour, IPointerClickHandler
    {
        public ItemData data;

        public void OnPointerClick(PointerEventData eventData)
        {
            base.SendMessageUpwards("Item_OnClickCallback", this.data);
        }
    }

    public class ItemBox : MonoBehaviour, IDragHandler
    {
        public RectTransform dragTarget;

        public void OnDrag(PointerEventData eventData)
        {
            this.dragTarget.anchoredPosition += eventData.delta;
        }
    }
}
