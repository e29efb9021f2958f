// Stand-in for UnityEngine.RectTransform (Unity engine): a UI transform holding its rectangle values.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) { sizeDelta = r.sizeDelta; pivot = r.pivot; }
        }

        // Anchors stay at the parent's centre, so the anchored position is measured from the parent rectangle's centre.
        Vector2 AnchorReference()
        {
            RectTransform p = parentT as RectTransform;
            if (p == null) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference(); }
            set { Vector2 a = value + AnchorReference(); localPosition = new Vector3(a.x, a.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public void GetWorldCorners(Vector3[] corners)
        {
            // A null or short array throws here, whereas Unity logs an error and returns, leaving
            // the array as it was.
            if (corners == null || corners.Length < 4) throw new ArgumentException("corners needs 4 elements");
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }
}
