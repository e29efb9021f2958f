/*
 * Turns drag and tap input on a UI rect into discrete step requests along one axis. Drag deltas
 * move a signed offset. When the offset passes incrementRadius, onDirectionIncrement is asked to
 * step: if it accepts, the offset wraps by twice the radius, and if it refuses, the offset is held
 * at the radius. A released drag keeps its last delta as velocity, which Update damps while
 * springing the offset back toward zero. Pointer down/up timing, travel and position decide
 * whether a release counts as a tap on the centred item, reported through onFocusClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using static UnityEngine.RectTransform;

public class SnapListController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{

    public Axis cycleAxis = Axis.Horizontal;
    /// <summary>
    /// position is the signed offset from rest; refVelocity and refSettle hold SmoothDamp state for
    /// velocity and position respectively.
    /// </summary>
    float position, velocity, refVelocity, refSettle;
    public Action onFocusClick = null;

    [SerializeField] float incrementRadius = 200.0f;
    [SerializeField] float velocityDampRate = 0.15f;
    [SerializeField] float incrementSettleRate = 0.2f;
    [SerializeField] bool tapNavigation = false;
    [SerializeField] bool reverseInput = false;

    /// <summary>
    /// Called with +1 or -1; returning false refuses the step. The default accepts every step.
    /// </summary>
    public Func<int, bool> onDirectionIncrement = (direction) => true;

    int axis => (int)cycleAxis;

    bool dragging = false;
    public bool pause = false;

    RectTransform rect;
    /// <summary>
    /// Lower edge of the rect on the chosen axis in screen coordinates, when the pivot is centred.
    /// </summary>
    float posZero => rect.position[axis] - (rect.sizeDelta[axis] / 2);

    //Public properties

    //The total scrolled distance (can be outside scrollable area)
    public float progression => (position / incrementRadius) / 2;

    void Awake()
    {
        rect = transform as RectTransform;
    }

    void Update()
    {
        // While paused, all motion is cleared every frame, so unpausing always starts from rest.
        if (pause)
        {
            velocity = position = 0f;
            dragging = false;
            return;
        }

        if (!dragging)
        {
            velocity = Mathf.SmoothDamp(velocity, 0.0f, ref refVelocity, velocityDampRate);
            position = Mathf.SmoothDamp(position + velocity, 0.0f, ref refSettle, incrementSettleRate);
        }

        // Example with radius 200: a position of 230 requests +1. If accepted, position becomes
        // 230 - 400 = -170, so the content appears to continue from the other side.
        if (Mathf.Abs(position) > incrementRadius)
        {
            int dir = (int)Mathf.Sign(position);
            if (onDirectionIncrement(dir))
            {
                position -= incrementRadius * 2 * dir;
            }
            else
            {
                position = Mathf.Clamp(position, -incrementRadius, incrementRadius);
                velocity = 0;
            }
        }
    }

    public void OnDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0f;
            dragging = false;
            return;
        }

        // Without reverseInput, dragging toward positive screen coordinates lowers the offset.
        position += reverseInput ? e.delta[axis] : -e.delta[axis];
    }

    public void OnBeginDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0f;
            dragging = false;
            return;
        }

        dragging = true;
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0f;
            dragging = false;
            return;
        }

        // Only the final frame's delta becomes fling velocity.
        velocity = reverseInput ? e.delta[axis] : -e.delta[axis];
        dragging = false;
    }

    public void OnPointerClick(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0f;
            dragging = false;
            return;
        }

        if (!tapNavigation || dragging || pause)
        {
            return;
        }

        // Distance of the tap from posZero along the axis. Only taps farther than incrementRadius
        // request a step, in the direction of the distance's sign, and the callback's answer is
        // ignored here.
        float dist = e.position[axis] - posZero;

        if (onDirectionIncrement != null && Mathf.Abs(dist) > incrementRadius)
        {
            onDirectionIncrement((int)Mathf.Sign(dist));
        }
    }

    public float clickTravelThreshold = 32.0f;
    public float clickTimingThreshold = 0.15f;

    float pointerDownTime;
    Vector2 pointerDownPos;

    public void OnPointerDown(PointerEventData e)
    {
        pointerDownTime = Time.time;
        pointerDownPos = e.position;
    }

    public void OnPointerUp(PointerEventData e)
    {
        if (onFocusClick == null)
        {
            return;
        }

        // A release counts as a focus click only if it is quick, its squared travel is below
        // clickTravelThreshold, and it lies within incrementRadius of posZero.
        bool timingEedible = Time.time - pointerDownTime < clickTimingThreshold;
        bool travelEdible = (pointerDownPos - e.position).sqrMagnitude < clickTravelThreshold;

        bool posEdible = Mathf.Abs(e.position[axis] - posZero) < incrementRadius;

        if (timingEedible && travelEdible && posEdible)
        {
            onFocusClick();
        }
    }
}
