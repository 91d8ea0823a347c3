using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using System;

/// <summary>
/// Public class FairCustomer - класс для покупателя.
/// </summary>
public class FairCustomer
{
    /// <summary>
    /// Public delegate FairFindOnCustomerStateChangedEvent - событие на смену состояния покупателя.
    /// </summary>
    public delegate void FairFindOnCustomerStateChangedEvent(CircusFeedingCustomerState state);
    /// <summary>
    /// Событие OnStateChanged - событие на смену состояния покупателя. Вызывается когда состояние меняется.
    /// </summary>
    public event FairFindOnCustomerStateChangedEvent OnStateChanged;

    /// <summary>
    /// Transform transform - трансформ покупателя.
    /// </summary>
    public Transform transform { get; private set; }
    /// <summary>
    /// Animator animator - анимация покупателя.
    /// </summary>
    public Animator animator { get; private set; }
    /// <summary>
    /// float walkSpeed - скорость ходьбы.
    /// </summary>
    public float walkSpeed { get; private set; }
    /// <summary>
    /// FairFindController controller - контроллер покупателя.
    /// </summary>
    public FairFindController controller { get; private set; }
    /// <summary>
    /// Transform hand - кисть покупателя.
    /// </summary>
    public Transform hand{ get; private set; }
    /// <summary>
    /// SpriteOrderAndLayerController orderController - контроллер сортировки покупателя.
    /// </summary>
    public SpriteOrderAndLayerController orderController { get; private set; }

    /// <summary>
    /// CircusFeedingCustomerState FairCustomerState - состояния покупателя.
    /// </summary>
    public CircusFeedingCustomerState FairCustomerState
    {
        get { return _fairCustomerState; }
        private set
        {
            // A value outside the enum, such as a cast integer, is only logged: the field, the
            // animator and the event are left untouched.
            if (Enum.IsDefined(typeof(CircusFeedingCustomerState), value))
            {
                _fairCustomerState = value;
                switch (value)
                {
                    case CircusFeedingCustomerState.STATE_WALKING:
                        // Each state sets its own trigger and resets the other, since a trigger
                        // left set would fire its transition later. Other states change no
                        // animation.
                        animator.SetTrigger("walking");
                        animator.ResetTrigger("idle");
                        break;
                    case CircusFeedingCustomerState.STATE_WAITING_ORDER:
                        animator.SetTrigger("idle");
                        animator.ResetTrigger("walking");
                        break;
                    default:
                        break;
                }

                // Raised after the field is stored, so listeners reading FairCustomerState see the
                // new value. It fires even when the state is unchanged.
                if (OnStateChanged != null)
                {
                    OnStateChanged.Invoke(value);
                }
            }
            else
            {
                Logger.Warning("Chosen state isn't defined in enum.");
            }
        }
    }
    /// <summary>
    /// CircusFeedingCustomerState _fairCustomerState - состояния покупателя.
    /// </summary>
    private CircusFeedingCustomerState _fairCustomerState;


    /// <summary>
    /// Конструктор FairCustomer(Transform transform, FairFindController controller) - создает нового покупателья.
    /// </summary>
    /// <param name="transform">Трансформ покупателя.</param>
    /// <param name="controller">Контроллер покупателя.</param>
    public FairCustomer(Transform transform, FairFindController controller)
    {
        // walkSpeed is copied from the controller only here, so a later change to
        // controller.walkSpeed doesn't reach this customer.
        this.transform = transform;
        animator = transform.GetComponent<Animator>();
        this.controller = controller;
        walkSpeed = controller.walkSpeed;
        orderController = transform.GetComponent<SpriteOrderAndLayerController>();
    }

    /// <summary>
    /// Tween _walkTween - твин ходьбы покупателя.
    /// </summary>
    private Tween _walkTween;

    /// <summary>
    /// Tween Walk(Transform[] transformList, Vector3 scale, bool fromStart) - проиграть анимацию ходьбы.
    /// </summary>
    /// <param name="transformList">Набор точек маршрута.</param>
    /// <param name="scale">Габарит предметов для зала.</param>
    /// <returns></returns>
    public Tween Walk(Transform[] transformList, Vector3 scale, bool fromStart)
    {
        // Kills any walk still running, so two paths never drive the same transform.
        _walkTween.KillIfPlaying();

        if (fromStart)
        {
            transform.position = transformList[0].position;
        }

        // Keeps the size but turns the customer to face the last point. Example: scale.x 0.4 gives
        // 0.4 when the last point is to the right and -0.4 when it is to the left.
        float modulus = Mathf.Abs(scale.x); //переворачиваем маршрут, если покупатель идет справа-налево
        scale.x = modulus * ((transformList[transformList.Length - 1].position.x > transform.position.x) ? 1 : -1);
        transform.localScale = scale;


        float sumDistanceTime = 0;
        Stack<Vector3> transformTurnedList = new Stack<Vector3>();
        // Points are pushed from last to index 1, so the stack pops them in route order, and the
        // duration is path length over walkSpeed. Example: points at x 0, 3 and 6 with speed 1.5
        // give 2 + 2 = 4 s. Index 0 is left out because with fromStart the customer already stands
        // on it.
        for (int i = transformList.Length - 1; i > 0; i--) //считаем точки и суммарное время перемещения
        {
            Vector3 currentPoint = transformList[i].position;
            transformTurnedList.Push(currentPoint);
            Vector3 nextPoint = transformList[i - 1].position;
            sumDistanceTime += (currentPoint - nextPoint).magnitude / walkSpeed; //(magnitude - длина вектора)
        }
        // Without fromStart, index 0 becomes the first path point and the leg from the current
        // position to it is added to the time.
        if (!fromStart) transformTurnedList.Push(transformList[0].position); //возвращаем покупателья в начальную точку
        if (!fromStart) sumDistanceTime += (transformList[0].position - transform.position).magnitude / walkSpeed;

        // Linear ease keeps the speed constant. The tween is kept so the next Walk can kill it.
        // transformList needs at least one point.
        return _walkTween = transform
            .DOPath(transformTurnedList.ToArray(), sumDistanceTime, PathType.CatmullRom, PathMode.Sidescroller2D)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
            });
    }
}
