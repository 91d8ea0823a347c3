// Stand-in for Unity's Transform and RectTransform: a hierarchy with local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        internal void CopyFrom(Transform o)
        {
            _parent = o._parent; _localPosition = o._localPosition; _localRotation = o._localRotation; _localScale = o._localScale;
            _children.AddRange(o._children);
            foreach (var c in _children) c._parent = this;
            if (_parent != null) _parent._children[_parent._children.IndexOf(o)] = this;
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int i) => _children[i];
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);
        public void SetSiblingIndex(int i)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(i, 0, _parent._children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in _children.ToList()) c.SetParent(null); }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            if (p != null && p.IsChildOf(this))
            {
                // Unity refuses a parent that would put the object under itself.
                Debug.LogError($"Cannot set the parent of {name} to itself or one of its children");
                return;
            }
            var wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                // This multiplies scales axis by axis and ignores any rotation between levels,
                // while Unity derives lossyScale from the full world matrix, so a rotated parent
                // gives a different local scale here than in Unity.
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            var isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.ActiveChanged(gameObject, isActive);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var part in path.Split('/'))
            {
                cur = cur._children.FirstOrDefault(c => c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }
        public Transform FindChild(string name) => Find(name);

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : _parent.rotation.inverse * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = rotation.inverse * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void Translate(Vector3 d) => position += rotation * d;
        public void Translate(Vector3 d, Space space) => position += space == Space.World ? d : rotation * d;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler) => _localRotation = _localRotation * Quaternion.Euler(euler);
        public void Rotate(Vector3 euler, Space space) { if (space == Space.World) rotation = Quaternion.Euler(euler) * rotation; else Rotate(euler); }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in _children.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }
        /// <summary>The first component of the type on this object (searched whether active or not) or on an active descendant.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants().Where(t => t == this || includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject._components).Where(c => !c._destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject._components).Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, while Unity's GetComponentInParent without its
            // includeInactive argument only returns components on active objects.
            for (var t = this; t != null; t = t._parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    /// <summary>A UI transform; anchoredPosition is its local position, sizeDelta its size.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>The pivot's position from the anchor point in the parent's rectangle.</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint();
            set { var a = AnchorPoint(); localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z); }
        }
        Vector2 AnchorPoint()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var r = p.rect; var mid = (anchorMin + anchorMax) / 2;
            // The midpoint of the anchors is used as the reference point; Unity instead places it
            // between anchorMin and anchorMax according to the pivot, so the two agree only when
            // the anchors coincide or the pivot is centred.
            return new Vector2(r.x + mid.x * r.width, r.y + mid.y * r.height);
        }
        /// <summary>
        /// These are plain stored values with no effect on position or size, whereas in Unity
        /// setting either offset moves the edges and so changes anchoredPosition and sizeDelta.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// The size is taken from sizeDelta alone; Unity adds the span between the anchors in the
        /// parent's rectangle, so stretched anchors give a smaller rectangle here, and
        /// SetSizeWithCurrentAnchors below shares that difference.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
        public enum Axis { Horizontal, Vertical }
    }
}
