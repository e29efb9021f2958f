// Stand-in for UnityEngine.EventSystems.UIBehaviour and EventSystem (Unity UI): the current event system and its selected object.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem last;
        GameObject selected;
        bool selecting;

        // The last enabled one; when it is gone, any active and enabled one.
        public static EventSystem current
        {
            get { if (last == null || !last.isActiveAndEnabled) last = FindObjectOfType<EventSystem>(); return last; }
            set { last = value; }
        }
        protected override void OnEnable() { base.OnEnable(); last = this; }
        protected override void OnDisable() { if (last == this) last = null; base.OnDisable(); }

        // As Unity: the current event system runs its first enabled input module once a frame.
        protected virtual void Update()
        {
            if (current != this) return;
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                if (m.isActiveAndEnabled) { m.Process(); break; }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }
        public bool alreadySelecting { get { return selecting; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting || selected == this.selected) return;
            selecting = true;
            try
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }
    }
}
