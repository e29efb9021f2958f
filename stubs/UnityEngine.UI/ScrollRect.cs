// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): content, viewport, scroll position and velocity held; no layout or inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 position;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Vector2 velocity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public bool dragging { get; private set; }

        public Vector2 normalizedPosition
        {
            get { return position; }
            // Stored as given and reported inside the setter; Unity derives the position from the
            // content and viewport bounds and fires onValueChanged from its late update.
            set
            {
                if (value == position) return;
                position = value;
                if (verticalScrollbar != null) verticalScrollbar.value = value.y;
                onValueChanged.Invoke(value);
            }
        }
        public float horizontalNormalizedPosition { get { return position.x; } set { normalizedPosition = new Vector2(value, position.y); } }
        public float verticalNormalizedPosition { get { return position.y; } set { normalizedPosition = new Vector2(position.x, value); } }

        /// <summary>
        /// Any pointer button starts a drag, while Unity's ScrollRect ignores all but the left
        /// button.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { if (IsActive()) { dragging = true; velocity = Vector2.zero; } }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }
    }
}
