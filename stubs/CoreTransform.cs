// Stand-in for UnityEngine's Transform and RectTransform: a plain hierarchy with local and world
// position, rotation and scale (written from the game's callers).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        Vector3 localPositionValue;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        /// <summary>
        /// Matches only a direct child's exact name, whereas Unity's Find also takes
        /// slash-separated paths into deeper children.
        /// </summary>
        public Transform Find(string n) => children.Find(c => c.name == n);

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentValue == null ? inParent : parentValue.TransformPoint(inParent);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        /// <summary>Rotates about the object's own axes.</summary>
        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(new Vector3(x, y, z));

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (p != null) gameObject.MoveToScene(p.gameObject.sceneHandle);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            StandIn.ActiveChanged(gameObject, wasActive);
        }

        internal virtual void CopyFrom(Transform t)
        {
            localPositionValue = t.localPositionValue; localRotation = t.localRotation; localScale = t.localScale;
        }
        internal void TakeOver(Transform t)
        {
            CopyFrom(t);
            parentValue = t.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(t)] = this;
            children.AddRange(t.children);
            foreach (Transform c in children) c.parentValue = this;
        }
    }

    /// <summary>Keeps sizeDelta, anchors, pivot and anchoredPosition; its local position follows them
    /// inside a parent RectTransform, so on a screen-space overlay canvas world position is screen pixels.</summary>
    public sealed class RectTransform : Transform
    {
        Vector3 anchored;
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get => anchored; set => anchored = new Vector3(value.x, value.y, anchored.z); }

        RectTransform ParentRect => parent as RectTransform;
        Vector2 AnchorReference()
        {
            RectTransform p = ParentRect;
            if (p == null) return Vector2.zero;
            Vector2 size = p.rect.size, mid = (anchorMin + anchorMax) * 0.5f;
            return new Vector2((mid.x - p.pivot.x) * size.x, (mid.y - p.pivot.y) * size.y);
        }
        public override Vector3 localPosition
        {
            get { Vector2 r = AnchorReference(); return new Vector3(r.x + anchored.x, r.y + anchored.y, anchored.z); }
            set { Vector2 r = AnchorReference(); anchored = new Vector3(value.x - r.x, value.y - r.y, value.z); }
        }
        public Rect rect
        {
            get
            {
                RectTransform p = ParentRect;
                Vector2 size = sizeDelta;
                if (p != null) { Vector2 ps = p.rect.size; size += new Vector2((anchorMax.x - anchorMin.x) * ps.x, (anchorMax.y - anchorMin.y) * ps.y); }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r) { anchored = r.anchored; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; }
            else anchored = t.localPosition;
        }
    }

    /// <summary>
    /// Holds only position and size, whereas Unity's Rect also offers min, max, center, Contains
    /// and more.
    /// </summary>
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }
}
