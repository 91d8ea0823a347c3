// Stand-in for Unity's UI and events: graphics hold their data; a Button's onClick runs when the pointer is
// pressed and released over it while it is active and interactable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        public void RemoveAllListeners() => Clear();
        protected abstract void Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => _listeners.Add(a);
        public void RemoveListener(UnityAction a) => _listeners.Remove(a);
        protected override void Clear() => _listeners.Clear();
        public void Invoke()
        {
            foreach (var l in _listeners.ToList())
                try { l(); } catch (Exception e) { Engine.ReportException(e); }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => _listeners.Add(a);
        public void RemoveListener(UnityAction<T0> a) => _listeners.Remove(a);
        protected override void Clear() => _listeners.Clear();
        public void Invoke(T0 arg)
        {
            foreach (var l in _listeners.ToList())
                try { l(arg); } catch (Exception e) { Engine.ReportException(e); }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
        public bool preserveAspect;
        /// <summary>
        /// Empty in this stub, while Unity resizes the element to the sprite's pixel size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        /// <summary>
        /// This falls back to an Image on the same object when targetGraphic is not an Image, while
        /// Unity's image property returns only targetGraphic cast to Image, null otherwise.
        /// </summary>
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }

        internal virtual void Click() { }

        /// <summary>The screen-pixel rectangle of a UI element: an overlay canvas is laid out in pixels, other canvases in world units.</summary>
        public static Rect ScreenRect(RectTransform rt)
        {
            var canvas = rt.GetComponentInParent<Canvas>();
            Vector3 a = rt.TransformPoint(rt.rect.position), b = rt.TransformPoint(rt.rect.position + rt.rect.size);
            var cam = canvas != null ? canvas.worldCamera ?? Camera.main : null;
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay && cam != null)
            {
                a = cam.WorldToScreenPoint(a);
                b = cam.WorldToScreenPoint(b);
            }
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }

        /// <summary>The frontmost active, interactable selectable under a screen point.</summary>
        internal static Selectable At(Vector2 screen) =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Selectable>())
                .Where(b => !b._destroyed && b.enabled && b.interactable && b.transform is RectTransform rt && ScreenRect(rt).Contains(screen))
                .OrderByDescending(b => b.GetComponentInParent<Canvas>()?.sortingOrder ?? 0).FirstOrDefault();
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override void Click() => onClick.Invoke();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
        internal override void Click() => isOn = !isOn;
    }

    /// <summary>
    /// Only the settings are held here; children are never arranged, whereas Unity lays them out in
    /// a grid of these cells.
    /// </summary>
    public class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
}
