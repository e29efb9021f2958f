// Stand-in for UnityEngine.EventSystems input modules (Unity UI): the axis and button names held; the base module sends no events.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        protected BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            AxisEventData d = new AxisEventData(eventSystem) { moveVector = new Vector2(x, y) };
            if (x * x + y * y < moveDeadZone * moveDeadZone) d.moveDir = MoveDirection.None;
            else if (System.Math.Abs(x) > System.Math.Abs(y)) d.moveDir = x > 0 ? MoveDirection.Right : MoveDirection.Left;
            else d.moveDir = y > 0 ? MoveDirection.Up : MoveDirection.Down;
            return d;
        }
    }

    public abstract class PointerInputModule : BaseInputModule { }

    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string submitButton { get; set; } = "Submit";

        /// <summary>
        /// Reads no input and sends no event, where Unity's StandaloneInputModule sends pointer,
        /// move and submit events each frame.
        /// </summary>
        public override void Process() { }
    }
}
