/*
 * Pushes one color onto a list of UI graphics and Shadow effects, in play mode and in the editor.
 * SyncColor writes only when color differs from the last value it wrote, so the per-frame Update
 * call costs little when nothing changes. SetColor and the Add methods sync at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIColorGroup : MonoBehaviour {
    [System.Serializable]
    public class ColorGroup {
        public Color color = Color.white;
        /// <summary>
        /// Starts as white, so a group whose color is white has nothing to push until color
        /// changes.
        /// </summary>
        Color lastColor = Color.white; // only set on SyncColor
        public List<Graphic> elements = new List<Graphic>();
        public List<Shadow> shadows = new List<Shadow>();

        public void SyncColor() {
            if (lastColor == color) {
                return;
            }

            for (int i = 0; i < elements.Count; i++) {
                // Null entries, such as unassigned or destroyed slots, are skipped.
                if (elements[i] == null) {
                    continue;
                }
                elements[i].color = color;
            }

            for (int i = 0; i < shadows.Count; i++) {
                if (shadows[i] == null) {
                    continue;
                }
                shadows[i].effectColor = color;
            }

            lastColor = color;
        }

        public void SetColor(Color color) {
            this.color = color;
            SyncColor();
        }

        public void AddElement(Graphic element) {
            elements.Add(element);
            SyncColor();
        }

        public void AddShadow(Shadow shadow) {
            shadows.Add(shadow);
            SyncColor();
        }
    }

    [SerializeField]
    ColorGroup colorGroup;

    void Awake() {
        // Replaces any serialized group with an empty white one when the component wakes.
        colorGroup = new ColorGroup();
    }

    void Update () {
        colorGroup.SyncColor();
    }
}
