/*
 * Forwards Awake, OnEnable, Start and OnDisable to UnityEvents wired in the inspector, so scene
 * objects can react to this object's lifecycle without code.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonoEventListener : MonoBehaviour
{
    // Editor hook ups for unity events
    public UnityEvent awake;
    public UnityEvent onEnable;
    public UnityEvent start;
    public UnityEvent onDisable;

    private void Awake()
    {
        // A field left unassigned is skipped rather than invoked.
        if (awake != null)
        {
            awake.Invoke();
        }
    }

    private void OnEnable()
    {
        if (onEnable != null)
        {
            onEnable.Invoke();
        }
    }

    private void Start()
    {
        if (start != null)
        {
            start.Invoke();
        }
    }

    private void OnDisable()
    {
        if (onDisable != null)
        {
            onDisable.Invoke();
        }
    }
}
