// Stand-in for UnityEngine.UI selectables (Selectable, Navigation, Button, Toggle, Scrollbar) (Unity UI): state and events, explicit navigation.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        /// <summary>
        /// Unity's Horizontal (1) and Vertical (2) modes are left out; Automatic keeps Unity's
        /// value 3.
        /// </summary>
        [Flags]
        public enum Mode { None = 0, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Animator animator { get { return GetComponent<Animator>(); } }

        // As Unity: not interactable when a parent CanvasGroup is not.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        // Follows explicit navigation links; other modes would search the layout, which is not modelled.
        public virtual void OnMove(AxisEventData eventData)
        {
            if (navigation.mode != Navigation.Mode.Explicit) return;
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = navigation.selectOnLeft; break;
                case MoveDirection.Right: next = navigation.selectOnRight; break;
                case MoveDirection.Up: next = navigation.selectOnUp; break;
                case MoveDirection.Down: next = navigation.selectOnDown; break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        /// <summary>
        /// Any pointer button presses the button, unlike Unity, which reacts only to the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set { if (on == value) return; on = value; onValueChanged.Invoke(on); }
        }

        /// <summary>
        /// Any pointer button flips the toggle, and no ToggleGroup is consulted, unlike in Unity.
        /// </summary>
        void Flip() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
    }

    public class Scrollbar : Selectable
    {
        float v;
        /// <summary>
        /// Clamped to 0 to 1 as in Unity, but no change event fires.
        /// </summary>
        public float value { get { return v; } set { v = Mathf.Clamp01(value); } }
    }
}
