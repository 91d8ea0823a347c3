using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

namespace OBTAVEL_Tutorials
{
    /// <summary>A finger gesture a tutorial shows (a tap, a drag, ...): it animates the finger and can loop.</summary>
    public abstract class TutorialPrimitiveBase
    {
        private int _loops = 1;
        private LoopType _loopType = LoopType.Restart;

        public TutorialPrimitiveBase SetLoops(int loops, LoopType loopType = LoopType.Restart)
        {
            _loops = loops;
            _loopType = loopType;
            return this;
        }

        /// <summary>Puts the finger at the gesture's start and returns the tween of one gesture.</summary>
        protected abstract Tween Animate(Transform finger);

        internal Tween Play(Transform finger)
        {
            return DOTween.Sequence().Append(Animate(finger)).SetLoops(_loops, _loopType);
        }
    }

    /// <summary>Shows a finger (the tutorial hand prefab) performing a gesture, until it ends or is hidden.</summary>
    public class FingerTutorial
    {
        private const string FINGER_PREFAB = "Game/Prefabs/handTutorial";
        private static readonly List<FingerTutorial> _shown = new List<FingerTutorial>();

        private readonly TutorialPrimitiveBase _primitive;
        private GameObject _finger;
        private Tween _tween;

        public FingerTutorial(TutorialPrimitiveBase primitive)
        {
            _primitive = primitive;
            _finger = Object.Instantiate(Resources.Load<GameObject>(FINGER_PREFAB));
            _finger.SetActive(false);
        }

        public bool IsPlaying
        {
            get { return _tween != null && _tween.IsActive(); }
        }

        /// <summary>The finger, to size or place it before it plays.</summary>
        public Transform FingerTransform
        {
            get { return _finger ? _finger.transform : null; }
        }

        public void Play()
        {
            if (!_finger)
                return;
            _tween.KillIfPlaying();
            _finger.SetActive(true);
            _shown.Add(this);
            _tween = _primitive.Play(_finger.transform).OnComplete(Hide);
        }

        public void Hide()
        {
            var tween = _tween;
            _tween = null;
            tween.Kill();
            _shown.Remove(this);
            if (_finger)
                Object.Destroy(_finger);
            _finger = null;
        }

        /// <summary>Hides every finger being shown.</summary>
        public static void HideAll()
        {
            foreach (var finger in _shown.ToArray())
                finger.Hide();
        }
    }
}
