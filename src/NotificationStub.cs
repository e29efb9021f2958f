/*
 * Drives one on-screen notification card. Show binds it to a notification, fills text and icon,
 * and plays the Appear trigger. Taps and the close button route back into the notification's
 * callbacks and removal. When the notification is removed, the card plays Dismiss, or deactivates
 * at once if it is already inactive. OnDisable with no bound notification resets the icon and
 * raises onRemoved, so the owner can reuse or drop the card.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NotificationStub : MonoBehaviour {
    /// <summary>
    /// image shows plain icons and sdfImage shows SDF icons; currentImage points at whichever one
    /// the bound notification's icon asks for.
    /// </summary>
    Image image, sdfImage, currentImage;
    Text message, tapMessage;
    Button stubButton, dismissButton;
    Animator anim;
    /// <summary>
    /// The sprite image had in the prefab, restored in OnDisable so a reused card doesn't keep the
    /// last fetched icon.
    /// </summary>
    Sprite defaultImageSprite;

    [System.NonSerialized]
    public DraranorMessages.Notification notification;
    public event Action<NotificationStub> onRemoved;
    public event Action<NotificationStub> onSelected;

    void Awake () {
        anim = GetComponent<Animator>();
        // Every child lookup assumes a Root child holding Image, SDFImage, Text, TapText and
        // Close; a missing child throws here.
        Transform root = transform.Find("Root");
        image = root.Find("Image").GetComponent<Image>();
        defaultImageSprite = image.sprite;
        sdfImage = root.Find("SDFImage").GetComponent<SdfImage>();
        message = root.Find("Text").GetComponent<Text>();
        tapMessage = root.Find("TapText").GetComponent<Text>();
        stubButton = root.GetComponent<Button>();
        dismissButton = root.Find("Close").GetComponent<Button>();

        stubButton.onClick.AddListener(OnSelected);
        // Wrapped in a lambda because the click listener takes no arguments, so clicks use
        // Dismiss's default of true.
        dismissButton.onClick.AddListener(() => Dismiss());
    }

    void OnEnable() {
        Translation.onUpdateTranslationTable += RefreshTranslations;
    }

    void OnDisable() {
        Translation.onUpdateTranslationTable -= RefreshTranslations;

        // A card disabled while still bound keeps its notification and skips the reset, so
        // onRemoved fires only after OnNotificationRemoved has cleared it.
        if (notification != null) {
            return;
        }

        image.sprite = defaultImageSprite;
        sdfImage.sprite = null;

        if (onRemoved != null) {
            onRemoved(this);
        }
    }

    void OnDestroy() {
        if (notification != null) {
            notification.onRemove -= OnNotificationRemoved;
        }
    }

    public void Show(DraranorMessages.Notification note) {
        notification = note;
        notification.onRemove += OnNotificationRemoved;
        notification.onUpdate += OnNotificationUpdated;
        // Text and icon are filled before activating, so the first visible frame already shows
        // this notification.
        OnNotificationUpdated();
        gameObject.SetActive(true);
        // Clearing a pending Dismiss trigger lets a card reused mid-dismiss play Appear instead of
        // dismissing again.
        anim.ResetTrigger("Dismiss");
        anim.SetTrigger("Appear");
    }

    void RefreshTranslations() {
        // Unity's overloaded == is true for a destroyed component, so events that fire after
        // destruction stop here.
        if (this == null) {
            return;
        }

        if (notification == null) {
            return;
        }

        message.text = notification.GetTitle();
        tapMessage.text = notification.GetSubTitle();
    }

    void OnNotificationUpdated() {
        if (this == null) {
            return;
        }

        if (notification == null) {
            return;
        }

        bool sdf = notification.icon.sdf;
        currentImage = sdf ? sdfImage : image;
        currentImage.color = notification.icon.color;

        // Both images stay hidden until the icon is ready, so the previous sprite doesn't show
        // while the fetch runs.
        sdfImage.enabled = false;
        image.enabled = false;

        RefreshTranslations();

        // Persistent notifications get no close button, matching Dismiss, which ignores them.
        dismissButton.gameObject.SetActive(!notification.persist);

        // Captured so the fetch callback can tell whether the card was rebound or freed before the
        // sprite arrived.
        DraranorMessages.Notification note = notification;
        if (!string.IsNullOrEmpty(notification.icon.url)) {
            DraranorMessages.imageCache.FetchSprite(notification.icon.url, (sprite) => {
                if (this == null || notification != note) {
                    return;
                }
                // A failed fetch still shows currentImage, with whatever sprite it already had.
                if (sprite != null) {
                    currentImage.sprite = sprite;
                }
                currentImage.enabled = true;
            });
        }
        else {
            // With no URL the plain image is shown with its current sprite, even when the icon is
            // marked SDF.
            image.enabled = true;
        }
    }

    void OnNotificationRemoved() {
        if (this == null) {
            return;
        }

        if (notification != null) {
            notification.onRemove -= OnNotificationRemoved;
        }

        // Cleared before the branches below so that OnDisable takes its reset-and-notify path.
        notification = null;

        // Active cards animate out. SetActive(false) on an inactive object raises no OnDisable, so
        // it is called directly to reset the card and raise onRemoved.
        if (isActiveAndEnabled) {
            anim.SetTrigger("Dismiss");
        }
        else {
            this.gameObject.SetActive(false);
            this.OnDisable();
        }
    }

    public void Dismiss(bool removeNotification = true) {
        if (notification == null || notification.persist) {
            return;
        }

        // onDismiss runs first, while the notification is still bound.
        if (notification.onDismiss != null) {
            notification.onDismiss();
        }

        // true removes the notification through DraranorMessages by id; false calls the
        // notification's own OnRemove instead.
        if (removeNotification) {
            DraranorMessages.RemoveNotification(notification.id);
        }
        else {
            notification.OnRemove();
        }
    }

    void OnSelected () {
        // onSelected fires even for an unbound card, because it comes before the null check.
        if (onSelected != null) {
            onSelected(this);
        }

        if (notification == null) {
            return;
        }

        if (notification.onTap != null) {
            notification.onTap();
        }

        // autoCancel removes the notification by id once onTap has run.
        if (notification.autoCancel) {
            DraranorMessages.RemoveNotification(notification.id);
        }
    }

    public void EnableInteraction(bool enable) {
        stubButton.interactable = dismissButton.interactable = enable;
    }
}
