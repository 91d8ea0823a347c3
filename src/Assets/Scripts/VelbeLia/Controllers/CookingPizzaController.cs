/*
 * Runs the pizza cooking level as a touch-driven state machine. _cafeCookingState decides what a
 * press does: pick up and drag an ingredient, swipe to roll dough, or nothing at all (NONE) while
 * an animation plays. Play goes from bringing a dough piece to the board, to growing the rolled
 * dough by swipe distance until the pizza base and the sauce hint appear. Once MoveMenuToTable
 * slides the recipe menu in, ingredients are added in menu order, one menu icon per delivery, and
 * after the last one the menu slides away and the cafe sorter scene loads. For the two-plus age
 * group (_swipeOff) a tap flies the item to its target instead of dragging it, and hints pulse the
 * object instead of showing a finger.
 */
using System.Collections.Generic;
using DG.Tweening;
using VelbeLia.Common;
using VelbeLia.Settings;
using VelbeLia.Tutorials;

using OBTAVEL_Prototype;
using UnityEngine;
using UnityEngine.SceneManagement;
using Extensions;
namespace VelbeLia.Controllers
{
    public class CookingPizzaController : ABaseLevel
    {
        /// <summary>
        /// Reset to false in InitStart and set to true only when the sauce hint starts, after the
        /// dough is fully rolled.
        /// </summary>
        public bool startCleaning { get; set; }
        /// <summary>
        /// Assigned in InitAwake, so it refers to the most recently awakened level instance.
        /// </summary>
        public static CookingPizzaController Instance;
        /// <summary>
        /// Start and end points of the finger hint for rolling; ShowDoughRollTutorial reads
        /// elements 0 and 1, so at least two are required.
        /// </summary>
        [SerializeField]
        List<Transform> _rollDough;
        /// <summary>
        /// Start and end points of the sauce finger hint; FillSauceTutorial reads elements 0 and 1.
        /// </summary>
        [SerializeField]
        List<Transform> _useSouse;
        public int rewardForSceneCount { get; set; }

        /// <summary>
        /// Name of the pizza being cooked, read from CafeSettings when the controller is created;
        /// it keys both dictionaries and selects the ingredient container path.
        /// </summary>
        string _pizza = CafeSettings.pizzaName;
        GameObject _boardObject;
        GameObject _rollDoughObject;
        GameObject _pizzaContainer;
        GameObject _menuListContainer;
        GameObject _rollingPin;
        /// <summary>
        /// Where a carried item counts as delivered: the board during the dough phase, then the
        /// pizza after MoveMenuToTable.
        /// </summary>
        GameObject _targetObject;
        GameObject _ingredientsList;
        GameObject _doughObject;
        GameObject _pizzaIngridients;
        GameObject _menuIngridients;
        /// <summary>
        /// Stays null until MoveMenuToTable finishes; SetNextIngridient animates the menu only once
        /// it is set.
        /// </summary>
        GameObject _backlight;
        GameObject _ingridientsName;
        GameObject _currIngridientMenu;
        GameObject _currIngridientPizza;
        GameObject _ingredientsContainers;
        GameObject _firstNeedIngridient;
        GameObject _ingridientName;
        GameObject _substrate;
        Vector2 _prevMousePos;
        Vector2 _currScale;
        Vector2 _currentMousePos;
        /// <summary>
        /// Holds the delayed dough hint from InitStart and later the end-of-pizza delay; KillTween
        /// cancels it when dough is picked before the hint fires.
        /// </summary>
        Tween _tweenCallback;
        /// <summary>
        /// Upward rolling pin tween, killed on release or when rolling completes.
        /// </summary>
        Tween _rollingDough;
        /// <summary>
        /// Item-flight tweens from tap mode, popped and killed in OnDestroy.
        /// </summary>
        Stack<Tween> _destroyableTweens = new Stack<Tween>();
        /// <summary>
        /// Length returned by the last AudioPlayer.Play call, used as the delay before the next
        /// hint step.
        /// </summary>
        float _time;
        float _yDistance;
        /// <summary>
        /// Index of the ingredient currently required, shared by the pizza's ingredient children
        /// and the menu's icon children.
        /// </summary>
        int _currProduct;
        /// <summary>
        /// Set while an item flies to its target; it blocks dragging and stops MoveIngredientToBack
        /// from sending the item back.
        /// </summary>
        bool _ingredientTargetReached;
        /// <summary>
        /// Set just before switching to the sorter scene, so OnDestroy keeps the chosen pizza and
        /// client settings.
        /// </summary>
        bool _backToSorterScene;
        /// <summary>
        /// True while a rolling pin pass is running; cleared when the pass ends with the dough
        /// grown, or on release.
        /// </summary>
        bool _moveOne;
        /// <summary>
        /// True once the rolling pin has been shown during the current press; cleared on release.
        /// </summary>
        bool _showOne;
        bool _checkAtOnce;
        /// <summary>
        /// True for the two-plus age group: taps move items automatically and hints pulse the
        /// target instead of animating a finger.
        /// </summary>
        bool _swipeOff;
        CafeCookingState _cafeCookingState;
        /// <summary>
        /// Names of menu icons already ticked off; IsContainingValue checks a wrong pick against
        /// them.
        /// </summary>
        List<string> _alreadyUsed;
        OBTAVEL_Tutorials.FingerTutorial _finger;
        /// <summary>
        /// Pizza objects keyed by name, and below, the menu object paired with each pizza name.
        /// </summary>
        Dictionary<string, GameObject> _pizzasAssortment;
        Dictionary<string, GameObject> _menusList;

