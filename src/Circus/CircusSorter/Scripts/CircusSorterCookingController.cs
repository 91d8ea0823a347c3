using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using OBTAVEL_Prototype;
using Extensions;
using UnityEngine.SceneManagement;


/// <summary>
/// Kitchen scene for one circus order. It reads the order from BufferController and shows it as a
/// step list. After the top bun it writes the order back and returns to CircusSorter.
/// </summary>
public class CircusSorterCookingController : BaseSceneController
{

#region Orders
    private CircusSorterOrder _order { get; set; }
    private CircusSorterCookingState _sceneState { get; set; }
    private UnityEngine.Transform _orderTabTopBun;
    private UnityEngine.Transform _orderTabBottomBun;
    private UnityEngine.Transform _orderSauce;
    private List<UnityEngine.Transform> _orderIngridients;
    private SpriteRenderer _drawRenderer { get; set; }
    /// <summary>
    /// Step-list entry for one bun of the given food and colour. A pair not listed gives the
    /// default Info.
    /// </summary>
    private CircusSorterTab.Item.Info GetInfoByFood(CircusSorterFoodType foodType, CircusSorterBunsColor bunsColor, bool bottom)
    {
        switch (bunsColor)
        {
            case CircusSorterBunsColor.COLOR_BLACK:
                switch (foodType)
                {
                    case CircusSorterFoodType.FOOD_BURGER:
                        if (bottom)
                            return new CircusSorterTab.Item.Info(_burgerBlackBottomName, _burgerBlackBottomSprite);
                        else
                            return new CircusSorterTab.Item.Info(_burgerBlackTopName, _burgerBlackTopSprite);
                    case CircusSorterFoodType.FOOD_HOTDOG:
                        if (bottom)
                            return new CircusSorterTab.Item.Info(_hotDogBlackBottomName, _hotDogBlackBottomSprite);
                        else
                            return new CircusSorterTab.Item.Info(_hotDogBlackTopName, _hotDogBlackTopSprite);
                }
                break;
            case CircusSorterBunsColor.COLOR_WHITE:
                switch (foodType)
                {
                    case CircusSorterFoodType.FOOD_BURGER:
                        if (bottom)
                            return new CircusSorterTab.Item.Info(_burgerWhiteBottomName, _burgerWhiteBottomSprite); 
                        else
                            return new CircusSorterTab.Item.Info(_burgerWhiteTopName, _burgerWhiteTopSprite);
                    case CircusSorterFoodType.FOOD_HOTDOG:
                        if (bottom)
                            return new CircusSorterTab.Item.Info(_hotDogWhiteBottomName, _hotDogWhiteBottomSprite);
                        else
                            return new CircusSorterTab.Item.Info(_hotDogWhiteTopName, _hotDogWhiteTopSprite);
                }
                break;
        }

        return default(CircusSorterTab.Item.Info);
    }

    /// <summary>
    /// The sausage entry depends on the food type; every other ingredient has one entry for both
    /// foods.
    /// </summary>
    private CircusSorterTab.Item.Info GetInfoByFood(CircusSorterFoodType foodType, CircusSorterIngridient ingridient)
    {
        switch (ingridient)
        {
            case CircusSorterIngridient.INGRIDIENT_SAUSAGE:
                switch (foodType)
                {
                    case CircusSorterFoodType.FOOD_BURGER:
                        return new CircusSorterTab.Item.Info(_burgerSausageName, _burgerSausageSprite);
                    case CircusSorterFoodType.FOOD_HOTDOG:
                        return new CircusSorterTab.Item.Info(_hotdogSausageName, _hotdogSausageSprite);
                }
                break;
            case CircusSorterIngridient.INGRIDIENT_CABBAGE:
                return new CircusSorterTab.Item.Info(_cabbageName, _cabbageSprite);
            case CircusSorterIngridient.INGRIDIENT_TOMATOES:
                return new CircusSorterTab.Item.Info(_tomatoName, _tomatoSprite);
            case CircusSorterIngridient.INGRIDIENT_CHEESE:
                return new CircusSorterTab.Item.Info(_cheeseName, _cheeseSprite);
            case CircusSorterIngridient.INGRIDIENT_ONION:
                return new CircusSorterTab.Item.Info(_onionName, _onionSprite);
            case CircusSorterIngridient.INGRIDIENT_MUSHROOMS:
                return new CircusSorterTab.Item.Info(_mushroomsName, _mushroomsSprite);
        }

        return default(CircusSorterTab.Item.Info);
    }

    private CircusSorterTab.Item.Info GetInfoByFood(CircusSorterSauce sauce)
    {
        switch (sauce)
        {
            case CircusSorterSauce.SAUСE_KETCHUP:
                return new CircusSorterTab.Item.Info(_ketchupName, _ketchupSprite);
            case CircusSorterSauce.SAUСE_MAYONNAISE:
                return new CircusSorterTab.Item.Info(_mayonnaiseName, _mayonnaiseSprite);
            case CircusSorterSauce.SAUСE_MUSTARD:
                return new CircusSorterTab.Item.Info(_mustardName, _mustardSprite);
        }

        return default(CircusSorterTab.Item.Info);
    }

    private Collider2D _foodBottomCollider { get; set; }

    private Collider2D _foodTopCollider { get; set; }

    public Stack<DG.Tweening.Tween> DestroyableTweens
    {
        get { return _destroyableTweens; }
        set { _destroyableTweens = value; }
    }

#endregion

#region Variables

