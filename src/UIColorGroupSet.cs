/*
 * Keeps several independent color groups in sync every frame, in the editor too, and lets callers
 * set them by index.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIColorGroupSet : MonoBehaviour {
    [SerializeField]
    UIColorGroup.ColorGroup[] colorGroups = new UIColorGroup.ColorGroup[0];

    void Update () {
        for (int i = 0; i < colorGroups.Length; i++) {
            if (colorGroups[i] == null) {
                continue;
            }
            colorGroups[i].SyncColor();
        }
    }

    public void SetColor(Color color, int index) {
        colorGroups[index].SetColor(color);
    }

    /// <summary>
    /// colors must have at least as many entries as colorGroups, or colors[i] throws; extra entries
    /// are ignored.
    /// </summary>
    public void SetColors(Color[] colors) {
        for (int i = 0; i < colorGroups.Length; i++) {
            SetColor(colors[i], i);
        }
    }
}