        /// <summary>
        /// Finds every scene object by a fixed path under the level root; a missing name makes Find
        /// return null and the following .gameObject access throw. Only the container set for the
        /// current pizza is activated, and its first child is the first ingredient the player must
        /// bring.
        /// </summary>
        protected override void InitAwake()
        {
            Instance = this;

            var root = GameObject.Find("сooking_pizza").transform;
            _boardObject = root.Find("table_surface").gameObject;
            _rollDoughObject = root.Find("roll_dough").gameObject;
            _pizzaContainer = root.Find("pizza_container").gameObject;
            _menuListContainer = root.Find("menu_list").gameObject;
            _ingredientsList = root.Find("ingredients").gameObject;
            _ingredientsContainers = root.Find("containers/product_containers/" + _pizza).gameObject;
            _doughObject = root.Find("containers/dough").gameObject;
            _rollingPin = root.Find("rolling_pin").gameObject;
            _firstNeedIngridient = _ingredientsContainers.transform.GetChild(0).gameObject;
            _ingredientsContainers.SetActive(true);
            PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-2, -0.9f, 0), Vector3.one * 8.5f);

            // Wider screens (aspect at least 1.6; 16:9 is about 1.78) use the first pair of timer
            // positions, and narrower ones such as 4:3 (about 1.33) use the second.
            if (Camera.main.aspect >= 1.7f || Camera.main.aspect >= 1.6f)
            {
                TimeController.Instance.ActivateTimer(new Vector2(-360f, 115), true);
                TimeController.Instance.ShowTimer(new Vector2(-360, -10f));
            }
            else
            {
                TimeController.Instance.ActivateTimer(new Vector2(-550f, 400), true);
                TimeController.Instance.ShowTimer(new Vector2(-550, -100));
            }