    [SerializeField]
    private Transform _gridIngridients;
    [SerializeField]
    private Transform _plate;

    [SerializeField]
    private Transform _hotDogBunTopTablePoint;
    [SerializeField]
    private Transform _hotDogBunBottomTablePoint;

    [SerializeField]
    private Transform _burgerBunTopTablePoint;
    [SerializeField]
    private Transform _burgerBunBottomTablePoint;

    [SerializeField]
    private SpriteRenderer _topBunBurgerWhiteSR;
    [SerializeField]
    private SpriteRenderer _bottomBunBurgerWhiteSR;
    [SerializeField]
    private SpriteRenderer _topBunBurgerBlackSR;
    [SerializeField]
    private SpriteRenderer _bottomBunBurgerBlackSR;
    [SerializeField]
    private SpriteRenderer _topBunHotDogWhiteSR;
    [SerializeField]
    private SpriteRenderer _bottomBunHotDogWhiteSR;
    [SerializeField]
    private SpriteRenderer _topBunHotDogBlackSR;
    [SerializeField]
    private SpriteRenderer _bottomBunHotDogBlackSR;

    [SerializeField]
    private Collider2D _mustardCollider;
    [SerializeField]
    private Collider2D _mayonnaiseCollider;
    [SerializeField]
    private Collider2D _ketchupCollider;
    [SerializeField]
    private SpriteRenderer _hotDogSauceDrawSprite;
    [SerializeField]
    private SpriteRenderer _burgerSauceDrawSprite;

    [SerializeField]
    private Transform _tabTransform;

    //Burger buns sprites
    [SerializeField]
    private string _burgerBlackBottomName = "Burger bun";
    [SerializeField]
    private UnityEngine.Sprite _burgerBlackBottomSprite;

    [SerializeField]
    private string _burgerBlackTopName = "Burger bun";
    [SerializeField]
    private UnityEngine.Sprite _burgerBlackTopSprite;

    [SerializeField]
    private string _burgerWhiteBottomName = "Burger bun";
    [SerializeField]
    private UnityEngine.Sprite _burgerWhiteBottomSprite;

    [SerializeField]
    private string _burgerWhiteTopName = "Burger bun";
    [SerializeField]
    private UnityEngine.Sprite _burgerWhiteTopSprite;

    //Hot dog buns sprites
    [SerializeField]
    private string _hotDogBlackBottomName = "Hotdog bun";
    [SerializeField]
    private UnityEngine.Sprite _hotDogBlackBottomSprite;

    [SerializeField]
    private string _hotDogBlackTopName = "Hotdog bun";
    [SerializeField]
    private UnityEngine.Sprite _hotDogBlackTopSprite;

    [SerializeField]
    private string _hotDogWhiteBottomName = "Hotdog bun";
    [SerializeField]
    private UnityEngine.Sprite _hotDogWhiteBottomSprite;

    [SerializeField]
    private string _hotDogWhiteTopName = "Hotdog bun";
    [SerializeField]
    private UnityEngine.Sprite _hotDogWhiteTopSprite;

    //Sauces sprites
    [SerializeField]
    private string _ketchupName = "Ketchup";
    [SerializeField]
    private Sprite _ketchupSprite;
    /// <summary>
    /// Tint of the sauce drawing, chosen in OnBunsDropped from the order's sauce.
    /// </summary>
    private readonly string _mayonnaiseColorHex = "#F9ECC9FF";
    private readonly string _ketchupColorHex = "#D24343FF";
    private readonly string _mustardColorHex = "#FFE200FF";

    [SerializeField]
    private string _mayonnaiseName = "Mayonnaise";
    [SerializeField]
    private Sprite _mayonnaiseSprite;

    [SerializeField]
    private string _mustardName = "Mustard";
    [SerializeField]
    private Sprite _mustardSprite;

    [SerializeField]
    private string _tomatoName = "Tomatoes";
    [SerializeField]
    private Sprite _tomatoSprite;

    [SerializeField]
    private string _cabbageName = "Cabbage";
    [SerializeField]
    private Sprite _cabbageSprite;

    [SerializeField]
    private string _onionName = "Onion";
    [SerializeField]
    private Sprite _onionSprite;

    [SerializeField]
    private string _cheeseName = "Cheese";
    [SerializeField]
    private Sprite _cheeseSprite;

    [SerializeField]
    private string _mushroomsName = "Mushrooms";
    [SerializeField]
    private Sprite _mushroomsSprite;

    //Sausages
    [SerializeField]
    private string _hotdogSausageName = "Hotdog sausage";
    [SerializeField]
    private Sprite _hotdogSausageSprite;

    [SerializeField]
    private string _burgerSausageName = "Burger sausage";
    [SerializeField]
    private Sprite _burgerSausageSprite;

    private CircusSorterTab _circusSorterTab;

    private Collider2D _chosenSauceCollider;

    [SerializeField]
    private Transform _foodPartsParent;
    [SerializeField]
    private Transform _ingridientsParent;
    [SerializeField]
    private Transform _sausages;

    /// <summary>
    /// Killed in OnDestroy, so a pending scene switch or speech doesn't fire after the scene is
    /// gone.
    /// </summary>
    private Stack<DG.Tweening.Tween> _destroyableTweens = new Stack<Tween>();

    private List<CircusSorterIngridient> _ingridientsLeft;

    private CircusCustomer _orderedCustomer;
    private int _customersServed;

#endregion

    private DG.Tweening.Tween _introSpeechTween;

