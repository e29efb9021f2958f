using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list of the game's notifications (DraranorMessages) on a menu. Each notification is shown
/// by a NotificationStub cloned from the first stub under this object, which stays hidden as the
/// template; a stub whose notification is removed goes back to a pool for the next one. While the
/// area is hidden it does not follow new notifications and catches up when shown again.
/// </summary>
public class NotificationArea : MonoBehaviour
{
    NotificationStub template;
    readonly List<NotificationStub> shown = new List<NotificationStub>();
    readonly Stack<NotificationStub> pool = new Stack<NotificationStub>();
    bool interactable = true;

    /// <summary>
    /// True while no notification is shown.
    /// </summary>
    public bool empty
    {
        get { return shown.Count == 0; }
    }

    void Awake()
    {
        template = GetComponentInChildren<NotificationStub>(true);
        if (template != null)
        {
            template.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        DraranorMessages.notificationAdded += OnNotificationAdded;

        // Highest priority first, so the list is in priority order.
        DraranorMessages.Notification[] notes = DraranorMessages.GetNotifications(true);
        if (notes != null)
        {
            foreach (DraranorMessages.Notification note in notes)
            {
                OnNotificationAdded(note);
            }
        }
    }

    void OnDisable()
    {
        DraranorMessages.notificationAdded -= OnNotificationAdded;
    }

    public void EnableInteraction(bool enable)
    {
        interactable = enable;
        foreach (NotificationStub stub in shown)
        {
            stub.EnableInteraction(enable);
        }
    }

    /// <summary>
    /// A notification that replaces one with the same id takes over that one's stub.
    /// </summary>
    void OnNotificationAdded(DraranorMessages.Notification note)
    {
        if (template == null)
        {
            return;
        }

        foreach (NotificationStub shownStub in shown)
        {
            if (shownStub.notification == note)
            {
                return;
            }
            if (shownStub.notification != null && shownStub.notification.id == note.id)
            {
                shownStub.Show(note);
                return;
            }
        }

        NotificationStub stub = pool.Count > 0 ? pool.Pop() : CreateStub();
        stub.transform.SetAsLastSibling();
        shown.Add(stub);
        stub.Show(note);
        stub.EnableInteraction(interactable);
    }

    /// <summary>
    /// The clone is switched on once so its Awake binds its parts before Show uses them.
    /// </summary>
    NotificationStub CreateStub()
    {
        NotificationStub stub = Instantiate(template, template.transform.parent);
        stub.onRemoved += OnStubRemoved;
        stub.gameObject.SetActive(true);
        return stub;
    }

    void OnStubRemoved(NotificationStub stub)
    {
        if (shown.Remove(stub))
        {
            pool.Push(stub);
        }
    }
}
