// Stand-in for UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.UI (Button, Text, Slider),
// UnityEngine.EventSystems (pointer click and drag, ExecuteEvents) and TextMeshPro (TMPro.TextMeshProUGUI).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time are not serialized, as in Unity.
        [NonSerialized] internal List<UnityAction> calls = new List<UnityAction>();
        public void RemoveAllListeners() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// Only listeners added with AddListener run here; Unity's Invoke also runs the persistent
        /// listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (var call in calls.ToList()) call(); }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Button, this stub handles no pointer clicks, so a click sent through
    /// ExecuteEvents never reaches onClick.
    /// </summary>
    public class Button : Behaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
    }

    public class Text : Behaviour
    {
        [SerializeField] private string m_Text = "";
        public string text { get => m_Text; set => m_Text = value; }
    }

    public class Slider : Behaviour
    {
        [SerializeField] private float m_Value;
        /// <summary>
        /// Unity clamps this to the slider's range and raises onValueChanged; this stub stores any
        /// value and raises nothing.
        /// </summary>
        public float value { get => m_Value; set => m_Value = value; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta { get; set; }
    }

    // Hands an event to the handlers on a GameObject, as the EventSystem does for a click or a drag.
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler => (h, e) => h.OnDrag((PointerEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = target.GetComponents<T>();
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Length > 0;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        [UnityEngine.SerializeField] private string m_text = "";
        [UnityEngine.SerializeField] private UnityEngine.Color m_fontColor = new UnityEngine.Color(1f, 1f, 1f);
        public string text { get => m_text; set => m_text = value; }
        public UnityEngine.Color color { get => m_fontColor; set => m_fontColor = value; }
    }
}
