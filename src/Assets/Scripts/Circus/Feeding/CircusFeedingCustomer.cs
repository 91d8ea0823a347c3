/*
 * Drives one customer character in the feeding scene with DOTween, using its Animator and hand
 * bone. The State setter keeps the walking and idle triggers in step and raises OnStateChanged.
 * The two point-to-point Walk overloads set WALKING and switch to WAITING_ORDER when the move
 * ends, while the path overload follows a point list without changing State. Each walk keeps its
 * tween in _walkTween and passes the previous one to KillIfPlaying before it starts.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public enum CircusFeedingCustomerState
{
    STATE_WALKING,
    STATE_WAITING_ORDER,
    STATE_EATING_FOOD,
    STATE_THROWING_FOOD,
    NONE
}

public class CircusFeedingCustomer
{
    private CircusFeedingCustomerState _state;
    private string animatorStateString = "state";
    /// <summary>
    /// Holds the latest move or path tween, so the next Walk or StopWalkingAndGetCloser can stop it
    /// before starting its own.
    /// </summary>
    private Tween _walkTween;

    public CircusFeedingCustomer(Transform transform, CircusFeedingController controller)
    {
        this.transform = transform;

        FindHand(this.transform);

        animator = this.transform.GetComponent<Animator>();

        this.controller = controller;
        // The speed is copied once here, so later changes to controller.walkSpeed don't reach this
        // customer; the Walk overload that takes a speed can override it per call.
        walkSpeed = controller.walkSpeed;

        orderController = this.transform.GetComponent<SpriteOrderAndLayerController>();
    }

    public event CircusFeedingOnCustomerStateChangedEvent OnStateChanged;
    public delegate void CircusFeedingOnCustomerStateChangedEvent(CircusFeedingCustomerState state);

    public Transform transform { get; private set; }
    public Animator animator { get; private set; }
    public float walkSpeed { get; private set; }
    public CircusFeedingController controller { get; private set; }
    public Transform hand { get; private set; }
    public SpriteOrderAndLayerController orderController { get; private set; }

    public CircusFeedingCustomerState State
    {
        get { return _state; }

        private set
        {
            // Values outside the enum are rejected with a warning and leave the state and animator
            // as they were. NONE and the eating and throwing states are accepted but change no
            // triggers.
            if (Enum.IsDefined(typeof(CircusFeedingCustomerState), value))
            {
                _state = value;

                switch (value)
                {
                    case CircusFeedingCustomerState.STATE_WALKING:
                        animator.SetTrigger("walking");
                        // The opposite trigger is reset so that one set earlier but not yet
                        // consumed can't switch the animator back.
                        animator.ResetTrigger("idle");
                        break;
                    case CircusFeedingCustomerState.STATE_WAITING_ORDER:
                        animator.SetTrigger("idle");
                        animator.ResetTrigger("walking");
                        break;
                    case CircusFeedingCustomerState.STATE_EATING_FOOD:
                        break;
                    case CircusFeedingCustomerState.STATE_THROWING_FOOD:
                        break;
                }

                // The event fires for every accepted value, including one equal to the current
                // state, and only after the animator triggers are updated.
                if (OnStateChanged != null)
                    OnStateChanged(value);
            }
            else
            {
                Logger.Warning("Chosen state isn't defined in enum.");
            }
        }
    }

    private void FindHand(Transform characterTransform)
    {
        // Null if the character has no child at this path; nothing here checks for that.
        hand = characterTransform.Find("Telo/Ruka_2/stuff_ctrlr");
    }

    public Tween Walk(Transform endPoint, Transform startPoint = null)
    {
        _walkTween.KillIfPlaying(false);

        State = CircusFeedingCustomerState.STATE_WALKING;
        if (startPoint)
            transform.position = startPoint.position;

        var newScale = transform.localScale;
        // The sprite faces the direction of travel. For example, with localScale.x = -0.8 and the
        // end point to the right, x becomes 0.8.
        newScale.x = Mathf.Abs(newScale.x) * (endPoint.position.x > transform.position.x ? 1 : -1);
        transform.localScale = newScale;

        // This gives a constant speed, so 6 units at walkSpeed 2 take 3 s. If the customer is
        // already at the end point, the duration is 0.
        var duration = (transform.position - endPoint.position).magnitude/walkSpeed;

        _walkTween = transform.DOMove(endPoint.position, duration)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
                {
                    State = CircusFeedingCustomerState.STATE_WAITING_ORDER;
                }
            );
        // Returns an empty delayed call of the same length instead of the move, so callers wait on
        // or read Duration from a separate tween. The move itself stays in _walkTween.
        return DOVirtual.DelayedCall(duration, () => {});
    }

    /// <summary>
    /// Same as the overload above, but uses the speed passed in instead of walkSpeed.
    /// </summary>
    public Tween Walk(Transform endPoint, float speed, Transform startPoint = null)
    {
        _walkTween.KillIfPlaying(false);

        State = CircusFeedingCustomerState.STATE_WALKING;
        if (startPoint)
            transform.position = startPoint.position;

        var newScale = transform.localScale;
        newScale.x = Mathf.Abs(newScale.x) * (endPoint.position.x > transform.position.x ? 1 : -1);
        transform.localScale = newScale;

        var duration = (transform.position - endPoint.position).magnitude/speed;

        _walkTween = transform.DOMove(endPoint.position, duration)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
                {
                    State = CircusFeedingCustomerState.STATE_WAITING_ORDER;
                }
            );
        return DOVirtual.DelayedCall(duration, () => {});
    }

    public Tween Walk(Transform[] transformList, Vector3 scale, bool fromStart)
    {
        _walkTween.KillIfPlaying(false);

        // Needs at least one point. When fromStart is false, the path begins from wherever the
        // customer stands.
        if (fromStart)
            transform.position = transformList[0].position;

        var newScaleX = Mathf.Abs(scale.x);
        scale.x = newScaleX * (transformList[transformList.Length - 1].position.x > transform.position.x ? 1 : -1);
        transform.localScale = scale;

        float duration = 0;

        Stack<Vector3> pathList = new Stack<Vector3>();

        // The points are pushed from last to index 1, so ToArray returns them in pop order. For
        // example, points A, B, C give B, C, or A, B, C after the push below.
        for (int i = transformList.Length-1; i > 0; i--)
        {
            var position = transformList[i].position;
            pathList.Push(position);

            var nextPosition = transformList[i-1].position;
            // Time is summed over the segments between listed points. For example, points at x =
            // 0, 3 and 7 with walkSpeed 2 give 1.5 + 2 = 3.5 s.
            duration += (position-nextPosition).magnitude/walkSpeed;
        }

        // Point 0 is kept as a waypoint, but the distance from the current position to it is not
        // added to the duration.
        if (!fromStart)
        {
            pathList.Push(transformList[0].position);
        }

        return _walkTween = transform.DOPath(pathList.ToArray(), duration, PathType.CatmullRom, PathMode.Sidescroller2D)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
                { });
    }

    public Tween StopWalkingAndGetCloser(Transform positionToCome)
    {
        _walkTween.KillIfPlaying(false);

        // Walk sets WALKING and stores the new move. Its delayed call only supplies the duration,
        // so the 1.7x growth finishes as the customer arrives.
        var duration = Walk(positionToCome).Duration();
        return transform.DOScale(transform.localScale * 1.7f, duration).SetEase(Ease.Linear);
    }
}