    private void LoadOrder()
    {
        _sceneState = CircusSorterCookingState.STATE_TAKE_BUN_BOTTOM;

        // Hp-78 follows hp-77 after hp-77's returned length. The tween is kept so dropping the
        // buns can cut the intro short.
        _introSpeechTween = DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-77"), () =>
            {
                AudioPlayer.Instance.PlaySpeech("hp-78");
            }, false);

        _destroyableTweens.Push(_introSpeechTween);

        // Written back under the same keys in OnBunTopClosed before the scene switches.
        _order = (CircusSorterOrder)BufferController.GetTemporaryDataByKey(BufferKey.KEY_CIRCUS_SORTER_ORDER);
        _orderedCustomer = (CircusCustomer)BufferController.GetTemporaryDataByKey(BufferKey.KEY_CIRCUS_SORTER_CUSTOMER);

        object customersServedObj = BufferController.GetTemporaryDataByKey(BufferKey.KEY_CUSTOMERS_SERVED);
        // No entry counts as zero served.
        _customersServed = (customersServedObj == null ? 0 : (int)customersServedObj);

        if (_order == null)
        {
            Logger.Error("Order not loaded.");
            _order = new CircusSorterOrder(CircusSorterFoodType.FOOD_HOTDOG, CircusSorterBunsColor.COLOR_WHITE,
            new List<CircusSorterIngridient> {
                CircusSorterIngridient.INGRIDIENT_CABBAGE,
                CircusSorterIngridient.INGRIDIENT_TOMATOES,
                CircusSorterIngridient.INGRIDIENT_SAUSAGE}, CircusSorterSauce.SAUСE_KETCHUP);
        }

        // Enum names without their prefix, lowered, are the grid lookup names. Example:
        // FOOD_BURGER and COLOR_BLACK give "burgerblack", then "burgerblacktop" and
        // "burgerblackbottom".
        string foodTypeString = _order.foodType.ToString().Remove(0, "FOOD_".Length);
        string bunsColorString = _order.bunsColor.ToString().Remove(0, "COLOR_".Length);

        string bunsName = (foodTypeString+bunsColorString).ToLower();

        Transform currentBunsTop = _gridIngridients.FindByNamePartToLowerInChildren(bunsName+"top");
        Transform currentBunsBottom = _gridIngridients.FindByNamePartToLowerInChildren(bunsName+"bottom");

        _orderTabTopBun = currentBunsTop;
        _orderTabBottomBun = currentBunsBottom;

        _orderTabTopBun.gameObject.SetActive(true);
        _orderTabBottomBun.gameObject.SetActive(true);

        _orderSauce = _gridIngridients.FindByNamePartToLowerInChildren(_order.sauce.ToString().Remove(0, "SAUCE_".Length).ToLower());
        _orderSauce.gameObject.SetActive(true);

        _orderIngridients = new List<Transform>();

        for (int i = 0, len = _order.ingridients.Count; i < len; i++)
        {
            CircusSorterIngridient currItem = _order.ingridients[i];
            string currItemName = currItem.ToString().Remove(0, "INGRIDIENT_".Length);

            Transform currItemTransform = _gridIngridients.FindByNamePartToLowerInChildren(currItemName.ToLower());

            // There is one sausage per food, so its name gets the food type. Example: SAUSAGE with
            // HOTDOG gives "sausagehotdog".
            switch (currItem)
            {
                case CircusSorterIngridient.INGRIDIENT_SAUSAGE:
                    currItemTransform = _gridIngridients.FindByNamePartToLowerInChildren((currItemName+foodTypeString).ToLower());
                    break;
                default:
                    currItemTransform = _gridIngridients.FindByNamePartToLowerInChildren(currItemName.ToLower());
                    break;
            }


            // Each ordered item needs a grid child whose name holds its name part.
            currItemTransform.gameObject.SetActive(true);
            _orderIngridients.Add(currItemTransform);
        }

        // The list runs bottom bun, sauce, ingredients in order, then top bun. MoveOutlineAt
        // advances one entry per finished step, and IsIngridientRequested checks the current
        // entry, so ingredients must be added in this order.
        var foodBrickList = new List<CircusSorterTab.Item.Info>();
        foodBrickList.Add(GetInfoByFood(_order.foodType, _order.bunsColor, true));
        foodBrickList.Add(GetInfoByFood(_order.sauce));
        foreach (var item in _order.ingridients)
        {
            foodBrickList.Add(GetInfoByFood(_order.foodType, item));
        }
        foodBrickList.Add(GetInfoByFood(_order.foodType, _order.bunsColor, false));

        _circusSorterTab = new CircusSorterTab(_tabTransform.GetComponent<RectTransform>(), foodBrickList);

