/*
 * Runs one beach customer through a state machine: assigning State fires an event whose handler
 * starts that state's work, and the tweens or delayed calls it schedules assign the next state
 * when they finish. The cycle goes ready, walk to the final point, create a random order shown in
 * the cloud, then wait. It stays waiting until outside code sets STATE_CUSTOMER_RECEIVE_ORDER; the
 * customer then hides the order, reacts, walks to the end point and resets to ready. StartCustomer
 * must supply the points and SetSorterBar must run before reset, because the handler dereferences
 * both. Delayed calls go onto the controller's destroyableTweens stack.
 */
using DG.Tweening;
using Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SorterCustomer
{
    private delegate void OnStateChanged(CustomerBeachState state);
    /// <summary>
    /// Subscribed in the constructor before the first State assignment, because the setter invokes
    /// it without a null check.
    /// </summary>
    private event OnStateChanged OnStateChangedEvent;

    private Transform _customer,
                      _food,
                      _cloud,
                      _startPoint,
                      _finalPoint,
                      _endPoint;

    private Animator    _customerAnimator;
    private SorterBar   _sorterBar;

    /// <summary>
    /// Holds one ingredient name per ice cream child of _food. ChooseFood fills it, reset clears
    /// it, and GetOrder hands out this same list instead of a copy.
    /// </summary>
    private List<string> _order = new List<string>();

    private Sequence _cloudSequence;
    private Sequence _foodSequence;

    private BeachSorterController _controller;

    private CustomerBeachState _state;
    private CustomerBeachState State
    {
        get { return _state; }
        // Runs the handler synchronously on every assignment, even when the value is unchanged, so
        // setting the same state again repeats its actions.
        set { _state = value; OnStateChangedEvent(value); }
    }

    // Конструктор
    public SorterCustomer(BeachSorterController controller, Transform customer)
    {
        OnStateChangedEvent += OnStateChangedHandler;

        _controller = controller;

        _customer = customer;

        _cloud = _customer.Find("Helper_clouds/Clouds");
        _food  = _customer.Find("Helper_clouds/Orders/Food/IceCream");

        _customerAnimator = _customer.Find("character").GetComponent<Animator>();

        _cloud.gameObject.SetActive(false);

        // Adds 20 to the sortingOrder of every SpriteRenderer under the customer, so each
        // constructed customer is drawn 20 orders higher than its prefab.
        RaiseOrder(_customer, 20);          // Устанавливаем нового клиента в слой бара

        // The handler does nothing for this state; the customer only moves once StartCustomer is
        // called.
        State = CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START;
    }

    // Устанавливаем объект сортера
    public void SetSorterBar(SorterBar sorterBar) { _sorterBar = sorterBar; }

    // Метод для проверки состояния
    public CustomerBeachState GetCustomerState() { return State; }

    // Метод для установки состояния
    public void SetCustomerState(CustomerBeachState state) { State = state; }

    public List<string> GetOrder() { return _order; }

    // Метод для запуска логики клиента
    public void StartCustomer(Transform startPoint, Transform finalPoint, Transform endPoint)
    {
        _startPoint = startPoint;
        _finalPoint = finalPoint;
        _endPoint = endPoint;

        // The suffix reserves the point. Starting another customer on a point that still has it
        // throws before any state change. The suffix is removed one second after this customer
        // starts walking to the end point.
        if (!_finalPoint.name.Contains("_employed")) _finalPoint.name += "_employed";
        else throw new Exception("Point already employed");

        State = CustomerBeachState.STATE_MOVING_TO_FINAL_POINT;
    }

    // Метод перемещает объект из начальной точки в конечную с заданной скоростью
    private Tween MoveToPoint(Vector3 fromPoint, Vector3 toPoint, Transform transformObject, float speed)
    {
        // Duration comes from distance over speed: 8 units at speed 4 gives 2 seconds. The object
        // is first snapped to fromPoint, so the tween always starts there.
        float time = (Vector3.Distance(fromPoint, toPoint) / speed);
        transformObject.position = fromPoint;

        return transformObject.DOMove(toPoint, time).SetEase(Ease.Linear);
    }

    // В методе реализована анимация передвижения клиента по оси X
    public void MoveToPoint(float toPoint, float speed)
    {
        _customerAnimator.SetTrigger("move");

        // Only X changes: going from x = 2 to x = -4 at speed 3 takes 6 / 3 = 2 seconds.
        float time = (Mathf.Abs(_customer.position.x - toPoint) / speed);       // Получаем время выполнения твина 

        _customer.DOMoveX(toPoint, time).SetEase(Ease.Linear).OnComplete(() =>
        {
            _customerAnimator.SetTrigger("wait_order");
        });
    }

    public void HideCloud()
    {
        Transform mainCloud    = _cloud.GetChild(0),
                  middleCloud  = _cloud.GetChild(1),
                  smallCloud   = _cloud.GetChild(2);

        SpriteRenderer mainCloudSprite   = mainCloud.GetComponent<SpriteRenderer>(),
                       middleCloudSprite = middleCloud.GetComponent<SpriteRenderer>(),
                       smallCloudSprite  = smallCloud.GetComponent<SpriteRenderer>();

        // After 1.2 s, every child of the cloud has its X and Y scale tripled. Only the first
        // three children are faded out, over 0.15 s.
        _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1.2f, () =>
        {
            for (int i = 0; i < _cloud.childCount; i++)
            {
                Transform childTransform = _cloud.GetChild(i);

                childTransform.localScale = new Vector3(childTransform.localScale.x * 3, childTransform.localScale.y * 3, childTransform.localScale.z);
            }

            mainCloudSprite.DOFade(0, 0.15f); middleCloudSprite.DOFade(0, 0.15f); smallCloudSprite.DOFade(0, 0.15f);
        }));
    }

    // Метод для установки слоя спрайта которому будет соответствовать объект
    private void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        // Обходим все дочерние объекты 
        int childAmount = objectTransform.childCount;
        // Recurses depth first into every descendant. Each call adds raiseDelta again, so repeated
        // calls on one hierarchy accumulate.
        if (childAmount > 0) for (int child = 0; child < childAmount; child++) RaiseOrder(objectTransform.GetChild(child), raiseDelta); 

        // Если есть спрайт рендерер, то назначаем его order устанавливаемому значению
        SpriteRenderer spriteRenderer = objectTransform.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null) spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + raiseDelta;
    }

    // Метод для выбора мороженного
    private void ChooseFood()
    {
        for (int iceCream = 0; iceCream < _food.childCount; iceCream++)
        {
            Transform currentIceCream = _food.GetChild(iceCream);

            // Range with int bounds excludes the maximum, so index is in 0..childCount-1. Each ice
            // cream therefore needs at least one ingredient child.
            int index = UnityEngine.Random.Range(0, currentIceCream.childCount);
            _order.Add(currentIceCream.GetChild(index).name);
        }
    }

    // Метод для показа ингредиентов
    public void ShowFood()
    {
        for (int iceCream = 0; iceCream < _food.childCount; iceCream++)
        {
            Transform currentIceCream = _food.GetChild(iceCream);

            for (int ingredient = 0; ingredient < currentIceCream.childCount; ingredient++)
            {
                Transform currentIngredient = currentIceCream.GetChild(ingredient);

                // Matching is by name across all ice creams. An ingredient whose name equals one
                // chosen for any ice cream is shown too.
                if (!_order.Contains(currentIngredient.name)) continue;

                SpriteRenderer currentIngredientSprite = currentIngredient.GetComponent<SpriteRenderer>();
                if (currentIngredientSprite)
                {
                    // Alpha is set to 0 before activating, so the ingredient appears invisible and
                    // then fades in over 0.35 s after a 1 s delay.
                    currentIngredientSprite.color = new Color(currentIngredientSprite.color.r, currentIngredientSprite.color.g, currentIngredientSprite.color.b, 0);
                    currentIngredient.gameObject.SetActive(true);

                    _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1f, () => { currentIngredientSprite.DOFade(1f, 0.35f); }));
                }
            }
        }
    }

    // Метод для спрятывания ингредиентов
    public void HideFood()
    {
        for (int iceCream = 0; iceCream < _food.childCount; iceCream++)
        {
            Transform currentIceCream = _food.GetChild(iceCream);

            for (int ingredient = 0; ingredient < currentIceCream.childCount; ingredient++)
            {
                Transform currentIngredient = currentIceCream.GetChild(ingredient);

                // Only active ingredients are faded. Deactivating each one after its fade leaves
                // every ingredient inactive for the next order.
                if (!currentIngredient.gameObject.activeSelf) continue;

                SpriteRenderer currentIngredientSprite = currentIngredient.GetComponent<SpriteRenderer>();

                _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1f, () =>
                {
                    currentIngredientSprite.DOFade(0f, 0.35f).OnComplete(() =>
                    {
                        currentIngredient.gameObject.SetActive(false);
                    });
                }));
            }
        }
    }

    public Transform GetCustomerTransform()
    {
        return _customer;
    }

    // Линейный набросок логики смены состояний
    // Вызывается при установке State
    private void OnStateChangedHandler(CustomerBeachState state)
    {
        switch(state)
        {
            case CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START:
                break;
            case CustomerBeachState.STATE_MOVING_TO_FINAL_POINT:
                // Walks at speed 4. Only when the walk finishes does the state advance to order
                // creation.
                MoveToPoint(_startPoint.position, _finalPoint.position, _customer, 4).OnComplete(() =>
                {
                    _customerAnimator.SetTrigger("wait_order");
                    State = CustomerBeachState.STATE_CREATE_ORDER;
                });
                break;
            case CustomerBeachState.STATE_CREATE_ORDER:
                ShowCloud(); 
                ChooseFood();
                ShowFood();

                // WAITING_ORDER has no case of its own, so the customer idles there until another
                // caller sets the receive state.
                _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1f, () => { State = CustomerBeachState.STATE_WAITING_ORDER; }));
                break;
            case CustomerBeachState.STATE_CUSTOMER_RECEIVE_ORDER:
                HideFood();
                HideCloud();

                // The 1.6 s delay outlasts both hide animations: food ends at 1 + 0.35 = 1.35 s
                // and the cloud at 1.2 + 0.15 = 1.35 s.
                _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1.6f, () =>
                {
                    _customerAnimator.SetTrigger("receive_order");

                    // Range(0, 2) yields 0 or 1, picking one of the two clip names with equal
                    // chance.
                    AudioPlayer.Instance.Play(new string[] { "Smex 1", "smex 2" }[UnityEngine.Random.Range(0, 2)]);

                    // Waits for the duration reported for the "joy" clip before walking away at
                    // speed 4.
                    _controller.destroyableTweens.Push(DOVirtual.DelayedCall(_customerAnimator.GetCurrentClipLength("joy"), () => 
                    {    
                        MoveToPoint(_customer.position, _endPoint.position, _customer, 4).OnComplete(() =>
                        {
                            State = CustomerBeachState.STATE_RESET_CUSTOMER;
                        });

                        // Remove from the suffix's index drops "_employed" and anything after it.
                        // This frees the final point for another StartCustomer one second into the
                        // walk.
                        _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1f, () => { _finalPoint.name = _finalPoint.name.Remove(_finalPoint.name.IndexOf("_employed")); }));
                    }));
                }));
                break;
            case CustomerBeachState.STATE_RESET_CUSTOMER:
                // Snaps the customer back to the start point. Clearing _order stops the next
                // ChooseFood from appending to the old order.
                _customer.position = _startPoint.position;
                _sorterBar.ReturnIceCreamToPool();              // Помещаем бочку в пулл
                _order.Clear(); 

                // Returns to ready after 1 s. The customer stays there until StartCustomer is
                // called again.
                _controller.destroyableTweens.Push(DOVirtual.DelayedCall(1f, () => { State = CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START; }));
                break;
        }
    }
}
