/*
 * Adds a Show overload that sets a countdown on the popup before showing it; the popup must be a
 * TimedPopupDialog, or the cast throws.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using SpriteSDF = DraranorExtensions.SpriteSDF;

public class TimedDynamicDialog : DynamicDialog {
    public TimedDynamicDialog(Transform xForm) : base(xForm) { }

    public void Show(string header, string message, Sprite image, bool sdf, Action<int> result, float timeout, params string[] options) {
        ((TimedPopupDialog)popupDialog).SetTimeout(timeout);
        Show(header, message, image, sdf, result, options);
    }
}
