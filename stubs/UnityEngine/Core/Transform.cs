// Stand-in of the Unity engine (UnityEngine): Transform, a real parent-child hierarchy with local
// and world position, rotation and scale; RectTransform holds its layout values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // There is no check that p is this transform or one of its descendants, so a parent
            // loop can form. Unity refuses such a parent.
            if (p == parentValue) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.ActiveChanged(go, was);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        // Used when a RectTransform replaces the plain Transform of an object.
        internal void CopyHierarchyFrom(Transform old)
        {
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentValue = this;
            old.children.Clear();
            CopyValuesFrom(old);
            old.destroyed = true;
        }
        internal virtual void CopyValuesFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
        }

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        public Vector3 localEulerAngles { get => localRotationValue.eulerAngles; set => localRotationValue = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPositionValue);
            set => localPositionValue = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the scales axis by axis and ignores any rotation between the levels. With a
        /// rotated child under a parent with unequal scales, the result can differ from Unity's
        /// lossyScale, which Unity derives from the whole world matrix.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = localScaleValue;
                return parentValue == null ? s : Vector3.Scale(parentValue.lossyScale, s);
            }
        }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        /// <summary>
        /// Never set by this stub, unlike Unity, which sets it to true whenever the position,
        /// rotation, scale or parent changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space space) => position += space == Space.Self ? TransformDirection(t) : t;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler, Space space = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space space = Space.Self) => Rotate(new Vector3(x, y, z), space);
        public void Rotate(Vector3 axis, float angle, Space space = Space.Self)
        {
            if (space == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
        }
        public void LookAt(Transform target) => LookAt(target.position);

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform root => parentValue == null ? this : parentValue.root;
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentValue) if (t == p) return true;
            return false;
        }
        public int GetSiblingIndex() => parentValue == null ? Engine.RootIndex(this) : parentValue.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place in this stub, while Unity reorders root objects
            // within the scene.
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        // The anchored position is the local position while the anchors meet at the parent's pivot.
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }

        Vector2 ParentSize()
        {
            if (parent is RectTransform p) return p.rect.size;
            return new Vector2(Screen.width, Screen.height);
        }

        public Rect rect
        {
            get
            {
                var spread = anchorMax - anchorMin;
                var ps = spread == Vector2.zero ? Vector2.zero : ParentSize();
                var size = new Vector2(ps.x * spread.x + sizeDelta.x, ps.y * spread.y + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var ps = ParentSize();
            var d = sizeDelta;
            d[i] = size - ps[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = d;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            var min = anchorMin; var max = anchorMax; var d = sizeDelta; var p = anchoredPosition;
            min[axis] = max[axis] = end ? 1 : 0;
            d[axis] = size;
            p[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min; anchorMax = max; sizeDelta = d; anchoredPosition = p;
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }

        internal override void CopyValuesFrom(Transform other)
        {
            base.CopyValuesFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta;
            }
        }
    }
}
