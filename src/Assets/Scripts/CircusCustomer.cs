/*
 * Wraps a character's transform and animator as a customer with an order. The order is either
 * passed in or drawn at random using the controller's ingredient settings. Walk moves the
 * character linearly toward a point at the controller's walk speed and turns it to face that way.
 * ReceiveOrder marks the food as taken, asks the controller for the next customer, plays the joy
 * animation, then walks back to the controller's start point. The name-only constructor sets no
 * transform or animator, so walking and animation need one of the first two constructors.
 */
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public class CircusCustomer {
    public CircusCustomer(Transform transform, CircusSorterController controller) {
        this.transform = transform;
        FindHand(this.transform);
        Name = transform.name;
        animator = this.transform.GetComponent<Animator>();
        this.controller = controller;
        walkSpeed = controller.walkSpeed;
        orderedFood = GetRandomOrder();
    }
    
    public CircusCustomer(Transform transform, CircusSorterController controller, CircusSorterOrder order) {
        this.transform = transform;
        FindHand(this.transform);
        Name = transform.name;
        animator = this.transform.GetComponent<Animator>();
        this.controller = controller;
        walkSpeed = controller.walkSpeed;
        orderedFood = order;
    }

    public CircusCustomer(string name, CircusSorterController controller, CircusSorterOrder order) {
        Name = name;
        this.controller = controller;
        walkSpeed = controller.walkSpeed;
        orderedFood = order;
    }

    private string _name;
    public string Name {
        // Reads the transform's name when a transform exists, otherwise the stored name.
        get => transform ? transform.name : _name;
        private set {
            if (transform) {
                transform.name = value;
            }

            _name = value;
        }
    }

    public Transform transform { get; private set; }
    public Animator animator { get; private set; }
    public float walkSpeed { get; private set; }

    public CircusSorterOrder orderedFood { get; set; }

    public CircusSorterController controller { get; private set; }

    public Transform hand { get; private set; }

    public bool IsWalking { 
        get => animator.GetBool("isWalking"); 
        private set => animator.SetBool("isWalking", value);
    }

    public float PlayJoy() {
        animator.SetTrigger("happy");
        // The joy clip length both times the laugh sound at its midpoint and is returned so
        // callers can wait for the animation.
        var time = animator.GetCurrentClipLength("joy_2_foot");
        
        DOVirtual.DelayedCall(time/2f, () => {
            AudioPlayer.Instance.Play(new string[]{"Smex 1", "smex 2"}[Random.Range(0, 2)], 0f);
        });
        
        return time;
    }
    
    private void FindHand(Transform characterTransform) {
        hand = characterTransform.Find("Telo/Ruka_2/stuff_ctrlr");
    }

    public Tween Walk(Transform endPoint, Transform startPoint = null) {
        IsWalking = true;

        if (startPoint) {
            transform.position = startPoint.position;
            transform.localScale = startPoint.localScale;
        }

        var scale = transform.localScale;
        // Keeps the scale magnitude and sets only its sign to face the target, e.g. x = -2 with
        // the end point to the right becomes 2.
        scale.x = Mathf.Abs(scale.x) * (endPoint.position.x > transform.position.x ? 1 : -1);
        transform.localScale = scale;
        
        // Duration is distance over speed, e.g. 6 units at walkSpeed 2 gives 3 seconds.
        var time = (transform.position - endPoint.position).magnitude / walkSpeed;

        transform.DOMove(endPoint.position, time).SetEase(Ease.Linear).OnComplete(() => {
            IsWalking = false;
        });
        
        // Returns an empty delayed call of the same duration so callers can wait for arrival;
        // killing it does not stop the move.
        return DOVirtual.DelayedCall(time, (() => {  }));
    }

    public CircusSorterOrder GetRandomOrder() {
        // Integer Random.Range excludes the upper bound, so each index lies in 0..count-1.
        var foodTypeIndex = Random.Range(0, System.Enum.GetNames(typeof(CircusSorterFoodType)).Length);
        var bunIndex = Random.Range(0, System.Enum.GetNames(typeof(CircusSorterBunsColor)).Length);
        var sauceIndex = Random.Range(0, System.Enum.GetNames(typeof(CircusSorterSauce)).Length);
        var ingridients = new List<CircusSorterIngridient>();
        
        // Meat is removed from the pool, so it is never drawn as an extra ingredient.
        var random = new RandomList<CircusSorterIngridient>(new List<CircusSorterIngridient>((CircusSorterIngridient[])System.Enum.GetValues(typeof(CircusSorterIngridient))).FindAll(i => i != CircusSorterIngridient.INGRIDIENT_MEAT));

        // The +1 makes the maximum inclusive, e.g. min 2 and max 4 give 2, 3 or 4.
        var count = controller.isRandomIngridientsCount ? Random.Range(controller.minIngridients, controller.maxIngridients + 1) : controller.defaultIngridientsCount;

        // Adds one drawn ingredient per unit of count; zero gives an empty list.
        while (count != 0) {
            ingridients.Add(random.Get());
            count--;
        }
        
        Logger.Message((CircusSorterFoodType)foodTypeIndex);
        Logger.Message((CircusSorterSauce)sauceIndex);
        foreach (var i in ingridients) {
            Logger.Message(i);
        }

        return new CircusSorterOrder((CircusSorterFoodType)foodTypeIndex, (CircusSorterBunsColor)bunIndex, ingridients,
            (CircusSorterSauce)sauceIndex);
    }

    public void ReceiveOrder() {
        animator.SetBool("takenFood", true);
        // The next customer is called before the joy animation starts.
        controller.CallCustomer();

        // The 0.8 second pause follows the joy clip before walking away.
        var happyTime = PlayJoy() + 0.8f;

        DOVirtual.DelayedCall(happyTime, () => {
            // No start point is passed, so the walk begins from the current position.
            Walk(controller.startPoint);
            });
    }
}
