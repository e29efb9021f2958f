// Stand-in for UnityEngine.EventSystems.EventTrigger and EventTriggerType (Unity UI): entries whose callbacks run for the matching event.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { Drag = 5, BeginDrag = 13, EndDrag = 14 }

    /// <summary>
    /// Only the three drag events reach the entries here, while Unity's EventTrigger also handles
    /// pointer, select, move, submit and other events.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.Drag;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> entries = new List<Entry>();

        public List<Entry> triggers { get { return entries; } set { entries = value ?? new List<Entry>(); } }

        void Run(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in entries.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { Run(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Run(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Run(EventTriggerType.EndDrag, eventData); }
    }
}
