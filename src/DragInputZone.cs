/*
 * Turns drags and taps on a UI rect into discrete step events along one axis. Drag deltas
 * accumulate into value; on release the last frame's delta becomes a fling velocity that decays
 * while value eases back to zero. Once value passes incrementSize, onDirectionIncrement decides
 * whether to step: accepted steps wrap value to the other side, refused ones clamp it at the edge.
 * Taps divide the rect into thirds, with the middle raising onClick and the outer thirds raising
 * onShiftClick.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class DragInputZone : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler
{
    public RectTransform.Axis cycleAxis = RectTransform.Axis.Horizontal;
    public float incrementSize;
    [SerializeField]
    private float velocityDampTime;
    [SerializeField]
    private float incrementSettleTime;
    /** < 0, decrement; > 0, increment */
    public Func<int, bool> onDirectionIncrement = direction => true;
    private float value;
    private float velocity;
    private float refVelocity;
    private float refSettle;
    public Action onClick;
    public Action<int> onShiftClick;
    private int axis { get { return (int)cycleAxis; } }
    [SerializeField]
    private bool tapNavigation;
    [SerializeField]
    private bool reverseInput;
    private bool dragging;
    private RectTransform rect;

    private float posZero
    {
        get
        {
            // Lower edge of the rect along the axis in world units, assuming the pivot is centred
            // on sizeDelta.
            return transform.position[axis] - rect.sizeDelta[axis] / 2;
        }
    }

    private float third
    {
        get
        {
            return rect.sizeDelta[axis] / 3;
        }
    }

    public float progression
    {
        get
        {
            // Maps value from -incrementSize..incrementSize onto -0.5..0.5; for example, value
            // equal to incrementSize gives 0.5.
            return value / incrementSize / 2;
        }
    }
    
    
    private void Awake()
    {
        rect = transform as RectTransform;
    }

    private void Update()
    {
        if (!dragging)
        {
            // Velocity decays first, then is added to value while value is eased towards zero, so
            // a fling carries on briefly before settling.
            velocity = Mathf.SmoothDamp(velocity, 0, ref refVelocity, velocityDampTime);
            value = Mathf.SmoothDamp(value + velocity, 0, ref refSettle, incrementSettleTime);
        }

        if (Mathf.Abs(value) > incrementSize)
        {
            int direction = (int)Mathf.Sign(value);
            if (onDirectionIncrement(direction))
            {
                // Shifting by two increments continues the motion from the opposite side: with
                // incrementSize 100, a value of 105 becomes -95.
                value -= incrementSize * 2 * direction;
            }
            else
            {
                value = Mathf.Clamp(value, -incrementSize, incrementSize);
            }
        }
    }

    public void OnDrag(PointerEventData e)
    {
        // Deltas are negated unless reverseInput is set, so dragging towards lower coordinates
        // raises value.
        value += !reverseInput ? -e.delta[axis] : e.delta[axis];        
    }

    public void OnBeginDrag(PointerEventData e)
    {
        dragging = true;
    }

    public void OnEndDrag(PointerEventData e)
    {
        // Only the final frame's delta is used as the fling velocity.
        velocity = !reverseInput ? -e.delta[axis] : e.delta[axis];
        dragging = false;
    }

    public void OnPointerClick(PointerEventData e)
    {        
        if (!tapNavigation || dragging)
            return;

        // With width 300 and posZero 0, a tap at 250 gives floor(250/100) - 1 = 1, and a tap at
        // 150 gives 0, the middle third.
        var relativeClickIndex = Mathf.FloorToInt((e.position[axis] - posZero) / third) - 1;

        if (relativeClickIndex == 0)
        {        
            if(onClick != null)
                onClick();
        }
        else
        {
            if (onShiftClick != null)
                onShiftClick(relativeClickIndex);
        }
    }
}
