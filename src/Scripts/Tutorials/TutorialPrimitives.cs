/*
 * Defines the finger gestures a FingerTutorial can play. Each Animate places the finger at the
 * start of its gesture and returns one pass of it, which TutorialPrimitiveBase.Play wraps in a
 * looping sequence. Tap presses in place, Drag glides along a line or a path, and DragNDrop
 * presses, carries and lets go. VelbeLia.Tutorials.Drag is a path Drag whose pass always lasts 1.2
 * s.
 */
using DG.Tweening;
using OBTAVEL_Tutorials;
using UnityEngine;

/// <summary>A finger tap on a target (an object, followed where it goes, or a point).</summary>
public class Tap : TutorialPrimitiveBase
{
    private readonly Transform _target;
    private readonly Vector3 _point;
    private readonly bool _holdFinger;

    public Tap(Transform target, bool holdFinger = false)
    {
        _target = target;
        _holdFinger = holdFinger;
    }

    public Tap(Vector2 point, bool holdFinger = false)
    {
        _point = point;
        _holdFinger = holdFinger;
    }

    protected override Tween Animate(Transform finger)
    {
        // A target that is set and not destroyed is used; otherwise the point is used, which stays
        // at the origin when the Transform constructor was used. Its position is read once, when
        // play starts, and kept for every loop.
        finger.position = _target ? _target.position : _point;
        finger.localScale = Vector3.one;
        // One pass is a 0.25 s press down to scale 0.8, then a 0.25 s release back to 1 unless the
        // finger is held, then a 0.5 s pause. That makes 1 s per pass, or 0.75 s when held.
        Sequence press = DOTween.Sequence().Append(finger.DOScale(0.8f, 0.25f));
        if (!_holdFinger)
            press.Append(finger.DOScale(1f, 0.25f));
        return press.AppendInterval(0.5f);
    }
}

/// <summary>A finger moving along a path: from one object to another, or through points.</summary>
public class Drag : TutorialPrimitiveBase
{
    private readonly Transform _from;
    private readonly Transform _to;
    private readonly Vector3[] _points;
    private readonly float _duration;

    public Drag(Transform from, Transform to, float duration)
    {
        _from = from;
        _to = to;
        _duration = duration;
    }

    public Drag(Vector3[] points, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
    {
        _points = points;
        _duration = duration;
    }

    protected override Tween Animate(Transform finger)
    {
        // _points is null only when the drag was built from two transforms; their positions are
        // read here, when play starts.
        if (_points == null)
        {
            finger.position = _from.position;
            return finger.DOMove(_to.position, _duration).SetEase(Ease.InOutSine);
        }

        // DOPath runs from the current position through every point, so placing the finger on the
        // first point makes the first leg zero length.
        finger.position = _points[0];
        return finger.DOPath(_points, _duration).SetEase(Ease.InOutSine);
    }
}

/// <summary>A finger pressing on one place, carrying to another and letting go there.</summary>
public class DragNDrop : TutorialPrimitiveBase
{
    private readonly Transform _fromTransform;
    private readonly Transform _toTransform;
    private readonly Vector3 _from;
    private readonly Vector3 _to;
    private readonly float _duration;

    public DragNDrop(Vector3 from, Vector3 to, float duration)
    {
        _from = from;
        _to = to;
        _duration = duration;
    }

    public DragNDrop(Transform from, Transform to, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
    {
        _fromTransform = from;
        _toTransform = to;
        _duration = duration;
    }

    protected override Tween Animate(Transform finger)
    {
        // Transforms are used when they are set and alive; with the Vector3 constructor they are
        // null, so the fixed points are used.
        finger.position = _fromTransform ? _fromTransform.position : _from;
        finger.localScale = Vector3.one;
        // One pass lasts 0.2 + duration + 0.2 + 0.3 s, so a duration of 1 gives 1.7 s.
        return DOTween.Sequence()
            .Append(finger.DOScale(0.8f, 0.2f))
            .Append(finger.DOMove(_toTransform ? _toTransform.position : _to, _duration).SetEase(Ease.InOutSine))
            .Append(finger.DOScale(1f, 0.2f))
            .AppendInterval(0.3f);
    }
}

namespace VelbeLia.Tutorials
{
    /// <summary>The cafe kitchen's finger drag: through the places of some objects, or from one point to another.</summary>
    public class Drag : global::Drag
    {
        /// <summary>
        /// Every pass of this drag takes 1.2 s, however many points it has.
        /// </summary>
        private const float DURATION = 1.2f;

        /// <summary>
        /// Positions are copied when the gesture is built, so objects that move later are not
        /// followed.
        /// </summary>
        public Drag(Transform[] points) : base(System.Array.ConvertAll(points, point => point.position), DURATION)
        {
        }

        /// <summary>
        /// The two Vector2 points become Vector3 points with a z of 0.
        /// </summary>
        public Drag(Vector2 from, Vector2 to) : base(new Vector3[] { from, to }, DURATION)
        {
        }
    }
}
