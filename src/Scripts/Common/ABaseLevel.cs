using System;
using UnityEngine;

namespace VelbeLia.Common
{
    /// <summary>
    /// Base of the level controllers that work with touches: Awake and Start hand on to InitAwake and InitStart,
    /// and each frame the pointer becomes OnTouchDown, OnTouch (while held) or OnTouchUp. It keeps the object taken
    /// at the touch and can drag it.
    /// </summary>
    public abstract class ABaseLevel : MonoBehaviour
    {
        protected GameObject _takenObject;
        protected Vector3 _oldPos;
        protected bool _isDragable;

        private Vector3 _lastPointerWorld;

        private void Awake()
        {
            InitAwake();
        }

        private void Start()
        {
            InitStart();
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _lastPointerWorld = PointerWorld();
                OnTouchDown();
            }
            else if (Input.GetMouseButton(0))
            {
                OnTouch();
            }

            if (Input.GetMouseButtonUp(0))
                OnTouchUp();

            _lastPointerWorld = PointerWorld();
        }

        protected virtual void InitAwake() { }
        protected virtual void InitStart() { }
        protected virtual void OnTouchDown() { }
        protected virtual void OnTouch() { }
        protected virtual void OnTouchUp() { }

        private static Vector3 PointerWorld()
        {
            return Camera.main == null ? Vector3.zero : Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }

        /// <summary>Takes the object under the pointer, remembering where it was; the callback runs only when one was hit.
        /// A touch on nothing takes nothing: the object taken before is let go and nothing is dragged.</summary>
        protected void TakeObject(Action onTaken = null)
        {
            Collider2D hit = Physics2D.OverlapPoint(PointerWorld());
            _takenObject = hit ? hit.gameObject : null;
            if (!hit)
            {
                _isDragable = false;
                return;
            }

            _oldPos = _takenObject.transform.position;
            if (onTaken != null)
                onTaken();
        }

        /// <summary>Lets the taken object go: the callback still sees it, then it is forgotten. Nothing happens when nothing was taken.</summary>
        protected void ReleaseObject(Action onReleased = null)
        {
            if (!_takenObject)
                return;

            if (onReleased != null)
                onReleased();
            _takenObject = null;
        }

        /// <summary>Moves the taken object to the pointer.</summary>
        protected void DragItem()
        {
            if (!_takenObject)
                return;

            Vector3 pointer = PointerWorld();
            _takenObject.transform.position = new Vector3(pointer.x, pointer.y, _oldPos.z);
        }

        /// <summary>How far the pointer moved in the world since the last frame.</summary>
        protected Vector2 GetMouseDeltaWorld()
        {
            return PointerWorld() - _lastPointerWorld;
        }
    }

    /// <summary>Base of the spawners: Start hands on to InitStart; the pool is this object's children.</summary>
    public abstract class ABasePool : MonoBehaviour
    {
        private void Start()
        {
            InitStart();
        }

        protected virtual void InitStart() { }

        /// <summary>A free element of the pool (an inactive child), made active; null when all are out.</summary>
        public IPoolElement GetObjectFromPool()
        {
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                    continue;

                IPoolElement element = child.GetComponent<IPoolElement>();
                if (element == null)
                    continue;

                element.SetActiveObject(true);
                return element;
            }

            return null;
        }
    }
}

/// <summary>An element of a spawner's pool, switched on when it is handed out.</summary>
public interface IPoolElement
{
    void SetActiveObject(bool activeState);
}