            TimeController.Instance.Continue();
            MoneyController.Instance.SetActiveState(true);
        }

        /// <summary>
        /// Order matters here. The dictionaries must be filled before InitIngridientsContainers
        /// looks up the current pizza, and that must run before SetNextIngridient reads its
        /// children. The dough hint is delayed by 1.2 s and kept in _tweenCallback so an early
        /// dough pick can cancel it.
        /// </summary>
        protected override void InitStart()
        {
            startCleaning = false;

            if (AgeController.IsAge(Age.AGE_TWO_PLUS))
            {
                _swipeOff = true;
            }

            _alreadyUsed = new List<string>();
            _targetObject = _boardObject;
            _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;
            _tweenCallback = DOVirtual.DelayedCall(1.2f, () => ShowDoughTutorial(), true);
            InitDataContainers();
            InitIngridientsContainers();
            // _currProduct is still 0 and _backlight is null at this point, so this only records
            // the first required ingredient without animating.
            SetNextIngridient(_currProduct);
            SetNextIngredientToScale(_menuIngridients.transform.GetChild(0).name);
            // Unsubscribed again in OnDestroy.
            TimeController.Instance.TimeIsOverEvent += TimeIsOverHandler;
        }

        /// <summary>
        /// Marks the cafe game as finished when the timer runs out and slides the timer off screen.
        /// </summary>
        void TimeIsOverHandler()
        {
            CafeSettings.endOfGame = true;
            TimeController.Instance.HideTimer(new Vector2(-350f, 115));
        }

        /// <summary>
        /// Releases the shared singletons when the level unloads. The cafe selection is reset to
        /// NONE unless the level completed and is returning to the sorter.
        /// </summary>
        void OnDestroy()
        {
            if (!_backToSorterScene)
            {
                CafeSettings.pizzaName = "NONE";
                CafeSettings.spawnClientName = "NONE";
                CafeSettings.isSpawnClient = false;
            }

            TimeController.Instance.DeactivateTimer();

            // Only tweens pushed in MoveChoiceProductToPizza are tracked, so this loop kills those
            // and no others.
            while (_destroyableTweens.Count > 0)
            {
                _destroyableTweens.Pop().KillIfPlaying(false);
            }
            MoneyController.Instance.SetActiveState(false);
            TimeController.Instance.HideTimer(new Vector2(0, 220));
            TimeController.Instance.StopCount();
            PopUpController.Instance.DeactivatePopUpMenu();
            TimeController.Instance.TimeIsOverEvent -= TimeIsOverHandler;
        }

        /// <summary>
        /// Pairs each pizza under the pizza container with the menu child at the same index. Both
        /// containers must list their children in matching order, and the menu container needs at
        /// least as many children as there are pizzas. Duplicate pizza names make Dictionary.Add
        /// throw.
        /// </summary>
        void InitDataContainers()
        {
            _menusList = new Dictionary<string, GameObject>();
            _pizzasAssortment = new Dictionary<string, GameObject>();
            foreach (Transform pizza in _pizzaContainer.transform)
            {
                _pizzasAssortment.Add(pizza.name, pizza.gameObject);
                _menusList.Add(pizza.name, null);
            }

            var keys = new List<string>(_menusList.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                _menusList[keys[i]] = _menuListContainer.transform.GetChild(i).gameObject;
            }
        }

        /// <summary>
        /// Finds, by ingredient name, the name label and the substrate of one ingredient in the
        /// current menu and caches them so ScaleIngridientInMenu can resize them.
        /// </summary>
        void SetNextIngredientToScale(string ingridientName)
        {
            _ingridientName = _menusList[_pizza].transform.Find("ingridient_name/" + ingridientName).gameObject;
            _substrate = _menusList[_pizza].transform.Find("substrates/" + ingridientName).gameObject;
        }

        /// <summary>
        /// Scales the cached label and substrate, plus the menu icon at index, to the given value
        /// over 0.5 s: 1.1 highlights a row and 1 restores it.
        /// </summary>
        void ScaleIngridientInMenu(float scale, int index)
        {
            _ingridientName.transform.DOScale(Vector2.one * scale, 0.5f).SetEase(Ease.Linear);
            _substrate.transform.DOScale(Vector2.one * scale, 0.5f).SetEase(Ease.Linear);
            _menuIngridients.transform.GetChild(index).DOScale(Vector2.one * scale, 0.5f).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Points the current pizza ingredient and menu ingredient at index. Once the menu is on
        /// the table, it also moves the backlight to the label row of _currProduct and restores the
        /// previous icon (index - 1). After that move it highlights the new row and hints at the
        /// matching container.
        /// </summary>
        void SetNextIngridient(int index)
        {
            _currIngridientPizza = _pizzaIngridients.transform.GetChild(index).gameObject;
            _currIngridientMenu = _menuIngridients.transform.GetChild(index).gameObject;
            if (_backlight != null)
            {
                var yValue = _ingridientsName.transform.GetChild(_currProduct).position.y;

                ScaleIngridientInMenu(1f, index - 1);

                _backlight.transform.DOMoveY(yValue, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    SetNextIngredientToScale(_currIngridientMenu.name);
                    ScaleIngridientInMenu(1.1f, index);
                    // The container for the needed ingredient is looked up by the same name as the
                    // pizza ingredient.
                    var currProduct = _ingredientsContainers.transform.Find(_currIngridientPizza.name).gameObject;

                    if (_swipeOff)
                    {
                        TutorialController.Instance.isScalingAvailable = true;
                        StartCoroutine(TutorialController.Instance.ScaleTargetObject(currProduct, 0.52f, 0.47f, 0.6f));
                    }
                    else
                    {
                        var drag = new Transform[] { currProduct.transform, _pizzaContainer.transform };
                        _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(drag));
                        _finger.Play();
                    }
                });
            }
        }

        /// <summary>
        /// Both lookups use the current pizza name: the pizza's "ingridients" child holds the
        /// pieces that appear on the pizza, and the menu's "ingredients" child holds the icons that
        /// get ticked off.
        /// </summary>
        void InitIngridientsContainers()
        {

            _pizzaIngridients = _pizzasAssortment[_pizza].transform.Find("ingridients").gameObject;
            _menuIngridients = _menusList[_pizza].transform.Find("ingredients").gameObject;


        }

        /// <summary>
        /// Passed to TakeObject as its callback, and does nothing when nothing is held. In drag
        /// mode it only enables dragging; in tap mode the item is sent to its target at once. For
        /// anything but dough, the touched container is then replaced by its loose copy from the
        /// ingredients list, placed under the finger and drawn above other sprites (order 25).
        /// </summary>
        void CheckIngredientSelection()
        {
            if (_takenObject != null)
            {
                if (!_swipeOff)
                {
                    _isDragable = true;
                }
                else
                {
                    MoveChoiceProductToPizza();
                }

                if (!_takenObject.name.Contains("dough"))
                {
                    TutorialController.Instance.isScalingAvailable = false;
                    var ingridient = FindChoiceIngredient();
                    ingridient.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    ingridient.SetActive(true);
                    _takenObject = ingridient;
                    _takenObject.GetComponent<SpriteRenderer>().sortingOrder = 25;
                }
            }
        }

        /// <summary>
        /// Handles delivery in tap mode. Dough has its pickups disabled and flies to the board. An
        /// ingredient copy flies to the pizza only if it is the required one; otherwise a voice
        /// line plays and the state returns to picking at once. State NONE during flights blocks
        /// new touches.
        /// </summary>
        void MoveChoiceProductToPizza()
        {
            if (_takenObject.name.Contains("dough"))
            {
                // Stops the pending dough hint if it has not fired yet.
                KillTween();
                AudioPlayer.Instance.Stop("hp-61");
                TutorialController.Instance.isScalingAvailable = false;
                TutorialController.Instance.tutorialHand.SetActive(false);
                var ingridient = _takenObject;
                SetActiveIngridientsList(_doughObject, false);
                _destroyableTweens.Push(ingridient.transform.DOMove(_boardObject.transform.position, 0.5f)
                    .SetEase(Ease.Linear).OnComplete(() =>
                    {
                        _ingredientTargetReached = true;
                        _cafeCookingState = CafeCookingState.NONE;
                        DoughReachedBoard(ingridient);
                    }));
            }
            else
            {
                var ingridient = FindChoiceIngredient();
                _cafeCookingState = CafeCookingState.NONE;
                ingridient.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                ingridient.GetComponent<SpriteRenderer>().sortingOrder = 25;
                ingridient.SetActive(true);

                // Correct item: after landing, the copy is hidden and reset for reuse, a piece
                // appears on the pizza, and one menu icon is ticked off.
                if (ingridient.name.Equals(_currIngridientPizza.name))
                {
                    AudioPlayer.Instance.Play("Zvyk zaleta");
                    AudioPlayer.Instance.Stop("hp-70");

                    TutorialController.Instance.isScalingAvailable = false;
                    _destroyableTweens.Push(ingridient.transform.DOMove(
                        _pizzasAssortment[_pizza].transform.position, 0.5f)
                        .SetEase(Ease.Linear).
                        OnComplete(() =>
                        {
                            ingridient.SetActive(false);
                            ingridient.GetComponent<SpriteRenderer>().sortingOrder = 10;
                            ingridient.transform.position = Vector2.zero;
                            ActiveRandIngridient(_pizzasAssortment[_pizza],
                                ingridient.name);
                            SetIngridient();
                            _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;
                        }));
                }
                else
                {
                    // Wrong item: plays hp-73 if it matches an ingredient used in an earlier step
                    // and hp-72 otherwise, stopping the competing clips first.
                    if (IsContainingValue(_takenObject.name))
                    {
                        AudioPlayer.Instance.Stop("hp-72");
                        AudioPlayer.Instance.PlayIfNotPlaying("hp-73");
                    }
                    else
                    {
                        var files = new string[] { "hp-70", "hp-73" };
                        foreach (var file in files)
                        {
                            AudioPlayer.Instance.Stop(file);
                        }
                        AudioPlayer.Instance.PlayIfNotPlaying("hp-72");
                    }

                    _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;
                }
            }
        }

        /// <summary>
        /// Returns the first child of the loose ingredients list whose name equals the held
        /// object's name, or null when none matches, so containers and loose copies must share
        /// names.
        /// </summary>
        GameObject FindChoiceIngredient()
        {
            var pizzaName = _takenObject.name;
            GameObject choiceIngredient = null;
            foreach (Transform ingredient in _ingredientsList.transform)
            {
                if (ingredient.name.Equals(pizzaName))
                {
                    choiceIngredient = ingredient.gameObject;
                    return choiceIngredient;
                }
            }
            return choiceIngredient;

        }

        /// <summary>
        /// Drag mode only: each frame it moves the item with the finger and then tests whether it
        /// reached the target.
        /// </summary>
        void OnIngredientDrag()
        {
            if (_isDragable && !_ingredientTargetReached)
            {
                DragItem();
                CheckIngredientPos();
            }
        }

        /// <summary>
        /// Flies the held item back to _oldPos over 0.5 s unless it already reached its target.
        /// Ingredient copies are then hidden and reset to the origin, while dough stays visible in
        /// its container.
        /// </summary>
        void MoveIngredientToBack()
        {
            if (!_ingredientTargetReached)
            {
                var ingredientObject = _takenObject;
                _cafeCookingState = CafeCookingState.NONE;
                ingredientObject.transform.DOMove(_oldPos, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    if (!ingredientObject.name.Contains("dough"))
                    {
                        ingredientObject.SetActive(false);
                        ingredientObject.transform.position = Vector2.zero;
                    }

                    _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;
                });
            }
        }

        /// <summary>
        /// Delivery test for drag mode: within 1.8 world units of the target, the item snaps onto
        /// it. Dough goes to the board and starts rolling, and the required ingredient is consumed
        /// as in tap mode. Any other ingredient triggers the wrong-pick voice and flies back.
        /// </summary>
        void CheckIngredientPos()
        {
            if (Vector3.Distance(_takenObject.transform.position, _targetObject.transform.position) < 1.8f)
            {
                _cafeCookingState = CafeCookingState.NONE;
                if (_takenObject.name.Contains("dough"))
                {
                    _ingredientTargetReached = true;
                    _takenObject.transform.DOMove(_targetObject.transform.position, 0.5f).OnComplete(() =>
                    {
                        DoughReachedBoard(_takenObject);
                    });
                }
                else if (_takenObject.name.Equals(_currIngridientPizza.name))
                {
                    _ingredientTargetReached = true;
                    AudioPlayer.Instance.Stop("hp-70");

                    TutorialController.Instance.isScalingAvailable = false;
                    _takenObject.transform.DOMove(
                        _targetObject.transform.position, 0.5f).OnComplete(() =>
                        {
                            _takenObject.SetActive(false);
                            _takenObject.GetComponent<SpriteRenderer>().sortingOrder = 10;
                            _takenObject.transform.position = Vector2.zero;
                            ActiveRandIngridient(_pizzasAssortment[_pizza], _takenObject.name);
                            SetIngridient();
                            _ingredientTargetReached = false;
                            _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;
                        });
                }
                else
                {
                    if (IsContainingValue(_takenObject.name))
                    {
                        AudioPlayer.Instance.Stop("hp-72");
                        AudioPlayer.Instance.PlayIfNotPlaying("hp-73");
                    }
                    else
                    {
                        AudioPlayer.Instance.PlayIfNotPlaying("hp-72");
                        var files = new string[] { "hp-70", "hp-73" };
                        foreach (var file in files)
                        {
                            AudioPlayer.Instance.Stop(file);
                        }

                    }
                    MoveIngredientToBack();
                }
            }
        }

        /// <summary>
        /// Hides the placed dough and grows the roll dough sprite to scale 0.22 over 0.5 s. Only
        /// after that are its collider and the rolling state enabled, so it cannot be grabbed
        /// mid-animation.
        /// </summary>
        void DoughReachedBoard(GameObject ingridient)
        {
            ingridient.SetActive(false);
            _rollDoughObject.SetActive(true);
            _rollDoughObject.transform.DOScale(Vector2.one * 0.22f, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                _rollDoughObject.GetComponent<Collider2D>().enabled = true;
                _cafeCookingState = CafeCookingState.ROLL_DOUGH_STATE;
                ShowDoughRollTutorial();
            });
        }

        /// <summary>
        /// Ticks off one icon of the current menu ingredient: the first active child shrinks away
        /// and its name is recorded. currIndex counts the already hidden children in front of it.
        /// </summary>
        void SetIngridient()
        {
            var currIndex = 0;
            foreach (Transform ingridient in _currIngridientMenu.transform)
            {
                var product = ingridient.gameObject;
                if (product.gameObject.activeSelf)
                {
                    product.transform.DOScale(Vector2.zero, 0.25f).SetEase(Ease.OutBounce).OnComplete(() => product.gameObject.SetActive(false));
                    _alreadyUsed.Add(product.name);
                    break;
                }

                currIndex++;
            }

            //если это был последний ингридиент, ставим новый продукт
            if (currIndex.Equals(_currIngridientMenu.transform.childCount - 1))
            {
                // Shows every piece of the finished ingredient on the pizza, including pieces the
                // random picks did not reach.
                foreach (Transform child in _currIngridientPizza.transform)
                {
                    if (!child.gameObject.activeSelf)
                    {
                        child.gameObject.SetActive(true);
                    }
                }

                // Advances to the next ingredient while one remains; past the last index the pizza
                // is done.
                if (_currProduct < _pizzaIngridients.transform.childCount - 1)
                {
                    _currProduct++;
                    SetNextIngridient(_currProduct);
                }
                else
                {
                    // обработка конца пиццы
                    CheckLastProduct();
                    _isDragable = false;
                    SetActiveIngridientsList(_ingredientsContainers, false);
                    ScaleIngridientInMenu(1f, _currProduct);
                    // After 0.5 s the menu slides off to the left over 1.2 s, and only then are
                    // the client flag set and the sorter scene loaded.
                    _tweenCallback = DOVirtual.DelayedCall(0.5f, () =>
                    {
                        _menusList[_pizza].transform.DOMove(new Vector2(-11.55f, 0.95f), 1.2f).OnComplete(() =>
                        {
                            VelbeLia.Settings.CafeSettings.isSpawnClient = true;
                            _backToSorterScene = true;
                            SceneLoader.Instance.SwitchToScene(Scenes.CafeSorter);
                        });
                    }, true);
                }
            }

        }
        /// <summary>
        /// Меняем картинку продукта 
        /// </summary>
        void ActiveRandIngridient(GameObject pizza, string ingridient)
        {

            // Acts on _currIngridientPizza inside _pizzaIngridients: it shows one random hidden
            // piece and pops its scale from zero back to the stored scale over 0.25 s. At least
            // one hidden piece must remain, or indexing the empty list throws, so each pizza
            // ingredient needs at least as many pieces as menu icons.
            foreach (Transform product in _pizzaIngridients.transform)
            {
                if (product.name.Equals(_currIngridientPizza.name))
                {
                    var tempArray = new List<GameObject>();
                    foreach (Transform productElement in product)
                    {
                        if (!productElement.gameObject.activeSelf)
                        {
                            tempArray.Add(productElement.gameObject);
                        }
                    }

                    var randGameobject = tempArray[Random.Range(0, tempArray.Count)];
                    randGameobject.SetActive(true);

                    var scale = new Vector2(randGameobject.transform.localScale.x, randGameobject.transform.localScale.y);
                    randGameobject.transform.localScale = Vector2.zero;
                    randGameobject.transform.DOScale(scale, 0.25f);
                }

            }
        }

        /// <summary>
        /// Grows the held dough uniformly by 0.005 per world unit of finger movement this frame.
        /// Starting at 0.22 and finishing at an x-scale of 0.58, that is about (0.58 - 0.22) /
        /// 0.005 = 72 world units of swiping in total. Any vertical movement shows the rolling pin
        /// once per press and starts a pin pass with sound whenever none is running.
        /// </summary>
        void RollDoughBySwipe()
        {
            _prevMousePos = _currentMousePos;
            _currentMousePos = Input.mousePosition;
            var scale = _takenObject.transform.localScale;
            var directory = GetMouseDeltaWorld();
            scale.x += Mathf.Sqrt(directory.x * directory.x + directory.y * directory.y) * 0.005f;
            scale.y += Mathf.Sqrt(directory.x * directory.x + directory.y * directory.y) * 0.005f;
            _takenObject.transform.localScale = scale;

            if (!_showOne && Mathf.Abs(directory.y) > 0f)
            {
                _showOne = true;
                _rollingPin.SetActive(true);
                _rollingPin.GetComponent<SpriteRenderer>().DOFade(1f, 1f);
            }

            if (!_moveOne && Mathf.Abs(directory.y) > 0f)
            {
                _moveOne = true;
                // Scale at the start of the pass; MoveRollingPin compares against it to see
                // whether rolling continued.
                _currScale = new Vector2(scale.x, scale.y);
                MoveRollingPin();
                AudioPlayer.Instance.PlayIfNotPlaying("testo", 0f, 1f, true);
            }

            // Fully rolled: stops the pin and its sound, swaps the dough for the pizza base,
            // disables dough pickups in drag mode, and plays the sauce hint. State NONE ends
            // rolling input.
            if (scale.x >= 0.58f)
            {
                _rollingPin.GetComponent<SpriteRenderer>().DOFade(0, 1f).OnComplete(() => _rollingPin.SetActive(true));
                _rollingDough.Kill();
                AudioPlayer.Instance.Stop("testo");
                _takenObject.SetActive(false);
                _pizzasAssortment[_pizza].SetActive(true);
                if (!_swipeOff)
                {
                    SetActiveIngridientsList(_doughObject, false);
                }

                FillSauceTutorial();
                _cafeCookingState = CafeCookingState.NONE;
            }
        }

        /// <summary>
        /// Sets enabled on each Collider2D under container; GetComponentsInChildren skips inactive
        /// objects by default, so colliders on inactive children are left unchanged.
        /// </summary>
        void SetActiveIngridientsList(GameObject container, bool active)
        {
            var children = container.GetComponentsInChildren<Collider2D>();
            foreach (var child in children)
            {
                child.enabled = active;
            }
        }

        /// <summary>
        /// Returns true when comparable equals a used icon name with its last two characters
        /// removed; for example, a used name "x_1" matches "x". A used name shorter than two
        /// characters makes Substring throw.
        /// </summary>
        bool IsContainingValue(string comparable)
        {
            var result = false;
            foreach (var product in _alreadyUsed)
            {
                var currProduct = product.Substring(0, product.Length - 2);
                if (currProduct.Equals(comparable))
                {
                    result = !result;
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Reveals every child of any child named "parsley" in the pizza as the finishing topping.
        /// </summary>
        void CheckLastProduct()
        {
            foreach (Transform product in _pizzasAssortment[_pizza].transform)
            {
                if (product.name.Equals("parsley"))
                {
                    foreach (Transform greens in product.transform)
                    {
                        greens.gameObject.SetActive(true);
                    }
                }
            }
        }

        void KillTween()
        {
            if (_tweenCallback.IsActive() && _tweenCallback.IsPlaying())
            {
                _tweenCallback.Kill();
            }
        }

        /// <summary>
        /// Each pass resets the pin below the dough and moves it up to y 2.7 in 1 s. If the dough
        /// grew during the pass, the sound stops and _moveOne is cleared so the next swipe frame
        /// starts another pass. Otherwise no new pass starts until release.
        /// </summary>
        void MoveRollingPin()
        {
            _rollingPin.transform.position = new Vector3(1.32f, -0.7f, 0f);
            _rollingDough = _rollingPin.transform.DOMoveY(2.7f, 1f).SetEase(Ease.Linear).OnComplete(() =>
            {
                Vector2 currentScale = _takenObject.transform.localScale;
                if (currentScale.x > _currScale.x && currentScale.y > _currScale.y)
                {
                    AudioPlayer.Instance.Stop("testo");
                    _moveOne = false;
                }
            });
        }

        /// <summary>
        /// Entry point for the ingredient phase. It slides the current pizza's menu in, then caches
        /// its backlight and name rows, re-enables the ingredient containers and retargets
        /// deliveries to the pizza. Once the backlight has grown, it highlights the first row and
        /// starts the ingredient hint.
        /// </summary>
        public void MoveMenuToTable()
        {
            _menusList[_pizza].SetActive(true);
            _menusList[_pizza].transform.DOMoveX(-3.5f, 1.2f).SetEase(Ease.OutBounce).OnComplete(() =>
            {
                _backlight = _menusList[_pizza].transform.Find("back_light").gameObject;
                _ingridientsName = _menusList[_pizza].transform.Find("ingridient_name").gameObject;
                _ingredientTargetReached = false;
                SetActiveIngridientsList(_ingredientsContainers, true);
                _targetObject = _pizzasAssortment[_pizza];

                _backlight.transform.DOScale(new Vector2(1.9f, 2.05f), 0.5f).OnComplete(() =>
                {
                    ScaleIngridientInMenu(1.1f, 0);
                    CookingPizzaTutorial();
                });
            });
        }

        /// <summary>
        /// Hints at one random dough piece: a pulse in tap mode, otherwise a finger drag to the
        /// pizza container. _time is assigned only by later hints, so here it is normally 0 and the
        /// finger starts at once.
        /// </summary>
        void ShowDoughTutorial()
        {
            var index = Random.Range(0, _doughObject.transform.childCount);
            var dough = _doughObject.transform.GetChild(index);
            if (_swipeOff)
            {
                AudioPlayer.Instance.Play("hp-61");
                TutorialController.Instance.isScalingAvailable = true;
                StartCoroutine(TutorialController.Instance.ScaleTargetObject(dough.gameObject, 0.85f, 0.61f, 0.6f));
            }
            else
            {
                AudioPlayer.Instance.Play("hp-115");
                DOVirtual.DelayedCall(_time, () =>
                {
                    var drag = new Transform[] { dough.transform, _pizzaContainer.transform };
                    _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(drag));
                    _finger.Play();
                }, true);
            }
        }

        /// <summary>
        /// Plays the rolling voice line, stores its length and shows a finger drag between the two
        /// _rollDough points.
        /// </summary>
        void ShowDoughRollTutorial()
        {
            _time = AudioPlayer.Instance.Play("hp-62");
            var drag = new Transform[] { _rollDough[0], _rollDough[1] };
            _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(drag));
            _finger.Play();
        }

        /// <summary>
        /// Waits for the hp-64 line to finish before starting the sauce hint.
        /// </summary>
        void FillSauceTutorial()
        {
            _time = AudioPlayer.Instance.Play("hp-64");

            DOVirtual.DelayedCall(_time, () =>
            {
                startCleaning = true;
                AudioPlayer.Instance.Play("hp-66");
                var drag = new Transform[] { _useSouse[0], _useSouse[1] };
                _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(drag));
                _finger.Play();
            }, true);
        }

        /// <summary>
        /// Shows a finger drag along a fixed line across the menu while hp-69 plays. Only after the
        /// line ends does the state allow picking ingredients again, followed by a hint at the
        /// first needed container.
        /// </summary>
        void CookingPizzaTutorial()
        {
            _time = AudioPlayer.Instance.Play("hp-69");
            var start = new Vector2(-5.55f, 2.53f);
            var end = new Vector2(-1.72f, 2.53f);
            _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(start, end));
            _finger.Play();

            DOVirtual.DelayedCall(_time, () =>
            {
                _cafeCookingState = CafeCookingState.MOVE_INGREDIENT_STATE;

                if (_swipeOff)
                {
                    AudioPlayer.Instance.Play("hp-70");
                    TutorialController.Instance.isScalingAvailable = true;
                    StartCoroutine(TutorialController.Instance.ScaleTargetObject(_firstNeedIngridient, 0.52f, 0.47f, 0.6f));
                }
                else
                {
                    AudioPlayer.Instance.Play("hp-116");
                    var drag = new Transform[] { _firstNeedIngridient.transform, _pizzaContainer.transform };
                    _finger = new OBTAVEL_Tutorials.FingerTutorial(new VelbeLia.Tutorials.Drag(drag));
                    _finger.Play();
                }
            }, true);
        }

        /// <summary>
        /// Touches act only in the two interactive states; NONE ignores them while animations run.
        /// </summary>
        protected override void OnTouchDown()
        {
            switch (_cafeCookingState)
            {
                case CafeCookingState.MOVE_INGREDIENT_STATE:
                    TakeObject(() =>
                    {
                        CheckIngredientSelection();
                    });
                    break;

                case CafeCookingState.ROLL_DOUGH_STATE:
                    TakeObject();
                    break;


            }

        }

        /// <summary>
        /// Per-frame hold handling: drags in the picking state, and rolls only while the held
        /// object is the roll dough.
        /// </summary>
        protected override void OnTouch()
        {
            switch (_cafeCookingState)
            {
                case CafeCookingState.MOVE_INGREDIENT_STATE:
                    OnIngredientDrag();
                    break;
                case CafeCookingState.ROLL_DOUGH_STATE:
                    if (_takenObject && _takenObject.name.Equals("roll_dough"))
                    {
                        RollDoughBySwipe();
                    }
                    break;

            }
        }

        /// <summary>
        /// In the picking state, release returns an undelivered item to its place. In the rolling
        /// state it clears both pin flags so the next press shows and restarts the pin, then stops
        /// the current pass and fades the pin out.
        /// </summary>
        protected override void OnTouchUp()
        {
            switch (_cafeCookingState)
            {
                case CafeCookingState.MOVE_INGREDIENT_STATE:
                    ReleaseObject(() =>
                    {
                        MoveIngredientToBack();
                    });
                    break;

                case CafeCookingState.ROLL_DOUGH_STATE:
                    _moveOne = false;
                    _showOne = false;
                    _rollingDough.Kill();
                    ReleaseObject();
                    _rollingPin.GetComponent<SpriteRenderer>().DOFade(0, 1f).OnComplete(() =>
                   _rollingPin.SetActive(true));
                    AudioPlayer.Instance.Stop("testo");
                    break;
            }
        }

    }
}
