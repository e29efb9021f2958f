/*
 * Shows two debug text lines that any code can write through the static fields. Update clears each
 * line when its flag is set, and LateUpdate copies the text and colours into the first two child
 * Text components.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugCanvas : MonoBehaviour {

    public static string line1;
    public static string line2;

    public static Color color1 = Color.white;
    public static Color color2 = Color.white;

    UnityEngine.UI.Text[] labels;

    public bool clear1OnUpdate = true;
    public bool clear2OnUpdate = true;

    void Awake()
    {
        labels = GetComponentsInChildren<Text>();
    }

    void Update()
    {
        if (clear1OnUpdate)
        {
            // Cleared early in the frame, so a line shows only text written after this point in
            // the same frame, while a line left uncleared keeps its last value.
            line1 = string.Empty;
        }
        if (clear2OnUpdate)
        {
            line2 = string.Empty;
        }
    }

    void LateUpdate()
    {
        labels[0].color = DebugCanvas.color1;
        labels[0].text = DebugCanvas.line1;

        labels[1].color = DebugCanvas.color2;
        labels[1].text = DebugCanvas.line2;
    }
}
