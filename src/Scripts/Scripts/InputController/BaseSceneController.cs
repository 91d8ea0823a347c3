/*
 * Reads the left mouse button or touch each frame, keeps the current and previous pointer screen
 * positions, and adds up drag movement in both screen and world space. After that it calls the
 * virtual SUpdate hook, so subclasses see one consistent snapshot of the input. On the release
 * frame, the position and drag totals are cleared only after SUpdate has run. The class also
 * offers collider hit tests at the pointer, and a finger tutorial that appears after a DOTween
 * delay.
 */
using DG.Tweening;
using Extensions;
using OBTAVEL_Tutorials;
using System;
using UnityEngine;

public class BaseSceneController : MonoBehaviour
{
    /// <summary>
    /// Both positions are null before any press and after a release; on the press frame prev equals
    /// curr, so the first delta is zero.
    /// </summary>
    protected Vector2? prevMouseScreenPos { get; private set; }
    protected Vector2? currMouseScreenPos { get; private set; }
    protected Vector2 dragDeltaVectorWorld { get; private set; }
    protected Vector2 dragDeltaVectorScreen { get; private set; }
    /// <summary>
    /// Path length, not displacement: dragging 10 units right and then 10 left leaves
    /// dragDeltaVectorWorld at zero, while this field reaches 20.
    /// </summary>
    protected float dragDeltaWorld { get; private set; }
    protected float dragDeltaScreen { get; private set; }
    protected bool mouseDown { get; private set; }
    protected bool mouseDrag { get; private set; }
    protected bool mouseUp { get; private set; }
    protected GameObject draggableObject { get; set; }
    protected Vector3 draggableStartPosition { get; set; }
    private Tween _helperDelayTween;
    private FingerTutorial _fingerTutorial;

    [SerializeField] private float _helperDelayDuration = 4f;

    protected Vector2 GetMouseDeltaWorld()
    {
        // Converts both screen positions through Camera.main and subtracts them; it gives zero
        // whenever either position is missing.
        return (prevMouseScreenPos == null || currMouseScreenPos == null)
            ? Vector2.zero
            : (Vector2) (Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value) -
                         Camera.main.ScreenToWorldPoint(prevMouseScreenPos.Value));
    }

    protected Vector2 GetMouseDeltaScreen()
    {
        return (prevMouseScreenPos == null || currMouseScreenPos == null)
            ? Vector2.zero
            : currMouseScreenPos.Value - prevMouseScreenPos.Value;
    }

    public void HideFingerTutorial()
    {
        // Cancels any pending delayed show, so an earlier ShowFingerTutorial call can't make a
        // tutorial pop up later.
        _helperDelayTween.KillIfPlaying(false);

        if (_fingerTutorial != null)
        {
            _fingerTutorial.Hide();
        }
    }


    public void ShowFingerTutorial(TutorialPrimitiveBase primitive, Action OnShowTutorial = null, float? delay = null)
    {
        // Hiding first means at most one delayed tutorial is pending at a time.
        HideFingerTutorial();
        // A null delay falls back to the serialized default of 4 s; ignoreTimeScale is false, so
        // the wait scales with Time.timeScale.
        _helperDelayTween = DOVirtual.DelayedCall(delay == null ? _helperDelayDuration : (float) delay, () =>
        {
            _fingerTutorial = new FingerTutorial(primitive);
            _fingerTutorial.Play();
            if (OnShowTutorial != null)
            {
                OnShowTutorial();
            }
        }, false);
    }

    protected Collider2D TouchedColliderWorld()
    {
        // Unlike TouchedColliderScreen, this one maps pixels to world space first; the screen
        // variant only matches colliders placed in pixel coordinates.
        return currMouseScreenPos == null ? null : Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value));
    }

    protected Collider2D TouchedColliderScreen()
    {
        return currMouseScreenPos == null ? null : Physics2D.OverlapPoint(currMouseScreenPos.Value);
    }

    protected bool IsTouchingColliderWorld(Collider2D collider2d)
    {
        return TouchedColliderWorld() == collider2d;
    }

    protected bool IsTouchingColliderScreen(Collider2D collider2d)
    {
        return TouchedColliderScreen() == collider2d;
    }

    private void Update()
    {
        mouseDown = Input.GetMouseButtonDown(0);
        mouseDrag = Input.GetMouseButton(0);
        mouseUp = Input.GetMouseButtonUp(0);

        if (mouseDown)
        {
            // GetMouseButton is also true on the press frame, so the drag block below runs in the
            // same frame and sets prev to this same position.
            currMouseScreenPos = Input.mousePosition;
        }

        if (mouseDrag)
        {
            prevMouseScreenPos = currMouseScreenPos;
            currMouseScreenPos = Input.mousePosition;
            Vector2 deltaWorld = GetMouseDeltaWorld();
            Vector2 deltaScreen = GetMouseDeltaScreen();
            dragDeltaVectorWorld += deltaWorld;
            dragDeltaVectorScreen += deltaScreen;
            dragDeltaScreen += deltaScreen.magnitude;
            dragDeltaWorld += deltaWorld.magnitude;
        }

        // Runs before the reset, so on the release frame subclasses still read the final position
        // and the full drag totals.
        SUpdate();

        if (mouseUp)
        {
            currMouseScreenPos = null;
            prevMouseScreenPos = null;
            dragDeltaVectorWorld = Vector2.zero;
            dragDeltaVectorScreen = Vector2.zero;
            dragDeltaScreen = 0;
            dragDeltaWorld = 0;
        }
    }

    protected virtual void SUpdate()
    {
    }
}
