/*
 * Runs one customer through a state machine in which every assignment to State raises an event
 * that OnStateChangedHandler handles at once, so each state's actions run inside the setter and
 * some states move on by themselves. StartCustomer must be called before the customer enters
 * STATE_MOVING_TO_FINAL_POINT, because the movement and later states read the start, final and end
 * points it stores. STATE_CREATE_ORDER builds a random cake order, shows it and schedules a scene
 * switch. STATE_CUSTOMER_RECEIVE_ORDER hides the cake, plays reactions, walks the customer out and
 * frees the final point. STATE_RESET_CUSTOMER returns the customer to the start. A static
 * RandomList shared by all customers picks the print layer.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using OBTAVEL_Prototype;
using UnityEngine;

/// <summary>
/// The handler advances MOVING_TO_FINAL_POINT to CREATE_ORDER and then to WAITING_ORDER on its own.
/// RECEIVE_ORDER leads to RESET_CUSTOMER and then back to READY_TO_START. The switch has no case
/// for NONE.
/// </summary>
public enum CustomerBeachState
{
    STATE_CUSTOMER_IS_READY_TO_START,
    STATE_MOVING_TO_FINAL_POINT,
    STATE_CREATE_ORDER,
    STATE_WAITING_ORDER,
    STATE_CUSTOMER_RECEIVE_ORDER, 
    STATE_RESET_CUSTOMER,
    NONE,
}

public partial class FairSorterCustomer
{
    private Transform _customer;
    private Transform _cake;
    private Transform _cloud;
    private Transform _startPoint;
    private Transform _finalPoint;
    private Transform _endPoint;
    private Animator _customerAnimator;
    private Sequence _cloudSequence;
    private Sequence _foodSequence;
    private FairSorterCookingRemadeController.FairSorterOrder _order;
    
    /// <summary>
    /// Static, so every customer draws from one pool, and no print repeats until all five have been
    /// used and the RandomList refills.
    /// </summary>
    private static RandomList<FairSorterPrint> _prints;
    
    private CustomerBeachState _state;
    private FairSorterController _controller;
    private delegate void OnStateChanged(CustomerBeachState state);

    private event OnStateChanged OnStateChangedEvent;

    static FairSorterCustomer()
    {
        List<FairSorterPrint> prints = new List<FairSorterPrint>();
        prints.Add(FairSorterPrint.Print_1);
        prints.Add(FairSorterPrint.Print_2);
        prints.Add(FairSorterPrint.Print_3);
        prints.Add(FairSorterPrint.Print_4);
        prints.Add(FairSorterPrint.Print_5);

        _prints = new RandomList<FairSorterPrint>(prints);
    }
    
    public FairSorterCustomer(Transform customer, FairSorterController controller)
    {
        // Must come before the first State assignment, because the setter invokes
        // OnStateChangedEvent without a null check.
        OnStateChangedEvent += OnStateChangedHandler;

        _controller = controller;
        _customer = customer;
        // These paths are relative to the customer. If one is missing, Find returns null and the
        // next line that uses it throws.
        _cloud = _customer.Find("Helper_clouds/Clouds");
        _cake = _customer.Find("Helper_clouds/Orders/Cake");
        _customerAnimator = _customer.Find("character").GetComponent<Animator>();
        _cloud.gameObject.SetActive(false);
        // Adds 20 to the sorting order of every SpriteRenderer under the customer, including the
        // customer itself.
        RaiseOrder(_customer, 20);

        State = CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START;
    }

    /// <summary>
    /// The setter calls the handler synchronously, so a handler case that sets State recurses into
    /// the next case before it returns.
    /// </summary>
    private CustomerBeachState State
    {
        get => _state;
        set
        {
            _state = value; 
            OnStateChangedEvent(value);
        }
    }

    public CustomerBeachState GetCustomerState()
    {
        return State;
    }
    
    public void SetCustomerState(CustomerBeachState state)
    {
        State = state;
    }
    
    public string GetCustomerName()
    {
        return _customer.name.ToLower();
    }

    /// <summary>
    /// Claims the final point by adding "_employed" to its name. If a second customer is started on
    /// a point that is still claimed, this throws.
    /// </summary>
    public void StartCustomer(Transform startPoint, Transform finalPoint, Transform endPoint)
    {
        _startPoint = startPoint;
        _finalPoint = finalPoint;
        _endPoint = endPoint;
        
        if (!_finalPoint.name.Contains("_employed"))
        {
            _finalPoint.name += "_employed";
        }
        else
        {
            throw new System.Exception("Point already employed");
        }
    }

    /// <summary>
    /// Takes a duration, while MoveToPoint works from a speed.
    /// </summary>
    public Tween MoveToFinalPoint(float time)
    {
        return _customer.DOMove(_finalPoint.position, time);
    }
    
    /// <summary>
    /// Snaps the object to fromPoint and moves it linearly. The duration is distance divided by
    /// speed, so 8 units at speed 4 take 2 seconds.
    /// </summary>
    private Tween MoveToPoint(Vector3 fromPoint, Vector3 toPoint, Transform transformObject, float speed)
    {
        float time = Vector3.Distance(fromPoint, toPoint) / speed;
        transformObject.position = fromPoint;
        return transformObject.DOMove(toPoint, time).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Expects at least three children under the cloud. After 1.2 seconds every child's x and y
    /// scale is tripled and the three sprites fade out over 0.15 seconds. The tripled scale is
    /// never undone here.
    /// </summary>
    public void HideCloud()
    {
        Transform mainCloud = _cloud.GetChild(0);
        SpriteRenderer mainCloudSprite = mainCloud.GetComponent<SpriteRenderer>();
        
        Transform middleCloud = _cloud.GetChild(1);
        SpriteRenderer middleCloudSprite = middleCloud.GetComponent<SpriteRenderer>();
        
        Transform smallCloud = _cloud.GetChild(2);
        SpriteRenderer smallCloudSprite = smallCloud.GetComponent<SpriteRenderer>();
        
        DOVirtual.DelayedCall(1.2f, () =>
        {
            for (int i = 0; i < _cloud.childCount; i++)
            {
                Transform child = _cloud.GetChild(i);
                child.localScale = new Vector3(child.localScale.x * 3, child.localScale.y * 3, child.localScale.z);
            }

            float time = 0.15f;
            
            mainCloudSprite.DOFade(0, time);
            middleCloudSprite.DOFade(0, time);
            smallCloudSprite.DOFade(0, time);
        });
    }

    /// <summary>
    /// Depth first: all children are processed before the object's own SpriteRenderer gets the
    /// delta.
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
        
        SpriteRenderer spriteRenderer = objectTransform.GetComponent<SpriteRenderer>(); 

        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder += raiseDelta;
        }
    }

    /// <summary>
    /// Builds three cream layers, each with a random corn, ingredient and cream, plus the value 6.
    /// The print layer takes its print from the shared _prints pool. The order is also stored as
    /// temporary data in BufferController.
    /// </summary>
    private FairSorterCookingRemadeController.FairSorterOrder ChooseFood()
    {
        List<FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>> creamLayers = new List<FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>>();
        int creamLayersCount = 3;

        for (int i = 0; i < creamLayersCount; i++)
        {
            creamLayers.Add(new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream>(Extensions.Extensions.GetRandomEnum<FairSorterCorn>(), Extensions.Extensions.GetRandomEnum<FairSorterIngredient>(), 6, Extensions.Extensions.GetRandomEnum<FairSorterCream>()));
        }
        
        FairSorterCookingRemadeController.FairSorterOrder order = new FairSorterCookingRemadeController.FairSorterOrder(creamLayers, new FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterPrint>(Extensions.Extensions.GetRandomEnum<FairSorterCorn>(), Extensions.Extensions.GetRandomEnum<FairSorterIngredient>(), 6, _prints.Get()));
        BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER, order);
        return order;
    }

    private Color GetNeededCreamColor(FairSorterCream creamChosen)
    {
        // Any cream without a case here stays white.
        string colorHex = "FFFFFFFF";
        switch (creamChosen)
        {
            case FairSorterCream.CREAM_GREEN:
                colorHex = "A8C385FF";
                break;
            case FairSorterCream.CREAM_PURPLE:
                colorHex = "BB99DDFF";
                break;
            case FairSorterCream.CREAM_WHITE:
                colorHex = "F8E8BEFF";
                break;
            case FairSorterCream.CREAM_BLACK:
                colorHex = "492817FF";
                break;
        }

        return colorHex.HexToColor();
    }

    /// <summary>
    /// Returns the first sprite in the controller's list whose lowercased name contains the
    /// lowercased enum name (Print_1 becomes "print_1"). If nothing matches, it returns null.
    /// </summary>
    private Sprite GetCreamPrint(FairSorterPrint fairSorterPrint)
    {
        int prints = _controller.prints.Count;
        string printName = fairSorterPrint.ToString().ToLower();

        for (int i = 0; i < prints; i++)
        {
            if (_controller.prints[i].name.ToLower().Contains(printName))
            {
                return _controller.prints[i];
            }
        }

        return null;
    }
    
    public void ShowCakeCreamLayer(FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterCream> cakeLayer, Transform corn)
    {
        corn.gameObject.SetActive(true);
        // CORN_WHITE gets the white corn sprite; every other corn gets the black one.
        corn.GetComponent<SpriteRenderer>().sprite = cakeLayer.corn == FairSorterCorn.CORN_WHITE ? _controller.whiteCornSprite : _controller.blackCornSprite;
        Transform ingredients = corn.Find("Ingredients");
        // Strips the "INGREDIENT_" prefix and lowercases the rest to find the matching child. If
        // no child matches, the SetActive call throws.
        Transform ingredientChild = ingredients.FindByNamePartToLowerInChildren(cakeLayer.ingridient.ToString().Remove(0, "INGREDIENT_".Length).ToLower());
        ingredientChild.gameObject.SetActive(true);
        Transform cream = corn.Find("Cream");
        cream.gameObject.SetActive(true);
        cream.GetComponent<SpriteRenderer>().color = GetNeededCreamColor(cakeLayer.creamChosen);
    }

    public void SetOrder(FairSorterCookingRemadeController.FairSorterOrder order)
    {
        _order = order;
    }
    
    public void ShowCakePrintLayer(FairSorterCookingRemadeController.FairSorterOrder.CakeLayer<FairSorterPrint> cakeLayer, Transform corn)
    {
        corn.gameObject.SetActive(true);
        corn.GetComponent<SpriteRenderer>().sprite = cakeLayer.corn == FairSorterCorn.CORN_WHITE ? _controller.whiteCornSprite : _controller.blackCornSprite;
        SpriteRenderer creamSpriteRenderer = corn.Find("Cream").GetComponent<SpriteRenderer>();
        corn.Find("CreamOutline").gameObject.SetActive(true);
        creamSpriteRenderer.gameObject.SetActive(true);
        // Tints the cream white so the print sprite keeps its own colors.
        creamSpriteRenderer.color = Color.white;
        creamSpriteRenderer.sprite = GetCreamPrint(cakeLayer.creamChosen);
    }

    /// <summary>
    /// The layer count comes from the order argument, but the layers are read from _order. In
    /// STATE_CREATE_ORDER both are the same object. With three cream layers, cake children 0, 1 and
    /// 2 show cream and child 3 shows the print.
    /// </summary>
    public void ShowFood(FairSorterCookingRemadeController.FairSorterOrder order, float delay, float fadeTime)
    {
        int creamLayersCount = order.creamLayers.Count;

        for (int i = 0; i < creamLayersCount; i++)
        {
            ShowCakeCreamLayer(_order.creamLayers[i], _cake.GetChild(i));
        }

        Transform printCakeLayer = _cake.GetChild(creamLayersCount);    

        ShowCakePrintLayer(_order.printLayer, printCakeLayer);
        // Hides the cake at once, then fades it in over fadeTime once the delay has passed.
        _cake.FadeRecursively(0, 0, 0);
            
        DOVirtual.DelayedCall(delay, () =>
        {
            _cake.FadeRecursively(1, fadeTime, 0);
        });
    }

    public void HideFood()
    {
        _cake.FadeRecursively(0, 1, null);
    }

    public Transform GetCustomerTransform()
    {
        return _customer;
    }
    
    public void SetToIdle() => _customerAnimator.SetTrigger("wait_order");

    private void OnStateChangedHandler(CustomerBeachState state)
    {
        switch (state)
        {
            case CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START:
            {
                break;
            }

            case CustomerBeachState.STATE_MOVING_TO_FINAL_POINT:
            {
                // Walks at speed 4 and enters STATE_CREATE_ORDER when it arrives.
                MoveToPoint(_startPoint.position, _finalPoint.position, _customer, 4).OnComplete(() => { State = CustomerBeachState.STATE_CREATE_ORDER; });
                break;
            }
            
            case CustomerBeachState.STATE_CREATE_ORDER:
            {
                _customerAnimator.SetTrigger("wait_order");

                if (_controller.TimeIsOver == false)
                {
                    ShowCloud(0.25f);
                    _order = ChooseFood();
                    ShowFood(_order, 1, 0.35f);
                    // Pushed to DestroyableTweens. After 2.2 seconds it destroys the timer and, if
                    // time is still not over, stores customersServed and switches to FairCooking.
                    // The false argument means the delay follows the time scale.
                    _controller.DestroyableTweens.Push(DOVirtual.DelayedCall(2.2f, () =>
                    {
                        _controller.DestroyTimer();
                        
                        if (_controller.TimeIsOver == false)
                        {
                            BufferController.AddTemporaryData(BufferKey.KEY_CUSTOMERS_SERVED, _controller.customersServed);
                            SceneLoader.Instance.SwitchToScene(Scenes.FairCooking);
                        }
                    }, false));
                    // Runs while still inside the STATE_CREATE_ORDER case, because the setter
                    // calls the handler recursively.
                    State = CustomerBeachState.STATE_WAITING_ORDER;
                }
                else
                {
                    State = CustomerBeachState.STATE_WAITING_ORDER;
                }
                
                break;
            }

            case CustomerBeachState.STATE_WAITING_ORDER:
            {
                break;
            }

            case CustomerBeachState.STATE_CUSTOMER_RECEIVE_ORDER:
            {
                HideFood();
                HideCloud();
                _controller.customerServed = true;
                if (_controller.TimeIsOver)
                {
                    // GameOver is called, but the reaction sequence below still runs.
                    _controller.GameOver();
                }
                
                AudioPlayer.Instance.Play("Zvyk zaleta");
                // After 1.6 seconds the receive animation plays with one of two laughs (Range(0,
                // 2) yields 0 or 1). After the length of the "joy" clip, the customer walks to the
                // end point at speed 4 and then resets.
                DOVirtual.DelayedCall(1.6f, () =>
                {
                    _customerAnimator.SetTrigger("receive_order");
                    AudioPlayer.Instance.Play(new string[] { "Smex 1", "smex 2"}[Random.Range(0, 2)]);

                    DOVirtual.DelayedCall(_customerAnimator.GetCurrentClipLength("joy"), () =>
                    {
                        MoveToPoint(_customer.position, _endPoint.position, _customer, 4).OnComplete(() =>
                        {
                            State = CustomerBeachState.STATE_RESET_CUSTOMER;
                        });

                        // One second after leaving, cuts the name from "_employed" onward, so
                        // StartCustomer can claim this point again.
                        DOVirtual.DelayedCall(1, () => { _finalPoint.name = _finalPoint.name.Remove(_finalPoint.name.IndexOf("_employed"));});
                    });
                });

                break;
            }

            case CustomerBeachState.STATE_RESET_CUSTOMER:
            {
                _customer.position = _startPoint.position;
                _order = null;
                // After one second the customer is ready to be started again.
                DOVirtual.DelayedCall(1, () => { State = CustomerBeachState.STATE_CUSTOMER_IS_READY_TO_START; });
                break;
            }
        }
    }
}
