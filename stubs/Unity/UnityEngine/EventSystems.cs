// Stand-in for UnityEngine.EventSystems (EventSystem, PointerEventData, handler interfaces, EventTrigger).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; internal set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerDown = 2 }

    /// <summary>On a pointer-down, invokes the entries of that type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray()) if (entry.eventID == EventTriggerType.PointerDown) entry.callback.Invoke(eventData);
        }
        public List<Entry> triggers { get; set; } = new List<Entry>();
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }
    }
}