        _circusSorterTab.RollOut();
    }

    /// <summary>
    /// Only the ingredient at the outline is accepted. Example: the entry "Hotdog sausage" holds
    /// "sausage".
    /// </summary>
    private bool IsIngridientRequested(CircusSorterIngridient ingridient)
    {
        return _circusSorterTab.GetCurrentInfo()
                .name.ToLower().Contains(ingridient.ToString().Remove(0, "INGRIDIENT_".Length).ToLower());
    }

    /// <summary>
    /// Speed for the top bun's last move in OnBunTopClosed.
    /// </summary>
    private float _foodFlySpeed = 1.8f;
    private int _lastSpriteOrder { get; set; }

    private void Awake()
    {
        MoneyController.Instance.SetActiveState(true);
        PopUpController.Instance.ActivatePopUpMenu(null, 
                new Vector3(-0.020f, -3.40f, 0.000f), 
                Vector3.one * 5.3f, true);


        // Bun sort orders start here: the bottom bun takes 6 and the top bun 7.
        _lastSpriteOrder = 6;
        _order = new CircusSorterOrder(CircusSorterFoodType.FOOD_BURGER, CircusSorterBunsColor.COLOR_BLACK,
            new List<CircusSorterIngridient> {
                CircusSorterIngridient.INGRIDIENT_SAUSAGE,
                CircusSorterIngridient.INGRIDIENT_CABBAGE,
                CircusSorterIngridient.INGRIDIENT_TOMATOES,
                CircusSorterIngridient.INGRIDIENT_CHEESE,
                CircusSorterIngridient.INGRIDIENT_ONION,
                CircusSorterIngridient.INGRIDIENT_MUSHROOMS}, CircusSorterSauce.SAUСE_KETCHUP);

        LoadOrder();

        _ingridientsLeft = new List<CircusSorterIngridient>();
        // A copy, so removing from it leaves _order.ingridients whole for the hand-back.
        _ingridientsLeft.AddRange(_order.ingridients);

        FixDraggableBunsSortingOrder();

        TimeController.Instance.ActivateTimer(new Vector2(-350f, 115f), false);
        TimeController.Instance.ShowTimer(new Vector2(-350f, -10f), 1f);

        if (_order != null)
        {
            TimeController.Instance.Continue();
        }
        else
        {
            TimeController.Instance.StartCount(40);
        }

        // Time-out only stops and hides the timer, through DestroyTimer.
        TimeController.Instance.TimeIsOverEvent += OnTimeEnded;
    }

    private int CalculateStars()
    {
        return _customersServed.Normalize(1, 3);
    }

    private void OnTimeEnded()
    {
        DestroyTimer();
    }

    bool _destroyedTimer = false;
    private bool _timeIsOver;
    private bool _saucePainted;

    /// <summary>
    /// Runs only once, whether reached by time-out, the finished order or OnDestroy.
    /// </summary>
    private void DestroyTimer()
    {
        if(!_destroyedTimer)
        {
            _destroyedTimer = true;
        
            TimeController.Instance.HideTimer(new Vector2(-350f, 115f), 1f);
            TimeController.Instance.StopCount();
            TimeController.Instance.TimeIsOverEvent -= OnTimeEnded;
        }
    }

    private void OnDestroy()
    {
        HideFingerTutorial();

        while(_destroyableTweens.Count != 0)
        {
            _destroyableTweens.Pop().KillIfPlaying();
        }

        TimeController.Instance.DeactivateTimer();

        MoneyController.Instance.SetActiveState(false);

        DestroyTimer();

        PopUpController.Instance.DeactivatePopUpMenu();
    }

    private void FixDraggableBunsSortingOrder()
    {
        //Fix the sorting order of Sprites so in can be dragged properly (bottom, then top bun)!!!
        var currFoodType = _order.foodType;
        var currBunsColor = _order.bunsColor;

        Transform draggedTransformTop = null, draggedTransformBottom = null;

        switch (currBunsColor)
        {
            case CircusSorterBunsColor.COLOR_BLACK:
                switch (currFoodType)
                {
                    case CircusSorterFoodType.FOOD_BURGER:
                        // Example: counter 6 gives the bottom bun 6 and the top bun 7, and leaves
                        // the counter at 8.
                        _bottomBunBurgerBlackSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;
                        _topBunBurgerBlackSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;

                        draggedTransformTop = _topBunBurgerBlackSR.transform;
                        draggedTransformBottom = _bottomBunBurgerBlackSR.transform;
                        break;
                    case CircusSorterFoodType.FOOD_HOTDOG:
                        _bottomBunHotDogBlackSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;
                        _topBunHotDogBlackSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;

                        draggedTransformTop = _topBunHotDogBlackSR.transform;
                        draggedTransformBottom = _bottomBunHotDogBlackSR.transform;
                        break;
                }
                break;
            case CircusSorterBunsColor.COLOR_WHITE:
                switch (currFoodType)
                {
                    case CircusSorterFoodType.FOOD_BURGER:
                        _bottomBunBurgerWhiteSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;
                        _topBunBurgerWhiteSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;

                        draggedTransformTop = _topBunBurgerWhiteSR.transform;
                        draggedTransformBottom = _bottomBunBurgerWhiteSR.transform;
                        break;
                    case CircusSorterFoodType.FOOD_HOTDOG:
                        _bottomBunHotDogWhiteSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;
                        _topBunHotDogWhiteSR.sortingOrder = _lastSpriteOrder;
                        _lastSpriteOrder++;

                        draggedTransformTop = _topBunHotDogWhiteSR.transform;
                        draggedTransformBottom = _bottomBunHotDogWhiteSR.transform;
                        break;
                }
                break;
        }

        // Five-plus players see a looped drag from the top bun to the plate; younger ones see a
        // looped tap on the bottom bun.
        if(AgeController.IsAge(Age.AGE_FIVE_PLUS))
        {
            ShowFingerTutorial(new DragNDrop(draggedTransformTop, _plate, 2.5f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D).SetLoops(-1, LoopType.Restart));
        }
        else
        {
            ShowFingerTutorial(new Tap(draggedTransformBottom).SetLoops(-1));
        }
    }

    private void ReturnDraggableFoodPart(UnityEngine.Transform part)
    {
        part.SetParent(_foodPartsParent);
    }

    /// <summary>
    /// First step-list item whose name holds the part, or null if none does.
    /// </summary>
    private Transform GetOrderIngridient(string namePartToLower)
    {
        for(int i = 0, len = _orderIngridients.Count; i < len ; i ++)
        {
            var currIngridient = _orderIngridients[i];
            if(currIngridient.name.ToLower().Contains(namePartToLower))
            {
                return currIngridient;
            }
        }

        return null;
    }

    /// <summary>
    /// The scene ingredient of this type for the order's food, searching ingredients before
    /// sausages. AsIngridient throws on a child whose name holds no ingredient.
    /// </summary>
    private Transform GetOrderIngridient(CircusSorterIngridient ingridientType)
    {
        var len = _orderIngridients.Count;

        foreach(Transform ingridient in _ingridientsParent)
        {
            if(AsIngridient(ingridient.name) == ingridientType && IsFoodType(ingridient.name, _order.foodType))
                return ingridient;
        }

        foreach(Transform sausage in _sausages)
        {
            if(AsIngridient(sausage.name) == ingridientType && IsFoodType(sausage.name, _order.foodType))
                return sausage;
        }

        return null;
    }

    /// <summary>
    /// Needs a child named "Image_Mark". The tick grows from 0 to full size.
    /// </summary>
    private void MarkAsDone(UnityEngine.Transform orderFoodPart)
    {
        var tickMark = orderFoodPart.Find("Image_Mark");
        AudioPlayer.Instance.Play("galochka");
        tickMark.gameObject.SetActive(true);
        tickMark.localScale = Vector3.zero;
        tickMark.DOScale(1f, 0.8f).SetEase(Ease.OutElastic);
    }

    /// <summary>
    /// Takes the matching part out of _foodPartsParent, places it under the pointer above the food
    /// and unparents it. ReturnDraggableFoodPart puts it back. Needs currMouseScreenPos to hold a
    /// value.
    /// </summary>
    private UnityEngine.Transform GetDraggableFoodPart(CircusSorterIngridient ingridient)
    {
        var namePartToLower = ingridient.ToString().ToLower().Remove(0, "INGRIDIENT_".Length);

        foreach(Transform part in _foodPartsParent)
        {
            if(part.name.ToLower().Contains(namePartToLower))
            {
                if(IsFoodType(part.name, _order.foodType))
                {
                    part.GetComponent<SpriteRenderer>().sortingOrder = _lastSpriteOrder + 1;

                    Vector3 mousePosDrag = Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value);
                    mousePosDrag.z = 0f;
                    part.position = mousePosDrag;

                    part.SetParent(null);

                    return part;
                }
            }
        }

        return null;
    }

    private bool IsFoodType(string objectName, CircusSorterFoodType foodType)
    {
        return objectName.ToLower().Contains(foodType.ToString().ToLower().Remove(0, "FOOD_".Length));
    }

    private bool IsBunsColor(string objectName, CircusSorterBunsColor bunsColor)
    {
        return objectName.ToLower().Contains(bunsColor.ToString().ToLower().Remove(0, "COLOR_".Length));
    }

    /// <summary>
    /// The first enum value, in declared order, whose name without prefix is in the object name
    /// wins. With none, the out value is -1.
    /// </summary>
    private bool IsIngridient(string objectName, out CircusSorterIngridient ingridientValue)
    {
        foreach (CircusSorterIngridient element in Enum.GetValues(typeof(CircusSorterIngridient)))
        {
            if(objectName.ToLower().Contains(element.ToString().ToLower().Remove(0, "INGRIDIENT_".Length)))
            {
                ingridientValue = element;
                return true;
            }
        }

        ingridientValue = (CircusSorterIngridient)(-1);
        return false;
    }

    private CircusSorterIngridient AsIngridient(string objectName)
    {
        CircusSorterIngridient ingridient;
        if(IsIngridient(objectName, out ingridient))
        {
            return ingridient;
        }

        throw new Exception("Ingridient not recognized.");
    }

    private bool IsNeededIngridient(CircusSorterIngridient ingridient)
    {
        foreach(var item in _ingridientsLeft)
        {
            if(item == ingridient)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Bottom bun step done: the outline moves to the sauce and the intro speech is cut.
    /// </summary>
    private void OnBunsDropped(UnityEngine.Transform bunsTransform)
    {
        _circusSorterTab.MoveOutlineAt(_circusSorterTab.currentIndex+1);

        AudioPlayer.Instance.Play("Zvyk zaleta");
        _introSpeechTween.KillIfPlaying();

        var mainBunsTransform = bunsTransform;
        var bottomBunDragged = bunsTransform.FindByNamePartToLowerInChildren("bottom");
        var topBunDragged = bunsTransform.FindByNamePartToLowerInChildren("top");
    
        MarkAsDone(_orderTabBottomBun);
    
        // The buns' food type is read from their name. If none is found, only an error is logged.
        CircusSorterFoodType? currentFoodType = null;
        foreach (CircusSorterFoodType item in Enum.GetValues(typeof(CircusSorterFoodType)))
        {
            if(IsFoodType(bunsTransform.name, item))
            {
                currentFoodType = item;
                break;
            }
        }

        if(currentFoodType.HasValue)
        {
        
            // The buns fly to the parent frame of that food's table point, then each half moves to
            // its own point in that frame.
            Transform dir_ink_wrapper_burger = _burgerBunBottomTablePoint.parent;
            Transform dir_ink_wrapper_hotdog = _hotDogBunTopTablePoint.parent;

            Transform foodParentFromDrawRenderer;
            Transform realBunsTop, realBunsBottom;
            switch (currentFoodType.Value)
            {
                case CircusSorterFoodType.FOOD_BURGER:
                    _drawRenderer = _burgerSauceDrawSprite;
                    foodParentFromDrawRenderer = dir_ink_wrapper_burger;
                    realBunsTop = _burgerBunTopTablePoint;
                    realBunsBottom = _burgerBunBottomTablePoint;
                    break;
                case CircusSorterFoodType.FOOD_HOTDOG:
                    _drawRenderer = _hotDogSauceDrawSprite;
                    foodParentFromDrawRenderer = dir_ink_wrapper_hotdog;
                    realBunsTop = _hotDogBunTopTablePoint;
                    realBunsBottom = _hotDogBunBottomTablePoint;
                    break;
                default:
                    throw new Exception("Food wasn't recognized");
            }

            Color currentSauceColor = Color.black;
            switch (_order.sauce)
            {
                case CircusSorterSauce.SAUСE_KETCHUP:
                    currentSauceColor = _ketchupColorHex.HexToColor();
                    _chosenSauceCollider = _ketchupCollider;
                    break;
                case CircusSorterSauce.SAUСE_MAYONNAISE:
                    currentSauceColor = _mayonnaiseColorHex.HexToColor();
                    _chosenSauceCollider = _mayonnaiseCollider;
                    break;
                case CircusSorterSauce.SAUСE_MUSTARD:
                    currentSauceColor = _mustardColorHex.HexToColor();
                    _chosenSauceCollider = _mustardCollider;
                    break;
            }

            ShowFingerTutorial(new Tap(_chosenSauceCollider.transform).SetLoops(-1));

            // Subscribed only once, because SUpdate offers the buns only while _drawRenderer is
            // null.
            _drawRenderer.GetComponent<PaintingAlpha>().OnPaintingFinishedEvent += OnSaucePaintFinished;
            _drawRenderer.color = currentSauceColor;
            
            _foodBottomCollider = bottomBunDragged.GetComponent<Collider2D>();
            _foodBottomCollider.enabled = true;

            _foodTopCollider = topBunDragged.GetComponent<Collider2D>();

            float flyTime = 0.5f;

            // The top bun sorts one above the bottom bun.
            _lastSpriteOrder = bottomBunDragged.GetComponent<SpriteRenderer>().sortingOrder;
            _lastSpriteOrder++;
            topBunDragged.GetComponent<SpriteRenderer>().sortingOrder = _lastSpriteOrder;
            mainBunsTransform.DORotate(foodParentFromDrawRenderer.rotation.eulerAngles, flyTime);
            mainBunsTransform.DOMove(foodParentFromDrawRenderer.position, flyTime).OnComplete(() =>
            {

                topBunDragged.DORotate(realBunsTop.rotation.eulerAngles, flyTime);
                topBunDragged.DOLocalMove(realBunsTop.localPosition, flyTime).OnComplete(() => {
                                // When the top half lands, the camera closes in on the sauce area.
                                // OnSaucePaintFinished moves it back.
                                Camera.main.transform.DOMove(new Vector3(2.3f, 0.69f, -10f), 1f).OnComplete(() => 
                                {
                                });

                                Camera.main.DOOrthoSize(3.5f, 1f);
                            });

                topBunDragged.DOScale(realBunsTop.localScale, flyTime);
                bottomBunDragged.DORotate(realBunsBottom.rotation.eulerAngles, flyTime);
                bottomBunDragged.DOLocalMove(realBunsBottom.localPosition, flyTime);
                bottomBunDragged.DOScale(realBunsBottom.localScale, flyTime);
            });
            
            mainBunsTransform.DOScale(foodParentFromDrawRenderer.localScale, flyTime);
        }
        else
        {
            Logger.Error("Food type not found");
        }
    
    }

    /// <summary>
    /// Sauce done: taps stop going to ChooseSauce, and ingredients are taken only after the 1 s
    /// zoom back.
    /// </summary>
    private void OnSaucePaintFinished()
    {
        _saucePainted = true;

        HideFingerTutorial();

        // First throws on an empty list, so the order needs at least one ingredient.
        var ingridientToDragAfterSauce = GetOrderIngridient(_ingridientsLeft.First());

        if(AgeController.IsAge(Age.AGE_FIVE_PLUS))
        {
            ShowFingerTutorial(new DragNDrop(ingridientToDragAfterSauce, _foodBottomCollider.transform
                        , 2.5f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D)
                        .SetLoops(-1, LoopType.Restart));
        }
        else
        {
            ShowFingerTutorial(new Tap(ingridientToDragAfterSauce).SetLoops(-1)); 
        }


        _circusSorterTab.MoveOutlineAt(_circusSorterTab.currentIndex+1);

        AudioPlayer.Instance.Stop("mayonez");

        var outline = _chosenSauceCollider.transform.FindByNamePartToLowerInChildren("outline");
        outline.DOScale(Vector3.zero, 2f).OnComplete(() =>
        {
            outline.gameObject.SetActive(false);
        });

        MarkAsDone(_orderSauce);

        // From now on the drawing moves with the food. Turning its collider off ends the painting.
        _drawRenderer.transform.SetParent(_foodBottomCollider.transform);
        _drawRenderer.GetComponent<PaintingAlpha>().GetComponent<Collider2D>().enabled = false;


        Camera.main.transform.DOMove(new Vector3(0f, 0f, -10f), 1f);

        Camera.main.DOOrthoSize(5.4f, 1f).OnComplete(() => {
            _sceneState = CircusSorterCookingState.STATE_TAKE_INGRIDIENTS;
            AudioPlayer.Instance.PlaySpeech("hp-79");
            _foodTopCollider.GetComponent<SpriteRenderer>().sortingOrder = _lastSpriteOrder;
        });
    
    }

    /// <summary>
    /// Ingredient step done: it is ticked on the list and put on the bottom bun.
    /// </summary>
    private void OnIngridientDropped(UnityEngine.Transform ingredientTransform, CircusSorterIngridient ingredient)
    {
        AudioPlayer.Instance.Play("Zvyk zaleta");
        _circusSorterTab.MoveOutlineAt(_circusSorterTab.currentIndex+1);
        MarkAsDone(GetOrderIngridient(ingredient.ToString().Remove(0, "INGRIDIENT_".Length).ToLower()));
        ingredientTransform.SetParent(_foodBottomCollider.transform);

        // For five-plus drags only the sausage snaps to the centre, and other ingredients stay
        // where dropped. A tap always centres the ingredient.
        if(AgeController.IsAge(Age.AGE_FIVE_PLUS))
        {
            switch (ingredient)
            {
                case CircusSorterIngridient.INGRIDIENT_SAUSAGE:
                        ingredientTransform.DOLocalMove(Vector3.zero, 0.5f);
                    break;
                default:
                    break;
            }
        }
        else
        {
                ingredientTransform.DOLocalMove(Vector3.zero, 0.5f);
        }

        // Each new ingredient draws above the one before.
        ingredientTransform.GetComponent<SpriteRenderer>().sortingOrder = _lastSpriteOrder;
        _lastSpriteOrder++;

        // Removes one occurrence, so a repeated ingredient needs one drop for each time it is
        // listed.
        _ingridientsLeft.Remove(ingredient);

        // After the last ingredient, the top bun's collider comes on, above all ingredients, and
        // the looped sauce sound stops.
        if(_ingridientsLeft.Count == 0)
        {
            if(AgeController.IsAge(Age.AGE_FIVE_PLUS))
            {
                ShowFingerTutorial(new DragNDrop(_foodTopCollider.transform, _foodBottomCollider.transform
                        , 2.5f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D)
                        .SetLoops(-1, LoopType.Restart));
            }
            else
            {
                ShowFingerTutorial(new Tap(_foodTopCollider.transform).SetLoops(-1));
            }

            _foodTopCollider.enabled = true;
            _foodTopCollider.GetComponent<SpriteRenderer>().sortingOrder = _lastSpriteOrder;
            _lastSpriteOrder++;
            AudioPlayer.Instance.Stop("mayonez");
            _sceneState = CircusSorterCookingState.STATE_TAKE_BUN_TOP;
        }
        else
        {
            var ingridientToDragOnNext = GetOrderIngridient(_ingridientsLeft.First());

            if(AgeController.IsAge(Age.AGE_FIVE_PLUS))
            {
                ShowFingerTutorial(new DragNDrop(ingridientToDragOnNext, _foodBottomCollider.transform
                        , 2.5f, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.Full3D)
                        .SetLoops(-1, LoopType.Restart));
            }
            else
            {
                ShowFingerTutorial(new Tap(ingridientToDragOnNext).SetLoops(-1));
            }
        }

    }

    /// <summary>
    /// Top bun step: the list rolls back. STATE_ALL_DONE has no case in SUpdate, so later taps are
    /// ignored.
    /// </summary>
    private void OnBunTopClosed(UnityEngine.Transform topBunTransform)
    {
        _circusSorterTab.RollBack();
        AudioPlayer.Instance.Play("Zvyk zaleta");
        _sceneState = CircusSorterCookingState.STATE_ALL_DONE;
        AudioPlayer.Instance.PlaySpeech("hp-83");
        _lastSpriteOrder ++;
        topBunTransform.SetParent(_foodBottomCollider.transform);

        var add = Vector3.zero;

        // The hot dog's top bun sits off centre by (0.5, -0.5).
        if(_order.foodType == CircusSorterFoodType.FOOD_HOTDOG)
        {
            add = new Vector3(0.5f, -0.5f);
        }

            topBunTransform.DOLocalMove(Vector3.zero+add, _foodBottomCollider.transform.position.GetTimeBySpeed(_foodTopCollider.transform.position, _foodFlySpeed));

        MarkAsDone(_orderTabTopBun);

        _foodBottomCollider.transform.DOMove(_plate.transform.position, 0.5f);


        // After 1 s the order, customer and served count go back into the buffer for the next
        // scene, and the timer stops.
        _destroyableTweens.Push(DOVirtual.DelayedCall(1f, () => {
            BufferController.AddTemporaryData(BufferKey.KEY_CIRCUS_SORTER_ORDER, _order);
            BufferController.AddTemporaryData(BufferKey.KEY_CIRCUS_SORTER_CUSTOMER, _orderedCustomer);
            BufferController.AddTemporaryData(BufferKey.KEY_CUSTOMERS_SERVED, _customersServed);

            DestroyTimer();

            if(!_timeIsOver)
            {
                SceneLoader.Instance.SwitchToScene(Scenes.CircusSorter);
            }
        }));
    }

    /// <summary>
    /// The kitchen, step by step as its tutorials show (5+ drag, younger players tap): the ordered buns go to the plate,
    /// the ordered sauce is chosen and rubbed on, each ingredient of the step list is added in turn, and the top bun
    /// closes it. A wrong bun, sauce or ingredient is refused.
    /// </summary>
    protected override void SUpdate()
    {
        bool fivePlus = AgeController.IsAge(Age.AGE_FIVE_PLUS);

        // During a drag only moving and dropping are handled; new touches wait.
        if (draggableObject != null)
        {
            if (mouseDrag)
                draggableObject.transform.position += (Vector3)GetMouseDeltaWorld();
            if (mouseUp)
                DropDragged();
            return;
        }

        if (!mouseDown)
            return;

        Collider2D touched = TouchedColliderWorld();
        if (!touched)
            return;

        switch (_sceneState)
        {
            case CircusSorterCookingState.STATE_TAKE_BUN_BOTTOM:
                // Before the buns are down, taps pick buns. After that, they pick the sauce until
                // it is painted.
                if (_drawRenderer == null)
                    TakeBuns(touched.transform.parent, fivePlus);
                else if (!_saucePainted)
                    ChooseSauce(touched);
                break;
            case CircusSorterCookingState.STATE_TAKE_INGRIDIENTS:
                CircusSorterIngridient ingridient;
                // Touches outside the ingredient and sausage parents are ignored without a
                // refusal.
                if (touched.transform.parent != _ingridientsParent && touched.transform.parent != _sausages)
                    break;
                // Refused unless it is an ingredient, the current step, and for the ordered food.
                if (!IsIngridient(touched.name, out ingridient) || !IsIngridientRequested(ingridient) || !IsFoodType(touched.name, _order.foodType))
                {
                    RefuseFoodPart(touched.transform);
                    break;
                }
                Transform part = GetDraggableFoodPart(ingridient);
                if (fivePlus)
                    StartDragging(part);
                else
                    OnIngridientDropped(part, ingridient);
                break;
            case CircusSorterCookingState.STATE_TAKE_BUN_TOP:
                if (touched != _foodTopCollider)
                    break;
                if (fivePlus)
                    StartDragging(touched.transform);
                else
                    OnBunTopClosed(touched.transform);
                break;
        }
    }

    /// <summary>
    /// The touched collider's parent is the buns group, which must have a "bottom" child. A wrong
    /// food or colour is refused.
    /// </summary>
    private void TakeBuns(Transform buns, bool fivePlus)
    {
        if (buns == null || buns.FindByNamePartToLowerInChildren("bottom") == null)
            return;
        if (!IsFoodType(buns.name, _order.foodType) || !IsBunsColor(buns.name, _order.bunsColor))
        {
            RefuseFoodPart(buns);
            return;
        }
        if (fivePlus)
            StartDragging(buns);
        else
            OnBunsDropped(buns);
    }

    private void ChooseSauce(Collider2D touched)
    {
        // Taps on anything but a sauce are ignored, and the wrong sauce is refused.
        if (touched != _ketchupCollider && touched != _mayonnaiseCollider && touched != _mustardCollider)
            return;
        if (touched != _chosenSauceCollider)
        {
            RefuseFoodPart(touched.transform);
            return;
        }
        HideFingerTutorial();
        // The loop plays until painting ends or the last ingredient is added.
        AudioPlayer.Instance.PlayIfNotPlaying("mayonez", 0f, 1f, true);
        // Enabling the drawing's collider lets the sauce be rubbed on.
        _drawRenderer.GetComponent<Collider2D>().enabled = true;
    }

    private void StartDragging(Transform dragged)
    {
        HideFingerTutorial();
        draggableObject = dragged.gameObject;
        // Kept so a missed drop can return there.
        draggableStartPosition = dragged.position;
    }

    /// <summary>Lets the dragged buns, ingredient or top bun go: over their target they are placed, elsewhere they go back.</summary>
    private void DropDragged()
    {
        Transform dragged = draggableObject.transform;
        // Cleared first, so the next SUpdate starts without a drag.
        draggableObject = null;
        switch (_sceneState)
        {
            case CircusSorterCookingState.STATE_TAKE_BUN_BOTTOM:
                // Drop radius: the buns must land within 2 units of the plate, and the other parts
                // within 1.5 of the bottom bun.
                if (Vector2.Distance(dragged.position, _plate.position) < 2f)
                    OnBunsDropped(dragged);
                else
                    dragged.DOMove(draggableStartPosition, 0.5f);
                break;
            case CircusSorterCookingState.STATE_TAKE_INGRIDIENTS:
                if (Vector2.Distance(dragged.position, _foodBottomCollider.transform.position) < 1.5f)
                {
                    OnIngridientDropped(dragged, AsIngridient(dragged.name));
                }
                else
                {
                    // A missed ingredient returns to _foodPartsParent at its local origin, where
                    // GetDraggableFoodPart looks for it.
                    ReturnDraggableFoodPart(dragged);
                    dragged.localPosition = Vector3.zero;
                }
                break;
            case CircusSorterCookingState.STATE_TAKE_BUN_TOP:
                if (Vector2.Distance(dragged.position, _foodBottomCollider.transform.position) < 1.5f)
                    OnBunTopClosed(dragged);
                else
                    dragged.DOMove(draggableStartPosition, 0.5f);
                break;
        }
    }

    private void RefuseFoodPart(Transform part)
    {
        // The refusal line plays only when no speech is playing. The part punches by 15% of its
        // scale for 0.5 s.
        AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-47");
        part.DOPunchScale(part.localScale * 0.15f, 0.5f);
    }
}
