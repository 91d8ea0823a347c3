/*
 * Drives one diner in the feeding game as a state machine. StartCustomer claims a seat point and
 * sets the moving state, and the owner's per-frame Update calls turn each state into DOTween
 * sequences that later set the next state. On arrival the customer sits, picks one or two dishes,
 * shows them in a thought cloud and starts a 15-second patience timer. ReceiveOrder cancels that
 * timer and eats the tray's food piece by piece, then OnAllFoodEaten scores the match, pays coins
 * and sends the customer out; an expired timer sends them out unserved instead. The exit tween
 * sets the reset state, which restores sorting order, scale, cloud and seat name.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public partial class Customer<EnumFood> where EnumFood : struct, IConvertible
{
    private Sequence _cloudSequence;
    private Sequence _foodSequence;
    /// <summary>
    /// Patience timer from ShowPatienceBar; ReceiveOrder kills it so a served customer does not
    /// later switch to the unserved state.
    /// </summary>
    private Tween _waitingForFood;

    private float _speed;
    private Transform _trayTablePoint;
    /// <summary>
    /// Dishes chosen by ChoiceFood, each mapped to its icon under the food transform; cleared on
    /// each new order and on reset.
    /// </summary>
    private Dictionary<EnumFood, Transform> _orderedFood = new Dictionary<EnumFood, Transform>();
    /// <summary>
    /// Food taken from the tray so far, compared with the order and handed back to the controller
    /// once the tray is empty.
    /// </summary>
    private List<Food<EnumFood>> _foodReceived = new List<Food<EnumFood>>();

    public Customer(BaseFeedingController<EnumFood> controller, Transform customerTransform)
    {
        this.controller = controller;
        customer = customerTransform;
        // Child lookups by index depend on the prefab layout: child 2 holds the cloud at index 0
        // and the dish icons under its child 1.
        cloud = customer.GetChild(2).GetChild(0);
        food = customer.GetChild(2).GetChild(1).GetChild(0);
        cloud.gameObject.SetActive(false);
        animator = customer.GetChild(0).GetComponent<Animator>();
        state = CustomerState.STATE_CUSTOMER_IS_READY_TO_START;
    }

    public Transform customer { get; private set; }
    public Transform cloud { get; private set; }
    public Transform food { get; private set; }
    public Transform startPoint { get; private set; }
    public Transform finalPoint { get; private set; }
    public Animator animator { get; private set; }
    public CustomerState state { get; set; }

    public BaseFeedingController<EnumFood> controller { get; private set; }

    public Dictionary<EnumFood, Transform> orderedFood
    {
        get { return _orderedFood; }
        set { _orderedFood = value; }
    }

    /// <summary>
    /// Seat points are claimed by appending "_employed" to their name, so two customers cannot
    /// share a seat; a second claim throws, and the reset state strips the suffix again. Only the
    /// state is set here, and the walk begins on the next Update.
    /// </summary>
    public void StartCustomer(Transform startPoint, Transform finalPoint, float speed)
    {
        controller.isFirstItemTakenInTray = false;
        this.startPoint = startPoint;
        this.finalPoint = finalPoint;
        this._trayTablePoint = finalPoint.Find("Tray_Point");
        _speed = speed;
        if (!this.finalPoint.name.Contains("_employed"))
        {
            this.finalPoint.name += "_employed";
        }
        else
        {
            throw new Exception("Point already employed");
        }

        state = CustomerState.STATE_MOVING_TO_FINAL_POINT;
    }

    /// <summary>
    /// Adds raiseDelta to the sorting order of every SpriteRenderer in the hierarchy, children
    /// first. Over one visit the deltas are +30 on start, -5 on sitting, +15 on leaving and -40 on
    /// reset, which sum to zero, so the prefab ends at its original order.
    /// </summary>
    private void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        int childCount = objectTransform.childCount;
        if (childCount > 0)
        {
            for (int i = 0; i < childCount; i++)
            {
                RaiseOrder(objectTransform.GetChild(i), raiseDelta);
            }
        }

        SpriteRenderer objectSpriteRenderer = objectTransform.GetComponent<SpriteRenderer>();
        if (objectSpriteRenderer != null)
        {
            objectSpriteRenderer.sortingOrder += raiseDelta;
        }
    }

    /// <summary>
    /// Score counts ordered dishes found among the received ones, removing each match so one
    /// received item can pay for one dish at most. Example: order {A, B} and received [A, C] give a
    /// score of 1 and a serve quality of 0.5.
    /// </summary>
    private void OnAllFoodEaten()
    {
        List<EnumFood> listFood = new List<EnumFood>();
        for (int i = _foodReceived.Count, j = 0; j < i; j++)
        {
            listFood.Add(_foodReceived[j].ownEnum);
        }

        int score = 0;
        foreach (KeyValuePair<EnumFood, Transform> pair in _orderedFood)
        {
            if (listFood.Contains(pair.Key))
            {
                score++;
                listFood.Remove(pair.Key);
            }
        }

        controller.ServeQuality.Push(score*1.0f/_orderedFood.Count);
        foreach (Food<EnumFood> food in _foodReceived)
        {
            controller.ReturnFood(food.ownEnum, food.ownTransform);
        }

        _foodReceived.Clear();
        // Coins equal to the score are placed only while the round's time is running; the customer
        // leaves either way.
        if (!controller.TimeIsOver)
        {
            MoneyController.Instance.PutCoinOnTable(new Vector2(0, -0.4f), controller.tablePosition.position, score);

        }
        MoveCustomerToExit();
    }

    /// <summary>
    /// Eats one item per call and reschedules itself, so a tray of n items takes n+1 calls. The
    /// last call finds the tray empty, fades it over 0.5 s, returns it to the controller after the
    /// fade and closes the visit.
    /// </summary>
    private void CheckAndTakeFood(Tray<EnumFood> trayReceived)
    {
        if (trayReceived.IsEmpty())
        {
            float fadeDuration = 0.5f;
            trayReceived.trayTransform.FadeToActiveRecursively(0, fadeDuration);
            DOVirtual.DelayedCall(fadeDuration, () => { controller.ReturnTray(trayReceived); });
            OnAllFoodEaten();
            return;
        }

        Transform handPosition = customer.Find("character/Telo/Ruka_2/hand");
        Food<EnumFood> food = trayReceived.GetFood(handPosition);
        float waitDuration = 1;
        food.ownTransform.GetComponent<SpriteRenderer>().sortingOrder = 32;
        _foodReceived.Add(food);

        string clipName = String.Empty;
        // Dishes whose enum name contains "drink" play the drinking clip; all others play the
        // eating clip.
        if (food.ownEnum.ToString().ToLower().Contains("drink"))
        {
            animator.SetTrigger("drink");
            clipName = "Anim_Drinking";
        }
        else
        {
            animator.SetTrigger("eat");
            clipName = "Anim_Eating";
        }
        
        float clipLength = animator.GetCurrentClipLength(clipName);
        // The food fades during the last 0.5 s of the clip, and the next item is taken one second
        // after the clip ends. With a 2 s clip, fading starts at 1.5 s and the next call runs at 3
        // s.
        DOVirtual.DelayedCall(clipLength - 0.5f, () =>
        {
            food.ownTransform.FadeToActiveRecursively(0, 0.5f);

        }, false);
        
        AudioPlayer.Instance.Play("Klient est");
        DOVirtual.DelayedCall(clipLength + waitDuration, () => { CheckAndTakeFood(trayReceived); });
    }

    /// <summary>
    /// Disabling the collider stops a second tray from being given. The tray is parked on this
    /// seat's table point at a fixed scale of 0.15 while the controller prepares a new one, and
    /// setting NONE keeps Update idle until the exit tween sets the reset state.
    /// </summary>
    public void ReceiveOrder(Tray<EnumFood> trayReceived)
    {
        customer.GetComponent<Collider2D>().enabled = false;
        trayReceived.trayTransform.ChangeOrder(-108);
        trayReceived.trayTransform.DOMove(_trayTablePoint.position, 0.5f);
        trayReceived.trayTransform.DOScale(0.15f, 0.5f);
        
        controller.TakeNewTray();
        _waitingForFood.KillIfPlaying();
        state = CustomerState.NONE;
        HideFood();
        HideCloud();
        CheckAndTakeFood(trayReceived);
    }

    private void MoveCustomerToFinalPoint()
    {
        customer.GetComponent<Collider2D>().enabled = false;
        Vector3 pos1 = startPoint.position;
        Vector3 pos2 = finalPoint.position;
        // Walk time is distance over speed, so customers keep a constant pace: 6 units at speed 2
        // takes 3 s.
        float duration = Vector3.Distance(pos1, pos2)/_speed;
        // Facing is flipped when the walk heads toward negative x.
        if (pos1.x - pos2.x > 0)
        {
            customer.localScale = new Vector3(-customer.localScale.x, customer.localScale.y, 1);
        }

        customer.position = pos1;
        // The collider comes back on only on arrival, so trays can be given only to a seated
        // customer.
        customer.DOMove(pos2, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            state = CustomerState.STATE_WAITING_ORDER;
            customer.GetComponent<Collider2D>().enabled = true;
            RaiseOrder(customer, -5);
            ChoiceSitSide();
            SitCustomerAnimation();
            ChoiceFood();
            ShowCloud();
            ShowFood();
            ShowPatienceBar(15f);
        });
    }

    /// <summary>
    /// Flips the sprite again when the start and seat point names mention opposite sides, so the
    /// seated facing follows the point names rather than the walk direction.
    /// </summary>
    private void ChoiceSitSide()
    {
        if (startPoint.name.ToLower().Contains("left"))
        {
            if (finalPoint.name.ToLower().Contains("right"))
            {
                customer.localScale = new Vector3(-customer.localScale.x, customer.localScale.y, 1);
            }
        }
        else if (startPoint.name.ToLower().Contains("right"))
        {
            if (finalPoint.name.ToLower().Contains("left"))
            {
                customer.localScale = new Vector3(-customer.localScale.x, customer.localScale.y, 1);
            }
        }
    }

    /// <summary>
    /// On leaving, flips when the start and seat names mention the same side, turning the customer
    /// toward the start point.
    /// </summary>
    private void ChoiceLeaveSide()
    {
        if (startPoint.name.ToLower().Contains("left"))
        {
            if (finalPoint.name.ToLower().Contains("left"))
            {
                customer.localScale = new Vector3(-customer.localScale.x, customer.localScale.y, 1);
            }
        }
        else if (startPoint.name.ToLower().Contains("right"))
        {
            if (finalPoint.name.ToLower().Contains("right"))
            {
                customer.localScale = new Vector3(-customer.localScale.x, customer.localScale.y, 1);
            }
        }
    }

    private void SitCustomerAnimation()
    {
        // Sitting lifts the customer 1.2 units; the exit path lowers it only 0.9 units before
        // walking.
        customer.DOMoveY(customer.position.y + 1.2f, 0.2f).OnComplete(() => { animator.SetTrigger("idle_sit"); });
    }

    /// <summary>
    /// After 1.2 s, each of the first three cloud children fades out over 0.25 s and then shrinks
    /// to zero, so the cloud needs at least three children.
    /// </summary>
    public void HideCloud()
    {
        Transform mainCloud = cloud.GetChild(0);
        SpriteRenderer mainCloudSprite = mainCloud.GetComponent<SpriteRenderer>();
        Transform middleCloud = cloud.GetChild(1);
        SpriteRenderer middleCloudSprite = middleCloud.GetComponent<SpriteRenderer>();
        Transform smallCloud = cloud.GetChild(2);
        SpriteRenderer smallCloudSprite = smallCloud.GetComponent<SpriteRenderer>();

        DOVirtual.DelayedCall(1.2f, () =>
        {
            smallCloudSprite.DOFade(0, 0.25f).SetEase(Ease.InQuad)
                .OnComplete(() => { smallCloud.DOScale(0, 0.25f).SetEase(Ease.InBack); });
            middleCloudSprite.DOFade(0, 0.25f).SetEase(Ease.InQuad)
                .OnComplete(() => { middleCloud.DOScale(0, 0.25f).SetEase(Ease.InBack); });
            mainCloudSprite.DOFade(0, 0.25f).SetEase(Ease.InQuad)
                .OnComplete(() => { mainCloud.DOScale(0, 0.25f).SetEase(Ease.InBack); });
        });
    }

    private void ChoiceFood()
    {
        _orderedFood.Clear();
        // Random.Range with ints excludes the upper bound, so the AGE_TWO_PLUS setting always
        // orders one dish and the others order one or two.
        int countFood = UnityEngine.Random.Range(1, AgeController.IsAge(Age.AGE_TWO_PLUS) ? 2 : 3);
        RandomList<int> listRandom = new RandomList<int>(food.childCount.ToListOfIntegers());
        for (int i = 0; i < countFood; i++)
        {
            int childIndex = listRandom.Get();
            Transform child = food.GetChild(childIndex);
            // Icon names must parse as EnumFood members, and Dictionary.Add throws if the same
            // dish comes up twice.
            _orderedFood.Add((EnumFood) Enum.Parse(typeof (EnumFood), child.name), child);
        }
    }

    private void ShowFood()
    {
        if (controller.TimeIsOver)
        {
            return;
        }
        // All icons are made transparent and activated first, then faded in over one second.
        foreach (KeyValuePair<EnumFood, Transform> pair in _orderedFood)
        {
            pair.Value.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 0);
            pair.Value.gameObject.SetActive(true);
        }

        foreach (KeyValuePair<EnumFood, Transform> pair in _orderedFood)
        {
            pair.Value.GetComponent<UnityEngine.UI.Image>().DOFade(1, 1).SetEase(Ease.InQuint);
        }
    }

    public void HideFood()
    {
        // Fading waits one second and leaves the icons active; the reset state deactivates them.
        DOVirtual.DelayedCall(1, () =>
        {
            foreach (KeyValuePair<EnumFood, Transform> pair in _orderedFood)
            {
                pair.Value.GetComponent<UnityEngine.UI.Image>().DOFade(0, 0.25f);
            }
        });
    }

    private void ShowPatienceBar(float duration)
    {
        // If this fires before being killed, Update takes the unserved branch on its next call.
        _waitingForFood = DOVirtual.DelayedCall(duration, () =>
        {
            state = CustomerState.STATE_CUSTOMER_DONT_RECEIVE_ORDER;
        });
    }
    
    private void CustomerDontReceiveOrderAnimation()
    {
        animator.SetTrigger("dont_receive");
    }

    public void MoveCustomerToExit()
    {
        customer.GetComponent<Collider2D>().enabled = false;
        // The local named finalPoint holds the start point's position, so the exit walk ends where
        // the customer came in.
        Vector3 finalPoint = this.startPoint.position;
        Vector3 startPoint = this.finalPoint.position;
        float duration = Vector3.Distance(finalPoint, startPoint)/_speed;
        DOVirtual.DelayedCall(0.25f, () =>
        {
            animator.SetTrigger("walk");
            RaiseOrder(customer, 15);
            ChoiceLeaveSide();
            customer.DOMoveY(customer.position.y - 0.9f, 0.2f).OnComplete(()=>
            {
                customer.DOMove(finalPoint, duration).SetEase(Ease.Linear).OnComplete(() =>
                {
                    state = CustomerState.STATE_RESET_CUSTOMER;
                });
            });
        });
    }

    public CustomerState GetState()
    {
        return state;
    }

    /// <summary>
    /// Called by the owner each frame. Each acting branch sets state to NONE first so its work runs
    /// once, and later tweens set the next state.
    /// </summary>
    public void Update()
    {
        switch (state)
        {
            case CustomerState.STATE_MOVING_TO_FINAL_POINT:
                state = CustomerState.NONE;
                RaiseOrder(customer, 30);
                MoveCustomerToFinalPoint();
                break;

            case CustomerState.STATE_WAITING_ORDER:
                break;

            case CustomerState.STATE_CUSTOMER_DONT_RECEIVE_ORDER:
                if (!controller.TimeIsOver)
                {
                    AudioPlayer.Instance.Play("hp-27");
                }
                
                state = CustomerState.NONE;
                CustomerDontReceiveOrderAnimation();
                HideFood();
                HideCloud();
                MoveCustomerToExit();
                break;

            case CustomerState.STATE_RESET_CUSTOMER:
                state = CustomerState.NONE;
                RaiseOrder(customer, -40);
                // A mirrored customer is reset to a scale of (1,1,1), so the prefab's base scale
                // is taken to be one.
                if (customer.localScale.x < 0)
                {
                    customer.localScale = new Vector3(1, 1, 1);
                }

                foreach (KeyValuePair<EnumFood, Transform> pair in _orderedFood)
                {
                    if (pair.Value.gameObject.activeSelf)
                    {
                        pair.Value.gameObject.SetActive(false);
                    }
                }

                _orderedFood.Clear();

                //bubble thought clouds reset
                for (int i = 0; i < cloud.childCount; i++)
                {
                    Transform it = cloud.GetChild(i);
                    it.localScale = new Vector3(it.localScale.x*3, it.localScale.y*3, it.localScale.z);
                }

                // Remove cuts from the first "_employed" to the end of the name, freeing the seat
                // for StartCustomer.
                finalPoint.name = finalPoint.name.Remove(finalPoint.name.IndexOf("_employed"));
                // The customer is reported ready one second after the reset.
                DOVirtual.DelayedCall(1, () => { state = CustomerState.STATE_CUSTOMER_IS_READY_TO_START; });
                break;
        }
    }
}
