/*
 * Runs a cafe feeding level in which taps move through client choice, product choice from a
 * dessert machine and a coffee machine, and throwing each product onto a salver. currStateCafe
 * routes every touch, and most state changes happen inside DOTween completion callbacks, so a step
 * only unlocks when its animation ends. Once a salver holds one dessert and one coffee, it is
 * shrunk, moved to the client's chair, and the client is sent there. ChangePerspective and
 * ChangePerspectiveBack zoom the camera and slide the machines in and out; the way back either
 * spawns the next client or ends the level. Coin events from MoneyController and the timer event
 * from TimeController decide when the popup with stars is shown.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using VelbeLia.Common;
using VelbeLia.Objects;
using VelbeLia.Settings;
using VelbeLia.Spawners;
using VelbeLia.Tutorials;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VelbeLia.Controllers
{
    public class ClientsFeedingController : ABaseLevel
    {
        private readonly Vector2 _targetPos = new Vector2(-4.427f, 2.378f);

        /// <summary>
        /// Every tween left in this stack is popped and killed in OnDestroy, so callbacks do not
        /// fire on destroyed objects.
        /// </summary>
        public Stack<Tween> destroyableTweens { get; set; }
        /// <summary>
        /// Gates input: OnTouchDown and OnTouchUp act only in the three STATE_ values and ignore
        /// NONE, which is set whenever an animation must finish first.
        /// </summary>
        public AnimalCafeFeedingState currStateCafe { get; set; }
        public GameObject clientHolder => _clientHolder;

        public GameObject salver => _salver;
        /// <summary>
        /// Assigned in InitAwake, so it refers to the most recently woken controller.
        /// </summary>
        public static ClientsFeedingController Instance;

        public Transform servicedClientHolder { get; set; }

        /// <summary>
        /// Lowered by each coins-received event; the controller itself never raises it.
        /// </summary>
        public int rewardForSceneCount { get; set; }
        /// <summary>
        /// Set once by ReleseSceneState when the level is wound down.
        /// </summary>
        public bool isEndOflevel { get; set; }
        /// <summary>
        /// Set in ChangePerspectiveBack when no further client will be spawned.
        /// </summary>
        public bool isAllSpawned { get; set; }
        /// <summary>
        /// While true, IsReceivedAllCoins will not end the game even after the timer has run out.
        /// </summary>
        public bool hasNextClient { get; set; }
        /// <summary>
        /// Set as soon as the timer is found expired; it stops ChangePerspectiveBack from spawning
        /// another client.
        /// </summary>
        public bool endOfGame { get; set; }

        private GameObject _productContainer;

        private GameObject _selectedProduct;
        private GameObject _clientsPool;
        private GameObject _trayDessertHolder;
        private GameObject _trayCoffeeHolder;
        private GameObject _cafeFeeding;
        private GameObject _clientHolder;

        private GameObject _lightDessertMachine;
        private GameObject _lightCoffeeMachine;

        private GameObject _chairRight;
        private GameObject _leftTableCloth;

        private GameObject _movableCoin;
        private GameObject _coinsHolder;

        private GameObject _coffeeMenuContainer;
        private GameObject _dessertMenuContainer;

        private GameObject _activeSalvers;
        /// <summary>
        /// The salver currently being filled, drawn at random from _availableSalvers.
        /// </summary>
        private GameObject _salver;
        private GameObject _coffee;

        /// <summary>
        /// Holds only the latest pending tutorial step, so KillTween can cancel the chain at
        /// whatever step it has reached.
        /// </summary>
        private Tween _tweenCallback;

        /// <summary>
        /// World X positions just off the left and right screen edges, computed in InitStart at the
        /// starting zoom and used to park the machines again.
        /// </summary>
        private float _startPosDessertMachine;
        private float _startPosCoffeeMachine;

        /// <summary>
        /// Delay before the salver tutorial moves on, taken from the value AudioPlayer.Play
        /// returns.
        /// </summary>
        private float _time;
        /// <summary>
        /// Number of products already placed on the current salver: 0, 1 or 2, where 2 sends the
        /// salver to the client.
        /// </summary>
        private int _productPivotPoint;
        /// <summary>
        /// While this is not 2, PrepareOrderToConsumption swaps in a fresh salver for the next
        /// order.
        /// </summary>
        private int _countOfServicedClients;
        private bool _coffeeMachineIsChoice;
        private bool _isScalingAvailable;
        private bool _endOfScale;
        /// <summary>
        /// Makes ReleseSceneState run only once, even though both end-of-game paths call it.
        /// </summary>
        private bool _hasReleased;
        private bool _machineIsSelected;
        /// <summary>
        /// Starts true in InitStart and is cleared by ShowSalverTutorial, so the salver tutorial
        /// plays at most once per level.
        /// </summary>
        private bool _showSalverTutorial;

        private FeedingClientsSpawner _spawner;

        private List<GameObject> _assortmentProducts;
        /// <summary>
        /// Menu icons shown for the current client, per category; SetColorActiveIcons tints only
        /// these, and ChangePerspectiveBack clears them.
        /// </summary>
        private List<GameObject> _activeIconsDessert;
        private List<GameObject> _activeIconsCoffee;
        /// <summary>
        /// Pool of salvers not yet handed to a client; PrepareOrderToConsumption removes the used
        /// one and ResetSalver returns it.
        /// </summary>
        private List<GameObject> _availableSalvers;
        /// <summary>
        /// Clients registered through SetActiveClient; when ClearSalver empties this list, dragging
        /// and the menus are switched off.
        /// </summary>
        private List<AnimalFeedingBehavior> _activeClients;

        private static readonly string _prefabPath = "Game/Prefabs/cafe_feeding_scene_logo";

        /// <summary>
        /// Resolves every scene object by a fixed hierarchy path under "cafe_feeding", so renaming
        /// any of these children makes Find return null and the .gameObject access throw.
        /// </summary>
        protected override void InitAwake()
        {
            Instance = this;
            var cafeFeedingTransform = GameObject.Find("cafe_feeding").transform;
            _cafeFeeding = cafeFeedingTransform.gameObject;
            _productContainer = cafeFeedingTransform.Find("available_orders").gameObject;
            _coffeeMenuContainer = cafeFeedingTransform.Find("machines/coffee_machine/coffee_menu_list").gameObject;
            _dessertMenuContainer = cafeFeedingTransform.Find("machines/dessert_machine/dessert_menu_list").gameObject;
            _clientsPool = cafeFeedingTransform.Find("clients_pool").gameObject;
            _trayDessertHolder = cafeFeedingTransform.Find("machines/dessert_machine/tray_placeholder").gameObject;
            _trayCoffeeHolder = cafeFeedingTransform.Find("machines/coffee_machine/tray_placeholder").gameObject;
            _coffee = cafeFeedingTransform.Find("machines/coffee_machine/coffee").gameObject;
            _activeSalvers = cafeFeedingTransform.Find("active_salvers").gameObject;
            _clientHolder = cafeFeedingTransform.Find("bar_counter/client_holder").gameObject;
            _movableCoin = cafeFeedingTransform.Find("coin").gameObject;
            _coinsHolder = cafeFeedingTransform.Find("table_centrall/coin_holder").gameObject;

            _lightDessertMachine = cafeFeedingTransform.Find("machines/dessert_machine/light").gameObject;
            _lightCoffeeMachine = cafeFeedingTransform.Find("machines/coffee_machine/light").gameObject;

            _chairRight = cafeFeedingTransform
                .Find("table_test_left/target_chairs/client_chair_right/chair_right_img").gameObject;
            _leftTableCloth = cafeFeedingTransform
                .Find("table_test_left/table_cloth").gameObject;

            servicedClientHolder = cafeFeedingTransform.Find("servicedClients");

            _activeIconsDessert = new List<GameObject>();
            _activeIconsCoffee = new List<GameObject>();

            MoneyController.Instance.SetActiveState(true);
            TimeController.Instance.ActivateTimer(new Vector3(-260f, 0f, 0f));
            // Popup scale works out to 1.7 × 5 = 8.5 on each axis.
            PopUpController.Instance.ActivatePopUpMenu(null,
                new Vector3(-2f, -.9f, 0),
                1.7f * Vector3.one * 5);
            MoneyController.Instance.SetActiveState(true);

            destroyableTweens = new Stack<Tween>();
            currStateCafe = AnimalCafeFeedingState.NONE;
        }

        /// <summary>
        /// Builds the product and salver pools, records off-screen parking positions for the
        /// machines, and subscribes to coin and timer events, which OnDestroy later unsubscribes.
        /// </summary>
        protected override void InitStart()
        {
            _assortmentProducts = new List<GameObject>();

            // Children of available_orders are the product objects that SelectedProduct matches by
            // exact name against the tapped menu icon.
            foreach (Transform product in _productContainer.transform)
            {
                _assortmentProducts.Add(product.gameObject);
            }

            InitSalversContainer();

            _activeClients = new List<AnimalFeedingBehavior>();
            _spawner = _clientsPool.GetComponent<FeedingClientsSpawner>();
            // World X of the screen's bottom corners at the current camera zoom; the machine
            // parents are parked 1.94211 units past the left edge and 1.387111 units past the
            // right edge.
            float width = Camera.main.pixelWidth;
            var bottomLeft = (Vector2) Camera.main.ScreenToWorldPoint(new Vector2(0, 0));
            var bottomRight = (Vector2) Camera.main.ScreenToWorldPoint(new Vector2(width, 0));

            _startPosDessertMachine = bottomLeft.x - 1.94211f;
            _startPosCoffeeMachine = bottomRight.x + 1.387111f;

            _showSalverTutorial = true;

            MoneyController.Instance.OnCoinsReceived += OnCoinsReceivedHandler;
            TimeController.Instance.TimeIsOverEvent += IsReceivedAllCoins;
        }

        /// <summary>
        /// Each payout lowers the remaining reward and then re-checks whether the level can end.
        /// </summary>
        private void OnCoinsReceivedHandler(int count)
        {
            rewardForSceneCount -= count;
            IsReceivedAllCoins();
        }

        private void EndOfTheGame()
        {
            TimeController.Instance.HideTimer(new Vector3(0, 220));
            TimeController.Instance.TimeIsOverEvent -= IsReceivedAllCoins;

            PopUpController.Instance.ShowPopUpMenu(SetStarsCount());
        }

        /// <summary>
        /// Acts only once the timer is effectively at zero. It marks endOfGame, but finishes the
        /// level only when no coins remain on the table and no next client is pending; otherwise a
        /// later coin event or ChangePerspectiveBack does it.
        /// </summary>
        private void IsReceivedAllCoins()
        {
            if (TimeController.Instance.LeftTime < 0.001f)
            {
                endOfGame = true;
                if (MoneyController.Instance.CoinsOnTable.Count == 0 && hasNextClient == false)
                {
                    ReleseSceneState();
                    EndOfTheGame();
                }
            }
        }

        /// <summary>
        /// Winds down the level: clears chosen products and the salver, stops the tutorial, and
        /// kills the active client's tween. The client is hidden only when no more clients will
        /// come.
        /// </summary>
        private void ReleseSceneState()
        {
            if (_hasReleased == false)
            {
                isEndOflevel = true;
                _hasReleased = true;
                currStateCafe = AnimalCafeFeedingState.NONE;
                ResetAllChosenProduct();
                StopServicedTutorial();
                _spawner.activeClient.KillTween();
                if (isAllSpawned)
                {
                    _spawner.activeClient.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Maps the spawner's countServedClients inversely to stars. For example, 1 gives 2 stars
        /// and 0 gives 3 stars; any value outside 0–3 falls through to 0 stars.
        /// </summary>
        private int SetStarsCount()
        {
            var countOfStars = 0;
            switch (_spawner.countServedClients)
            {
                case 3: return 0;
                case 2: return 1;
                case 1: return 2;
                case 0: return 3;
            }

            return countOfStars;
        }

        /// <summary>
        /// Handles a tap on a menu icon while the client still has patience above 0.045. It greys
        /// all icons and disables menu colliders, so only one product is in progress at a time. The
        /// matching product is then dispensed from the machine's tray: it appears at tray child 0
        /// and moves to tray child 1.
        /// </summary>
        private void SelectedProduct()
        {
            var choiseItem = _takenObject;
            if (_spawner.activeClient.patienceAmount > 0.045f)
            {
                if (choiseItem.name.Contains("dessert") || choiseItem.name.Contains("coffee"))
                {
                    AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                    StopServicedTutorial();
                    FadeAllOrderList();
                    SetActiveAllMenuList(false);
                    choiseItem.transform.DOPunchScale(Vector2.one * 0.3f, 0.5f, 10, 1f)
                        .OnComplete(() =>
                        {
                            // Product objects must share the exact name of their menu icon,
                            // because the lookup uses Equals and not Contains.
                            foreach (var product in _assortmentProducts)
                            {
                                if (product.name.Equals(choiseItem.name))
                                {
                                    // The product type is decided by "dessert" in the icon name;
                                    // anything else is treated as coffee.
                                    GameObject tray = choiseItem.name.Contains("dessert")
                                        ? _trayDessertHolder
                                        : _trayCoffeeHolder;
                                    var itemTransform = tray.transform.GetChild(0).position;
                                    var targetTransform = tray.transform.GetChild(1).position;

                                    _selectedProduct = product;
                                    _selectedProduct.SetActive(true);
                                    _selectedProduct.transform.position = itemTransform;

                                    AudioPlayer.Instance.Play("Apparat vudaet");
                                    _selectedProduct.transform.DOMove(targetTransform, 0.7f).SetEase(Ease.Linear)
                                        .OnComplete(() =>
                                        {
                                            if (choiseItem.name.Contains("coffee"))
                                            {
                                                AudioPlayer.Instance.Play("Voda v stakan");
                                                _coffee.GetComponent<ParticleSystem>().Play();
                                                // Coffee has extra steps. After 0.6 s, child 2
                                                // replaces child 1. After another 0.15 s, child 2
                                                // hides and child 0 shows with the machine light.
                                                // The collider and state are enabled at the 0.6 s
                                                // mark, before those last visuals appear.
                                                DOVirtual.DelayedCall(0.6f, () =>
                                                {
                                                    _selectedProduct.transform.GetChild(2).gameObject.SetActive(true);
                                                    _selectedProduct.transform.GetChild(1).gameObject
                                                        .SetActive(false);

                                                    DOVirtual.DelayedCall(0.15f, () =>
                                                    {
                                                        AudioPlayer.Instance.Play("microwave");
                                                        _selectedProduct.transform.GetChild(2).gameObject
                                                            .SetActive(false);
                                                        _lightCoffeeMachine.SetActive(true);
                                                        _selectedProduct.transform.GetChild(0).gameObject
                                                            .SetActive(true);

                                                        // Child 0 is raised to sorting order 10 and pulsed
                                                        // by ScaleTargetObject while isScalingAvailable
                                                        // stays true; ResetScaleAndFade clears the flag to
                                                        // stop the pulse.
                                                        TutorialController.Instance.isScalingAvailable = true;
                                                        _selectedProduct.transform.GetChild(0)
                                                            .GetComponent<SpriteRenderer>()
                                                            .sortingOrder = 10;
                                                        StartCoroutine(TutorialController.Instance.ScaleTargetObject(
                                                            _selectedProduct,
                                                            0.4f, 0.3f, 1.05f));
                                                    }, true);

                                                    // The product becomes tappable only now, so
                                                    // MoveProductToSalver cannot run before the product
                                                    // is ready.
                                                    _selectedProduct.GetComponent<Collider2D>().enabled = true;

                                                    currStateCafe = AnimalCafeFeedingState.STATE_MOVE_TO_SALVER;
                                                }, true);
                                            }
                                            else
                                            {
                                                AudioPlayer.Instance.Play("microwave");
                                                _lightDessertMachine.SetActive(true);
                                                _selectedProduct.transform.GetChild(0).gameObject.SetActive(true);

                                                TutorialController.Instance.isScalingAvailable = true;
                                                _selectedProduct.transform.GetChild(0).GetComponent<SpriteRenderer>()
                                                    .sortingOrder = 10;
                                                StartCoroutine(TutorialController.Instance.ScaleTargetObject(
                                                    _selectedProduct,
                                                    0.4f, 0.3f, 1.05f));
                                                _selectedProduct.GetComponent<Collider2D>().enabled = true;

                                                currStateCafe = AnimalCafeFeedingState.STATE_MOVE_TO_SALVER;
                                            }
                                        });
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Handles the tap that throws the ready product onto the salver. Index 0 (dessert) or 1
        /// (coffee) picks both the salver holder child it lands on and the arc offset. Its collider
        /// is disabled first, so a second tap cannot throw it twice.
        /// </summary>
        private void MoveProductToSalver()
        {
            var chosenItem = _takenObject;

            if (chosenItem.name.Contains("dessert") || chosenItem.name.Contains("coffee"))
            {
                AudioPlayer.Instance.Play("vubor nyjnux predmetov");
                AudioPlayer.Instance.Play("Zvyk zaleta");
                ResetScaleAndFade(chosenItem);
                DOVirtual.DelayedCall(0.5f, () => { MachineLightOff(chosenItem); }, true);

                _selectedProduct.GetComponent<Collider2D>().enabled = false;
                var index = _selectedProduct.name.Contains("dessert") ? 0 : 1;
                var startPos = _salver.transform.GetChild(index);
                var height = _selectedProduct.name.Contains("dessert")
                    ? new Vector2(0, 1.1f)
                    : new Vector2(1.5f, 1.4f);

                // Sorting order 25 keeps the product drawn above the scene during the flight;
                // ResetOrders puts it back to 4.
                _selectedProduct.GetComponentInChildren<SpriteRenderer>().sortingOrder = 25;

                StartCoroutine(_selectedProduct.transform.ProjectileMotion(startPos.position, height, false,
                    () =>
                    {
                        // On landing, the flying product is hidden and reset, and the matching
                        // salver holder child is shown in its place.
                        ResetActiveorder(chosenItem.name);
                        ResetOrders(_selectedProduct);

                        var client = _spawner.activeClient;
                        // If patience dropped to 0.045 or below during the flight, nothing is
                        // placed and the state is not advanced.
                        if (client.patienceAmount > 0.045f)
                        {
                            ActiveOrderOnSalver(index);
                            _productPivotPoint++;
                            // After the first product, only the other machine's menu is
                            // re-enabled. For example, dessert first gives pivot 1 and opens the
                            // coffee menu; then coffee gives pivot 2 and sends the salver to the
                            // client.
                            if (_productPivotPoint.Equals(2) == false)
                            {
                                if (chosenItem.name.Contains("dessert"))
                                {
                                    SetActiveListMenu(_coffeeMenuContainer, true);
                                }
                                else
                                {
                                    SetActiveListMenu(_dessertMenuContainer, true);
                                }

                                currStateCafe = AnimalCafeFeedingState.STATE_CHOICE_PRODUCT;
                            }
                            else
                            {
                                // Stops the client's patience from draining once the order is
                                // complete.
                                client.decreaseOff = true;
                                client.HideIndicators(false);
                                _salver.transform.DOScale(Vector2.zero, 0.22f)
                                    .OnComplete(() => { PrepareOrderToConsumption(); });
                            }
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Restores the product's children to their pre-dispense layout: dessert hides child 0;
        /// coffee hides children 0 and 2 and shows child 1 again.
        /// </summary>
        private void ResetActiveorder(string chosenItem)
        {
            if (chosenItem.Contains("dessert"))
            {
                _selectedProduct.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                _selectedProduct.transform.GetChild(0).gameObject.SetActive(false);
                _selectedProduct.transform.GetChild(2).gameObject.SetActive(false);
                _selectedProduct.transform.GetChild(1).gameObject.SetActive(true);
            }
        }

        private void ResetCoinTransform(GameObject movableCoin, Vector2 startPos)
        {
            movableCoin.transform.localScale = new Vector2(0.49f, 0.405f);
            movableCoin.transform.position = new Vector2(startPos.x, startPos.y);
        }

        /// <summary>
        /// Shows the holder child whose name equals the selected product, so salver holder children
        /// must be named exactly like the products.
        /// </summary>
        private void ActiveOrderOnSalver(int index)
        {
            foreach (Transform holder in _salver.transform.GetChild(index))
            {
                if (holder.name.Equals(_selectedProduct.name))
                {
                    holder.gameObject.SetActive(true);
                }
            }
        }

        private void MachineLightOff(GameObject chosenItem)
        {
            if (chosenItem.name.Contains("dessert"))
            {
                _lightDessertMachine.SetActive(false);
            }
            else
            {
                _lightCoffeeMachine.SetActive(false);
            }
        }

        private void HideOrderInSalver(GameObject holder)
        {
            foreach (Transform order in holder.transform)
            {
                order.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns a product to its idle state: hidden, sorting order 4, and at world origin. For
        /// coffee, child 0 is hidden and child 1 is shown.
        /// </summary>
        private void ResetOrders(GameObject selectedProduct)
        {
            if (selectedProduct.name.Contains("dessert"))
            {
                selectedProduct.SetActive(false);
                selectedProduct.GetComponentInChildren<SpriteRenderer>().sortingOrder = 4;
            }
            else
            {
                var clock = selectedProduct.transform.GetChild(0);
                clock.GetComponent<SpriteRenderer>().sortingOrder = 4;
                clock.gameObject.SetActive(false);
                selectedProduct.transform.GetChild(1).gameObject.SetActive(true);
                selectedProduct.SetActive(false);
            }

            selectedProduct.transform.position = Vector2.zero;
        }

        private bool CheckNameChosenItem()
        {
            return _takenObject.transform.parent.name.Contains("dessert") ||
                   _takenObject.transform.parent.name.Contains("coffee");
        }

        private void DisableSelectedMenuList(string ContainerName)
        {
            var container = ContainerName.Contains("dessert")
                ? _dessertMenuContainer
                : _coffeeMenuContainer;

            SetActiveListMenu(container, false);
        }


        /// <summary>
        /// Enables or disables colliders only on objects that are themselves active. This makes
        /// menu icons tappable or not without changing which icons are visible.
        /// </summary>
        private void SetActiveListMenu(GameObject container, bool active)
        {
            var productHolder = container.GetComponentsInChildren<Collider2D>();
            foreach (var holder in productHolder)
            {
                if (holder.gameObject.activeSelf)
                {
                    holder.enabled = active;
                }
            }
        }

        private bool CheckSalverDistance(Vector2 targetPos)
        {
            return Vector2.Distance(_salver.transform.position, targetPos) < 0.5f;
        }

        private void SetActiveAllMenuList(bool active)
        {
            SetActiveListMenu(_coffeeMenuContainer, active);
            SetActiveListMenu(_dessertMenuContainer, active);
        }

        private void DisableAllProduct(GameObject container)
        {
            foreach (Transform container_element in container.transform)
            {
                container_element.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides every icon in both menus so the next SetActiveOrdersIcons starts from an empty
        /// menu.
        /// </summary>
        private void DisableAllMenuLists()
        {
            DisableAllProduct(_coffeeMenuContainer);
            DisableAllProduct(_dessertMenuContainer);
        }

        /// <summary>
        /// Fills the salver pool from active_salvers' children. The first salver is picked from
        /// indices 0–2 (Random.Range on ints excludes the upper bound), so at least three children
        /// are required.
        /// </summary>
        private void InitSalversContainer()
        {
            _availableSalvers = new List<GameObject>();
            foreach (Transform container_element in _activeSalvers.transform)
            {
                _availableSalvers.Add(container_element.gameObject);
            }

            _salver = _availableSalvers[Random.Range(0, 3)].gameObject;
        }

        /// <summary>
        /// Called once both products are on the salver. It lowers the machines and sets state NONE
        /// to block taps, then shrinks the salver, places it at the client's chair and regrows it
        /// to 0.22.
        /// </summary>
        private void PrepareOrderToConsumption()
        {
            var activeClient = _spawner.activeClient;
            MoveMachineToStartPos();
            activeClient.decreaseOff = true;
            currStateCafe = AnimalCafeFeedingState.NONE;
            _salver.transform.DOScale(Vector2.zero, 0.22f)
                .OnComplete(() =>
                {
                    // The right chair uses salverTargetPos[0]; every other chair name uses
                    // salverTargetPos[1].
                    var scale = activeClient.chairName == "client_chair_right"
                        ? CafeSettings.salverTargetPos[0]
                        : CafeSettings.salverTargetPos[1];
                    _salver.transform.position = scale;
                    SalverChangeLayerName(_salver, "Default");
                    _salver.transform.DOScale(Vector2.one * 0.22f, 0.15f).OnComplete(() =>
                    {
                        // Removing the used salver before the random pick keeps a salver from
                        // being handed out twice until ResetSalver returns it. With, say, 2 left
                        // in the pool, Range(0, 2) yields index 0 or 1.
                        if (_countOfServicedClients.Equals(2) == false)
                        {
                            _productPivotPoint = 0;
                            _availableSalvers.Remove(_salver);
                            _salver = _availableSalvers[Random.Range(0, _availableSalvers.Count)].gameObject;
                        }

                        activeClient.MoveCharToChair();
                    });
                });
        }

        /// <summary>
        /// Stops the pulse immediately. After 0.9 s it restores the icon's base scale (0.3 for
        /// dessert, 0.32 for coffee) and, unless both products are placed by then, un-greys the
        /// other category's icons.
        /// </summary>
        private void ResetScaleAndFade(GameObject chosenItem)
        {
            TutorialController.Instance.isScalingAvailable = false;
            DOVirtual.DelayedCall(0.9f, () =>
            {
                if (chosenItem.name.Contains("dessert"))
                {
                    chosenItem.transform.localScale = Vector2.one * 0.3f;
                    if (_productPivotPoint.Equals(2) == false)
                    {
                        SetColorActiveIcons("coffee", "FFFFFFFF");
                    }
                }
                else
                {
                    chosenItem.transform.localScale = Vector2.one * 0.32f;
                    if (_productPivotPoint.Equals(2) == false)
                    {
                        SetColorActiveIcons("dessert", "FFFFFFFF");
                    }
                }
            }, true);
        }

        /// <summary>
        /// Returns the name of the last active child. At least one child must be active, or the
        /// null activeOrder makes the .name access throw.
        /// </summary>
        private string GetActiveOrderName(GameObject holder)
        {
            GameObject activeOrder = null;
            foreach (Transform obj in holder.transform)
            {
                if (obj.gameObject.activeSelf)
                {
                    activeOrder = obj.gameObject;
                }
            }

            return activeOrder.name;
        }

        /// <summary>
        /// Every child of ordersHolder must carry a SpriteRenderer, because GetComponent is used
        /// without a check.
        /// </summary>
        private void ChangeLayerName(GameObject ordersHolder, string layerName)
        {
            foreach (Transform item in ordersHolder.transform)
            {
                item.GetComponent<SpriteRenderer>().sortingLayerName = layerName;
            }
        }

        /// <summary>
        /// Accepts only objects whose name contains "char". It disables the tapped collider and
        /// sets state NONE so the client cannot be picked twice, then hands over to the spawner's
        /// FadeScreenOff.
        /// </summary>
        private void ChoiceActiveClient()
        {
            var takenItem = _takenObject;
            if (takenItem != null && takenItem.name.Contains("char"))
            {
                _spawner.KillTween();
                AudioPlayer.Instance.Play("vubor nyjnux predmetov");

                currStateCafe = AnimalCafeFeedingState.NONE;
                takenItem.GetComponent<Collider2D>().enabled = false;
                _spawner.FadeScreenOff();
            }
        }

        /// <summary>
        /// Tints only the icons recorded by SetActiveOrdersIcons for that category. Any category
        /// string without "dessert" selects the coffee list.
        /// </summary>
        private void SetColorActiveIcons(string category, string hexColor)
        {
            var iconsList = category.Contains("dessert") ? _activeIconsDessert : _activeIconsCoffee;

            foreach (var activeIcon in iconsList)
            {
                activeIcon.GetComponent<SpriteRenderer>().color = Extensions.Extensions.HexToColor(hexColor);
            }
        }

        private void FadeAllOrderList()
        {
            SetColorActiveIcons("dessert", "#878787FF");
            SetColorActiveIcons("coffee", "#878787FF");
        }

        /// <summary>
        /// Kills the stored tutorial step only if it is still active and playing; calls scheduled
        /// without being stored in _tweenCallback are not reached.
        /// </summary>
        private void KillTween()
        {
            if (_tweenCallback != null && _tweenCallback.IsActive() && _tweenCallback.IsPlaying())
            {
                _tweenCallback.Kill();
            }
        }

        /// <summary>
        /// Kills every tracked tween and detaches from the controllers' events, so no handler runs
        /// on this destroyed object. It also hides the money display, timer and popup.
        /// </summary>
        private void OnDestroy()
        {
            while (destroyableTweens.Count > 0)
            {
                destroyableTweens.Pop().KillIfPlaying();
            }

            MoneyController.Instance.OnCoinsReceived -= OnCoinsReceivedHandler;
            TimeController.Instance.TimeIsOverEvent -= IsReceivedAllCoins;
            MoneyController.Instance.SetActiveState(false);
            TimeController.Instance.DeactivateTimer();
            PopUpController.Instance.DeactivatePopUpMenu();
        }

        /// <summary>
        /// First step of a one-time tutorial chain. It pulses the salver for as long as the "hp-17"
        /// clip plays, then continues to ShowActiveOrderTutorial. Each later step replaces
        /// _tweenCallback, so StopServicedTutorial can cancel the chain at any step.
        /// </summary>
        private void ShowSalverTutorial()
        {
            _showSalverTutorial = false;
            _time = AudioPlayer.Instance.Play("hp-17");
            TutorialController.Instance.isScalingAvailable = true;
            _salver.GetComponent<SpriteRenderer>().sortingOrder = 10;
            StartCoroutine(TutorialController.Instance.ScaleTargetObject(_salver, 0.35f, 0.23f, 0.45f));

            _tweenCallback = DOVirtual.DelayedCall(_time, () =>
            {
                TutorialController.Instance.isScalingAvailable = false;
                _salver.GetComponent<SpriteRenderer>().sortingOrder = 0;
                ShowActiveOrderTutorial();
            }, true);
        }

        /// <summary>
        /// Pulses the client's coffee order for 1.7 s, pauses 0.5 s, pulses the dessert order for
        /// 2.2 s, and then moves on to the menu hand hint.
        /// </summary>
        private void ShowActiveOrderTutorial()
        {
            AudioPlayer.Instance.Play("hp-18");
            TutorialController.Instance.isScalingAvailable = true;
            StartCoroutine(TutorialController.Instance.ScaleTargetObject(_spawner.activeClient.activeCoffee, 0.75f,
                0.65f,
                0.25f));

            _tweenCallback = DOVirtual.DelayedCall(1.7f, () =>
            {
                TutorialController.Instance.isScalingAvailable = false;
                _tweenCallback = DOVirtual.DelayedCall(0.5f, () =>
                {
                    TutorialController.Instance.isScalingAvailable = true;
                    StartCoroutine(TutorialController.Instance.ScaleTargetObject(
                        _spawner.activeClient.activeDessert,
                        0.6f, 0.5f, 0.25f));

                    _tweenCallback = DOVirtual.DelayedCall(2.2f, () =>
                    {
                        TutorialController.Instance.isScalingAvailable = false;
                        ShowMenuListTutorial();
                    }, true);
                }, true);
            }, true);
        }

        /// <summary>
        /// Places the tutorial hand on the dessert machine, moves it to the coffee machine after
        /// 1.3 s, and hides it 1.3 s later.
        /// </summary>
        private void ShowMenuListTutorial()
        {
            TutorialController.Instance.tutorialHand.transform.position = _dessertMenuContainer.transform.parent
                .position;
            TutorialController.Instance.tutorialHand.SetActive(true);

            AudioPlayer.Instance.Play("hp-19");
            _tweenCallback = DOVirtual.DelayedCall(1.3f, () =>
            {
                TutorialController.Instance.tutorialHand.transform.position = _coffeeMenuContainer.transform.parent
                    .position;
                DOVirtual.DelayedCall(1.3f,
                    () => { TutorialController.Instance.tutorialHand.SetActive(false); },
                    true);
            }, true);
        }

        /// <summary>
        /// Cancels the tutorial at any step: it kills the pending callback, stops all three
        /// tutorial clips, hides the hand and resets the salver's sorting order.
        /// </summary>
        private void StopServicedTutorial()
        {
            KillTween();
            string[] idList = new[] {"hp-17", "hp-18", "hp-19"};
            foreach (var idCode in idList)
            {
                AudioPlayer.Instance.Stop(idCode);
            }

            TutorialController.Instance.isScalingAvailable = false;
            TutorialController.Instance.tutorialHand.SetActive(false);
            _salver.GetComponent<SpriteRenderer>().sortingOrder = 0;
        }

        /// <summary>
        /// Serves the client's own salver at its chair and, once it has grown to 0.22, passes each
        /// product name and sprite to CheckGivenProduct5Plus with the checks spaced out in time.
        /// </summary>
        public void OrderConsumption(AnimalFeedingBehavior currClient)
        {
            GameObject salver = currClient.clientSalver;

            Vector3 targetPos = currClient.chairName == "client_chair_right"
                ? CafeSettings.salverTargetPos[0]
                : CafeSettings.salverTargetPos[1];

            salver.transform.position = targetPos;

            salver.transform.DOScale(Vector2.one * 0.22f, 0.5f)
                .OnComplete(() =>
                {
                    // Holders are found by name, so the salver needs children named
                    // "dessert_holder" and "coffee_holder".
                    var holders = new List<GameObject>();
                    holders.Add(salver.transform.Find("dessert_holder").gameObject);
                    holders.Add(salver.transform.Find("coffee_holder").gameObject);


                    var sprites = new List<Sprite>();
                    sprites.Add(holders[0].GetComponentInChildren<SpriteRenderer>().sprite);
                    sprites.Add(holders[1].GetComponentInChildren<SpriteRenderer>().sprite);

                    var productsName = new List<string>();
                    productsName.Add(GetActiveOrderName(holders[0]));
                    productsName.Add(GetActiveOrderName(holders[1]));

                    // The loop runs once per salver child but indexes two-element lists, so the
                    // salver must have exactly two children. With two, the checks fire at 0 s and
                    // 2.5 s.
                    var delayCounter = 0f;
                    for (int i = 0; i < salver.transform.childCount; i++)
                    {
                        // Copying i gives each delayed closure its own index; capturing the loop
                        // variable would make every call see the final value.
                        int currIndex = i;

                        DOVirtual.DelayedCall(delayCounter, () =>
                        {
                            currClient.CheckGivenProduct5Plus(productsName[currIndex], sprites[currIndex]);
                        }, true);
                        delayCounter += 2.5f;
                    }
                });
        }

        /// <summary>
        /// Zooms in on the counter: sorting order 30 brings the chair and tablecloth to the front
        /// while the camera moves and shrinks to ortho size 3.9. Only after the zoom does it slide
        /// the machines in and allow product choice.
        /// </summary>
        public void ChangePerspective()
        {
            _cafeFeeding.GetComponent<Animator>().SetTrigger("Bg_move_approach");
            _chairRight.GetComponent<SpriteRenderer>().sortingOrder = 30;
            _leftTableCloth.GetComponent<SpriteRenderer>().sortingOrder = 30;


            Camera.main.transform
                .DOMove(new Vector3(0, -1.11f, -10), 1.1f).SetEase(Ease.Linear);
            Camera.main.DOOrthoSize(3.9f, 1.2f).OnComplete(() =>
            {
                SetActiveListMenu(_coffeeMenuContainer, true);
                SetActiveListMenu(_dessertMenuContainer, true);

                // Screen edges are recomputed here because the zoom changed the world width the
                // camera sees.
                var width = Camera.main.pixelWidth;
                var bottomLeft = (Vector2) Camera.main.ScreenToWorldPoint(new Vector2(0, 0));
                var bottomRight = (Vector2) Camera.main.ScreenToWorldPoint(new Vector2(width, 0));

                _dessertMenuContainer.transform.parent
                    .DOLocalMoveX(bottomLeft.x + 0.365f, 0.9f).SetEase(Ease.Linear);

                _coffeeMenuContainer.transform.parent
                    .DOLocalMoveX(bottomRight.x - 2.866f, 0.9f).SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        _coffeeMenuContainer.transform.parent
                            .DOLocalMoveY(-3.11f, 0.5f).SetEase(Ease.Linear);
                        _dessertMenuContainer.transform.parent
                            .DOLocalMoveY(-2.95f, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                            {
                                // Product choice is allowed only after the last slide finishes,
                                // and the salver tutorial starts on the first visit.
                                currStateCafe = AnimalCafeFeedingState.STATE_CHOICE_PRODUCT;
                                if (_showSalverTutorial)
                                {
                                    ShowSalverTutorial();
                                }
                            });
                    });
            });
        }


        /// <summary>
        /// Reverses ChangePerspective. It then resets the icons and either spawns the next client
        /// or, once spawning is over, ends the level if no coins are left on the table.
        /// </summary>
        public void ChangePerspectiveBack()
        {
            _cafeFeeding.GetComponent<Animator>().SetTrigger("bg_move_retraction");

            Camera.main.transform
                .DOMove(new Vector3(0, 0, -10), 1.1f).SetEase(Ease.Linear);
            Camera.main.DOOrthoSize(5f, 1.2f).SetEase(Ease.Linear).OnComplete(() =>
            {
                _coffeeMenuContainer.transform.parent
                    .DOMoveX(_startPosCoffeeMachine, 0.8f).SetEase(Ease.Linear);
                _dessertMenuContainer.transform.parent
                    .DOMoveX(_startPosDessertMachine, 0.8f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        // Restores the chair and tablecloth sorting orders that ChangePerspective
                        // raised to 30.
                        _chairRight.GetComponent<SpriteRenderer>().sortingOrder = -15;
                        _leftTableCloth.GetComponent<SpriteRenderer>().sortingOrder = -14;

                        SetColorActiveIcons("dessert", "FFFFFFFF");
                        SetColorActiveIcons("coffee", "FFFFFFFF");
                        _activeIconsDessert.Clear();
                        _activeIconsCoffee.Clear();

                        SetActiveAllMenuList(false);
                        DisableAllMenuLists();

                        // Another client is spawned only while countServedClients is non-zero and
                        // the timer has not expired. Otherwise the level waits for a later
                        // IsReceivedAllCoins check when coins remain.
                        if (_spawner.countServedClients.Equals(0) == false && endOfGame == false)
                        {
                            _spawner.SpawnClient();
                        }
                        else
                        {
                            isAllSpawned = true;
                            if (MoneyController.Instance.CoinsOnTable.Count == 0)
                            {
                                ReleseSceneState();
                                EndOfTheGame();
                            }
                        }
                    });
            });
        }

        /// <summary>
        /// Changes the sorting layer of the salver and of every sprite under its first two children
        /// (the dessert and coffee holders).
        /// </summary>
        public void SalverChangeLayerName(GameObject salver, string layerName)
        {
            salver.GetComponent<SpriteRenderer>().sortingLayerName = layerName;
            ChangeLayerName(salver.transform.GetChild(0).gameObject, layerName);
            ChangeLayerName(salver.transform.GetChild(1).gameObject, layerName);
        }

        /// <summary>
        /// Hides the machine lights and every product still shown, resets the placement count, and
        /// hides both holders on the current salver.
        /// </summary>
        public void ResetAllChosenProduct()
        {
            _lightDessertMachine.SetActive(false);
            _lightCoffeeMachine.SetActive(false);
            foreach (Transform order in _productContainer.transform)
            {
                if (order.gameObject.activeSelf)
                {
                    ResetOrders(order.gameObject);
                }
            }

            _productPivotPoint = 0;

            DisablesSelectedOrder(_salver, "dessert");
            DisablesSelectedOrder(_salver, "coffee");
        }

        /// <summary>
        /// Lowers both machines to their resting local Y; ChangePerspective raises them to −3.11
        /// and −2.95.
        /// </summary>
        public void MoveMachineToStartPos()
        {
            _coffeeMenuContainer.transform.parent.DOLocalMoveY(-4.49f, 0.5f).SetEase(Ease.Linear);
            _dessertMenuContainer.transform.parent.DOLocalMoveY(-4.33f, 0.5f).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Only the exact string "dessert" selects holder 0; any other value selects holder 1.
        /// </summary>
        public void DisablesSelectedOrder(GameObject salver, string holderName)
        {
            var index = holderName == "dessert" ? 0 : 1;
            var orderHolder = salver.transform.GetChild(index).gameObject;
            HideOrderInSalver(orderHolder);
        }

        /// <summary>
        /// Returns a served salver to the pool, hidden, at scale 0.2 and a fixed position, so it
        /// can be picked again for a later order.
        /// </summary>
        public void ResetSalver(GameObject salver)
        {
            _availableSalvers.Add(salver);
            salver.transform.localScale = Vector2.one * 0.2f;
            salver.transform.position = new Vector2(-0.32f, -2.7f);
            salver.SetActive(false);
        }

        /// <summary>
        /// When the last registered client is removed, dragging is turned off, the current salver's
        /// holders are cleared, and the menu colliders are disabled.
        /// </summary>
        public void ClearSalver(AnimalFeedingBehavior client)
        {
            _activeClients.Remove(client);
            if (_activeClients.Count.Equals(0))
            {
                _isDragable = false;
                DisablesSelectedOrder(_salver, "dessert");
                DisablesSelectedOrder(_salver, "coffee");
                SetActiveAllMenuList(false);
            }
        }

        public void SetActiveClient(AnimalFeedingBehavior client)
        {
            _activeClients.Add(client);
        }

        public bool CheckContainsClient(AnimalFeedingBehavior client)
        {
            return _activeClients.Contains(client);
        }

        /// <summary>
        /// Lays out one menu. The icon named activeOrderName goes to iconsPos[0], and the remaining
        /// positions are filled with the other children in hierarchy order. For example, children
        /// A, B, C with active B and three positions give B at 0, A at 1 and C at 2.
        /// </summary>
        public void SetActiveOrdersIcons(List<Vector3> iconsPos, string machineMenuList, string activeOrderName)
        {
            GameObject menuList = machineMenuList.Equals("dessert_menu_list")
                ? _dessertMenuContainer
                : _coffeeMenuContainer;

            GameObject currOrder = null;
            List<GameObject> currCategoryList = machineMenuList.Equals("dessert_menu_list")
                ? _activeIconsDessert
                : _activeIconsCoffee;

            foreach (Transform order in menuList.transform)
            {
                if (order.name.Equals(activeOrderName))
                {
                    currOrder = order.gameObject;
                    order.localPosition = iconsPos[0];
                    order.gameObject.SetActive(true);
                    currCategoryList.Add(order.gameObject);
                    break;
                }
            }

            var menuListContainer = new List<Transform>();
            foreach (var item in menuList.transform)
            {
                menuListContainer.Add(((Transform) item));
            }

            // activeOrderName must match a child, or currOrder stays null and this line throws.
            // The menu also needs at least iconsPos.Count children.
            menuListContainer.Remove(currOrder.transform);

            for (int i = 1; i < iconsPos.Count; i++)
            {
                menuListContainer[i - 1].localPosition = iconsPos[i];
                menuListContainer[i - 1].gameObject.SetActive(true);
                currCategoryList.Add(menuListContainer[i - 1].gameObject);
            }
        }

        /// <summary>
        /// Routes a touch to the handler for the current state through TakeObject; NONE ignores the
        /// touch.
        /// </summary>
        protected override void OnTouchDown()
        {
            switch (currStateCafe)
            {
                case AnimalCafeFeedingState.STATE_CHOICE_CLIENT:
                    TakeObject(() => ChoiceActiveClient());
                    break;

                case AnimalCafeFeedingState.STATE_CHOICE_PRODUCT:
                    TakeObject(() => SelectedProduct());
                    break;

                case AnimalCafeFeedingState.STATE_MOVE_TO_SALVER:
                    TakeObject(() => MoveProductToSalver());
                    break;
            }
        }

        protected override void OnTouch()
        {
        }

        /// <summary>
        /// Releases the taken object in each of the three active states; in NONE nothing is
        /// released.
        /// </summary>
        protected override void OnTouchUp()
        {
            switch (currStateCafe)
            {
                case AnimalCafeFeedingState.STATE_CHOICE_CLIENT:
                    ReleaseObject();
                    break;

                case AnimalCafeFeedingState.STATE_CHOICE_PRODUCT:
                    ReleaseObject();
                    break;

                case AnimalCafeFeedingState.STATE_MOVE_TO_SALVER:
                    ReleaseObject();
                    break;
            }
        }
    }
}
