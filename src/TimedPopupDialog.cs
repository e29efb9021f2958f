/*
 * Popup dialog that wires its Confirm and Dismiss buttons to results 1 and 0. Once SetTimeout
 * gives a positive time, it counts down in unscaled time and dismisses with -1 when the time runs
 * out.
 */
using UnityEngine;
using UnityEngine.UI;
using TextOrComponent = DraranorExtensions.TextOrComponent;

public class TimedPopupDialog : PopupDialog {
    public Image timerImage;
    public Text timerText;

    private float timer;
    private float timerMax;

    internal void SetTimeout(float timeout) {
        timer = timerMax = timeout;
    }

    private void Awake() {
        base.Awake();
        var dialogXform = transform;
        var button = dialogXform.Find("Dialog/Options/Confirm").GetComponent<Button>();
        button.onClick.AddListener(() => DismissWithResult(1));
        button = dialogXform.Find("Dialog/Options/Dismiss").GetComponent<Button>();
        button.onClick.AddListener(() => DismissWithResult(0));
    }

    private void Update() {
        base.Update();
        if (timer > 0) {
            timer -= Time.unscaledDeltaTime;
            if (timer <= 0) {
                DismissWithResult(-1);
            } else {
                if (timerImage != null) { timerImage.fillAmount = timer / timerMax; }
                // Shows the remaining whole seconds rounded up: 2.3 s left displays 3, and 0.4 s
                // displays 1.
                if (timerText != null) { timerText.text = ((int)(timer+1)).ToString(); }
            }
        }
    }
}
