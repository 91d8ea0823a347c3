/*
 * Runs a cake-assembly minigame as a state machine, where the player works through a customer
 * order list in groups of three entries: a layer, a cream and an ingredient. Awake loads the order
 * and Start indexes the ingredient and cream objects, then enters the layer state. SUpdate reads
 * pointer input every frame and acts according to the current state. A successful drop or tap
 * consumes the front entry of _order and moves the game to the next state. Painting a cream layer
 * ends through the PaintingAlpha finish event rather than through input. When the cream injector
 * has placed its last child piece, the scene switches back to FairSorter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using OBTAVEL_Prototype;
using DG.Tweening;

public class FairSorterCookingController : BaseSceneController
{
    //Order
    private List<string> _order = new List<string>();
    /// <summary>
    /// Untouched copy of the full order. Its entries are looked up by absolute index (layer number
    /// times three) for the tip icons, and it is stored back into the buffer in Start.
    /// </summary>
    private List<string> _tempOrder = new List<string>();

    //States
    private enum FairCookingSceneStates : int
    {
        STATE_CHOICE_CORN = 0, 
        STATE_CHOICE_CREAM = 1,
        STATE_CHOICE_INGREDIENT = 2,
        STATE_CREAM_INJECTOR = 3, 

        STATE_CREAM_PAINTING = 4,
        STATE_PICKING_TOP_IMAGE = 5,
        STATE_DRAWING_TOP_IMAGE = 6,

        NONE = 7
    }
    private delegate void OnStateChanged(FairCookingSceneStates state);
    private event OnStateChanged OnStateChangedEvent;
    /// <summary>
    /// Assigning State raises OnStateChangedEvent without a null check. It is first assigned in
    /// Start, after Awake has subscribed the handler. Writing _state directly skips the handler, as
    /// the cream-painting switch does.
    /// </summary>
    private FairCookingSceneStates State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            OnStateChangedEvent(value);
        }
    }

    //Start-end positions
    private List<string> _ingredientsNames = new List<string>();
    /// <summary>
    /// World position of the current draggable when it was picked up. MoveToStartPoint tweens the
    /// draggable back to this position after a failed drop.
    /// </summary>
    private Vector3 _startPosition;

    //Objects
    private Transform _draggableObject;
    /// <summary>
    /// Cream layer (child 0 of the top layer on the cake) that the chosen cream colour or print is
    /// applied to.
    /// </summary>
    private Transform _currentCream;
    private List<Transform> _creams = new List<Transform>();
    /// <summary>
    /// Cream colours keyed by the lowercase part of the cream object's name before its first
    /// underscore, filled in Start.
    /// </summary>
    private Dictionary<string, Color> _creamColor = new Dictionary<string, Color>();

    //Components
    [SerializeField]
    private Transform _ingredients;
    [SerializeField]
    private Transform _cake;
    [SerializeField]
    private Transform _creamInjector;
    [SerializeField]
    private Transform _tips;
    [SerializeField]
    private Image _backgroundPrints;
    [SerializeField]
    private Transform _gridPrints;
    [SerializeField]
    private List<Sprite> _prints;
    private PaintingAlpha _paintingAlpha;
    private FairSorterPrint _printType;

    //Vars
    private string _currentIngredient;
    /// <summary>
    /// Highest sorting order handed out so far; 0 means none has been assigned yet.
    /// </summary>
    private int _currentMaxOrder = 0;
    private FairCookingSceneStates _state;
    private string _customerName;
    /// <summary>
    /// Ingredients dropped on the current layer. The fifth drop finishes the layer.
    /// </summary>
    private int _ingredientsCount = 0;
    /// <summary>
    /// Layers placed on the cake. It indexes the tip group and decides when the injector stage
    /// starts (at 3).
    /// </summary>
    private int _cornCount = 0;

    private void Awake()
    {
        // Subscribed before anything assigns State, because the State setter invokes the event
        // unguarded.
        OnStateChangedEvent += OnStateChangedHandler;

        //Get order
        _order = (List<string>)BufferController.GetTemporaryDataByKey(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER);
        // Without buffered data from the previous scene, a fixed three-layer order is used.
        if(_order == null) // Debug set order
        {
            _order = new List<string>()
            {
                "WHITE_CORN",
                "PURPLE_CREAM",
                "RASPBERRIES_INGREDIENT",

                "WHITE_CORN",
                "BLACK_CREAM",
                "CHERRY_INGREDIENT",

                "WHITE_CORN",
                "Print_3_CREAM",
                "KIWI_INGREDIENT",

                "ROSE"
            };
        }
        // Copies the entries, so consuming _order later leaves _tempOrder complete.
        for (int i = 0; i < _order.Count; i++)
            _tempOrder.Add(_order[i]);
        //Get customer name
        _customerName = (string)BufferController.GetTemporaryDataByKey(BufferKey.KEY_FAIR_SORTER_CUSTOMER);
    }

    /// <summary>
    /// Slides the print-choice grid in from y 1200 to the anchor origin with a bounce and dims the
    /// background to 0.4 alpha. Hiding reverses both, so Start must first place the grid at 1200
    /// with alpha 0 to match the hidden state.
    /// </summary>
    private void ShowPrints(bool active)
    {
        if (active)
        {
            _backgroundPrints.DOFade(0.4f, 0.7f);
            _gridPrints.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), 1).SetEase(Ease.OutBounce);
        }
        else
        {
            _backgroundPrints.DOFade(0f, 1f);
            _gridPrints.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 1200), 0.7f).SetEase(Ease.InBack);
        }
    }
    private void Start()
    {
        _gridPrints.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 1200, 0);
        Color color = _backgroundPrints.color;
        color.a = 0;
        _backgroundPrints.color = color;

        // Writes the customer and the complete order back into the buffer, so they are still
        // available after this scene hands control back.
        BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER, _customerName);
        BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER, _tempOrder);
        
        for (int i = 0; i < _ingredients.childCount; i++)
        {
            // Example: a child named "Purple_Cream" becomes "purple_cream", IndexOf("_") returns
            // 6, and Remove(6) gives the key "purple". A cream name without an underscore makes
            // Remove(-1) throw, and two creams with the same prefix make Dictionary.Add throw.
            if (_ingredients.GetChild(i).name.ToLower().Contains("cream"))
            {
                var creamObject = _ingredients.GetChild(i);
                _creams.Add(creamObject);
                int indexOfSeparator = creamObject.name.ToLower().IndexOf("_");
                string creamKeyName = creamObject.name.ToLower().Remove(indexOfSeparator);

                Color currentColor = creamObject.GetComponent<SpriteRenderer>().color;
                _creamColor.Add(creamKeyName, currentColor);
            }
            else
            {
                // Layer children's colliders are switched off, so only each layer's own collider
                // is hit when picking it up.
                if (_ingredients.GetChild(i).name.ToLower().Contains("corn"))
                {
                    OffCollidersInObject(_ingredients.GetChild(i));
                }
                _ingredientsNames.Add(_ingredients.GetChild(i).name);
            }
        }

        // Raises the tip panel into view at y 3.2 over 0.6 seconds.
        _tips.DOMoveY(3.2f, 0.6f);

        State = FairCookingSceneStates.STATE_CHOICE_CORN;
    }
    /// <summary>
    /// Raised by PaintingAlpha once the cream layer has been painted. It hides every cream's
    /// selection marker and re-enables the collider on the painted layer. That layer is now named
    /// "_on_cake", so ingredient drops can land on it. It then fills the painted texture completely
    /// before moving on to ingredients.
    /// </summary>
    private void PaintingIsFinishedHandler()
    {
        for (int i = 0; i < _creams.Count; i++)
            _creams[i].GetChild(0).gameObject.SetActive(false);
        _paintingAlpha.transform.parent.GetComponent<Collider2D>().enabled = true;
        _paintingAlpha.FillAllTexture();
        State = FairCookingSceneStates.STATE_CHOICE_INGREDIENT;
    }
    /// <summary>
    /// Recurses through all descendants. Each one needs a Collider2D, because the .enabled access
    /// runs on every child.
    /// </summary>
    private void OffCollidersInObject(Transform transformObject)
    {
        for (int i = 0; i < transformObject.childCount; i++)
        {
            var child = transformObject.GetChild(i);
            child.GetComponent<Collider2D>().enabled = false;
            if (child.childCount > 0)
                OffCollidersInObject(child);
        }
    }
    /// <summary>
    /// Starts a drag when the touched collider's name contains the given lowercase key. A holder
    /// with no children left has nothing to give, so its collider is disabled instead. The dragged
    /// object is brought to the front.
    /// </summary>
    private void MouseDownOnObject(string name)
    {
        var collider = TouchedColliderWorld();
        if (collider)
            if (collider.name.ToLower().Contains(name))
            {
                if (collider.transform.childCount == 0)
                {
                    collider.enabled = false;
                    return;
                }
                _draggableObject = collider.transform.GetChild(0);
                _startPosition = _draggableObject.position;
                SetSortingOrder(_draggableObject.GetComponent<SpriteRenderer>());
            }
    }

    /// <summary>
    /// First call: a renderer at order 3 gets 4, and the counter becomes 4. Later calls just
    /// increment, giving 5, 6 and so on, so each newly raised sprite draws above the earlier ones.
    /// </summary>
    private void SetSortingOrder(SpriteRenderer spriteRenderer)
    {
        if (_currentMaxOrder <= 0)
        {
            _currentMaxOrder = spriteRenderer.sortingOrder + 1;
            spriteRenderer.sortingOrder = _currentMaxOrder;
        }
        else if (_currentMaxOrder > 0)
        {
            _currentMaxOrder++;
            spriteRenderer.sortingOrder = _currentMaxOrder;
        }
    }
    /// <summary>
    /// Clears _draggableObject before tweening, so the drag block stops moving it at once. It
    /// returns the sprite's sorting order and the counter to one below the previous counter value.
    /// The holder's collider is disabled until the tween completes, so the piece can't be grabbed
    /// in flight.
    /// </summary>
    private void MoveToStartPoint()
    {
        if (_draggableObject == null) return;
        var localDraggableObject = _draggableObject;
        _draggableObject = null;
        var spriteRenderer = localDraggableObject.GetComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = --_currentMaxOrder;
        if (localDraggableObject.parent.GetComponent<Collider2D>())
            localDraggableObject.parent.GetComponent<Collider2D>().enabled = false;
        MoveToPoint(localDraggableObject, _startPosition, 8f).OnComplete(() => { localDraggableObject.parent.GetComponent<Collider2D>().enabled = true; });
    }
    /// <summary>
    /// Runs once on each State assignment. Except in the injector state, it only plays the prompt
    /// speech for the new state.
    /// </summary>
    private void OnStateChangedHandler(FairCookingSceneStates state)
    {
        switch (state)
        {
            case FairCookingSceneStates.STATE_CHOICE_CORN:
                AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-105");
                // An extra speech clip plays only when the second layer is requested.
                if (_cornCount == 1)
                    AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-110");
                //Show color for current ingedient
                var currentTipForCorn = _tips.GetChild(_cornCount);
                // Example: for the second layer, _cornCount is 1 and the search starts at
                // _tempOrder[3]. Each matching icon advances the index, so icons must be found in
                // the order layer, cream, ingredient for all three to be shown.
                int paletteIndex = _cornCount * 3;
                for (int i = 0; i < currentTipForCorn.childCount; i++)
                {
                    var palette = currentTipForCorn.GetChild(i);
                    for (int k = 0; k < palette.childCount; k++)
                    {
                        var icon = palette.GetChild(k);
                        if (icon.name.ToLower().Contains(_tempOrder[paletteIndex].ToLower()))
                        {
                            icon.gameObject.SetActive(true);
                            paletteIndex++;
                        }
                    }
                }
                break;
            case FairCookingSceneStates.STATE_CHOICE_CREAM:
                AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-107");
                break;
            case FairCookingSceneStates.STATE_CHOICE_INGREDIENT:
                AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-109");
                break;
            case FairCookingSceneStates.STATE_CREAM_INJECTOR:
                AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-111");
                AudioPlayer.Instance.Stop();
                // AudioPlayer.Play's return value is used as the delay, so the follow-up clip is
                // queued after the restarted clip.
                DOVirtual.DelayedCall(AudioPlayer.Instance.Play("hp-111"), () => AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-113"));
                _creamInjector.DOMove(new Vector2(2, 2), 0.7f);
                // Raises the injector above everything placed so far, as it moves to (2, 2).
                SetSortingOrder(_creamInjector.GetComponent<SpriteRenderer>());
                break;
            case FairCookingSceneStates.STATE_CREAM_PAINTING:
                break;
            case FairCookingSceneStates.NONE:
                break;
            default:
                break;
        }
    }
    protected override void SUpdate()
    {
        switch (_state)
        {
            case FairCookingSceneStates.STATE_CHOICE_CORN:
                // A press can only pick up objects whose collider name contains "corn".
                if (mouseDown)
                {
                    MouseDownOnObject("corn");
                }
                if(mouseUp)
                    if (_draggableObject)
                    {
                        var currentCollider = TouchedColliderWorld();
                        if (currentCollider)
                            if (currentCollider.name.ToLower() == "cake" && _draggableObject.name.Contains(_order[0]))
                            {
                                //Add corn to cake
                                var currentDraggable = _draggableObject;
                                // The "_on_cake" suffix is what later ingredient drops and
                                // injector taps look for.
                                currentDraggable.name += "_on_cake";
                                _order.RemoveAt(0);
                                bool isTopContained = false;
                                Vector3 topPosition = Vector3.zero;
                                // The last layer child found on the cake wins, so the new layer
                                // stacks above the current top.
                                for (int i = 0; i < _cake.childCount; i++)
                                    if (_cake.GetChild(i).name.ToLower().Contains("corn"))
                                    {
                                        isTopContained = true;
                                        topPosition = _cake.GetChild(i).localPosition;
                                    }
                                // Blocks further layer drops until five ingredients finish this
                                // layer and the collider is turned back on.
                                _cake.GetComponent<Collider2D>().enabled = false;
                                if (isTopContained)
                                {
                                    _draggableObject.parent = _cake;
                                    // Stacks the new layer about 0.444 local units (1/2.25) above
                                    // the previous one.
                                    _draggableObject.localPosition = topPosition + Vector3.up / 2.25f;
                                }
                                else
                                {
                                    _draggableObject.parent = _cake;
                                    _draggableObject.localPosition = Vector3.zero;
                                }

                                // Painting on the new layer's cream child is enabled, and
                                // PaintingIsFinishedHandler takes the game to ingredients once
                                // painting is done.
                                _paintingAlpha = _draggableObject.GetChild(0).GetComponent<PaintingAlpha>();
                                _paintingAlpha.enabled = true;
                                _paintingAlpha.OnPaintingFinishedEvent += PaintingIsFinishedHandler;
                                SetSortingOrder(_draggableObject.GetChild(0).GetComponent<SpriteRenderer>());
                                _draggableObject = null;
                                //Start state: adding cream
                                _cornCount++;

                                // At this point _order[0] is the cream entry, so the print grid is
                                // shown only when this layer needs a print.
                                if(_order[0].Contains("Print")) //Активируем принты если дальше идет принт
                                    ShowPrints(true);

                                State = FairCookingSceneStates.STATE_CHOICE_CREAM;
                                return;
                            }
                        MoveToStartPoint();
                    }
                break;
            case FairCookingSceneStates.STATE_CHOICE_CREAM:
                if (mouseDown)
                {
                    // The world collider is checked first, then the screen (UI) collider, because
                    // the print grid is on screen while paint creams are world objects.
                    var collider = TouchedColliderWorld();
                    bool isColliderNeed = false;
                    if (collider)
                        isColliderNeed = collider.name.Contains(_order[0]);
                    if (!isColliderNeed)
                    {
                        collider = TouchedColliderScreen();
                        if(collider)
                            isColliderNeed = collider.name.Contains(_order[0]);
                    }

                    if (isColliderNeed)
                    {
                        // Set directly on the field, so no state-change speech plays. Leaving this
                        // state relies on the painting finish event.
                        _state = FairCookingSceneStates.STATE_CREAM_PAINTING;
                        string currentOrder = _order[0];
                        _order.RemoveAt(0);

                        Collider2D currentCream = null;
                        // The cream layer of the topmost layer on the cake is the one that
                        // receives this cream.
                        for(int i = 0; i < _cake.childCount; i++)
                        {
                            if(_cake.GetChild(i).name.ToLower().Contains("corn"))
                            {
                                currentCream = _cake.GetChild(i).GetChild(0).GetComponent<Collider2D>();
                            }
                        }
                        // _currentCream changes only when the cream layer's collider was still
                        // disabled, that is, the first time this layer is creamed.
                        if (currentCream && !currentCream.enabled)
                        {
                            currentCream.enabled = true;
                            _currentCream = currentCream.transform;
                        }

                        //Clear color on cake
                        for (int i = 0; i < _creams.Count; i++)
                            _creams[i].GetChild(0).gameObject.SetActive(false);

                        // The choice is a print when the touched collider's name contains "Print";
                        // otherwise it is a plain colour.
                        bool isAdding = collider.name.Contains("Print");//Проверка, на печать или просто на краску
                        
                        if(isAdding)
                        {
                            //Скрывает принты когда мы взяли нужную нам печать
                            ShowPrints(false);
                            //set print sprite
                            Sprite currentPrint = null;
                            // Example: the entry "Print_3_CREAM" matches a sprite named "Print_3".
                            for (int i = 0; i < _prints.Count; i++)
                                if (currentOrder.Contains(_prints[i].name))
                                {
                                    currentPrint = _prints[i];
                                    break;
                                }
                            if(currentPrint)
                            {
                                SpriteRenderer currentSprite = currentCream.GetComponent<SpriteRenderer>();
                                currentSprite.sprite = currentPrint;
                                currentSprite.color = Color.white;

                                // The PaintingAlpha component is replaced with a fresh one on the
                                // same object, and the finish handler is subscribed again on the
                                // new instance.
                                var tempPaintingAlpha = _paintingAlpha.transform;
                                Destroy(_paintingAlpha);
                                _paintingAlpha = tempPaintingAlpha.gameObject.AddComponent<PaintingAlpha>();
                                _paintingAlpha.OnPaintingFinishedEvent += PaintingIsFinishedHandler;
                            }
                        }
                        else
                        {
                            // Shows the chosen cream's selection marker and tints the layer with
                            // the colour stored under that cream's name prefix.
                            collider.transform.GetChild(0).gameObject.SetActive(true);
                            _currentCream.GetComponent<SpriteRenderer>().color = _creamColor[collider.transform.name.ToLower().Remove(collider.transform.name.ToLower().IndexOf("_"))];
                        }

                        if (!_currentCream.GetComponent<Collider2D>().enabled)
                            _currentCream.GetComponent<Collider2D>().enabled = true;
                    }
                    else
                    {
                        // Touching a wrong cream only replays the hint speech.
                        if (collider && collider.name.ToLower().Contains("cream"))
                        {
                            //Queued speechs has bug and slow down when same sounds wait in queue
                            AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-108");
                        }
                    }

                }
                break;
            case FairCookingSceneStates.STATE_CREAM_PAINTING:
                //Don't remove this! It's called from _paintingAlpha event: _paintingAlpha.OnPaintingFinishedEvent
                break;
            case FairCookingSceneStates.STATE_CHOICE_INGREDIENT:
                if (mouseDown)
                {
                    // A press can only pick up objects whose collider name contains "ingredient".
                    MouseDownOnObject("ingredient");
                }
                if(mouseUp)
                    if (_draggableObject)
                    {
                        var collider = TouchedColliderWorld();
                        if (collider)
                            if (collider.name.ToLower().Contains("_on_cake") && _draggableObject.name.Contains(_order[0]))
                            {
                                _ingredientsCount++;
                                var localDraggableObject = _draggableObject;
                                // Cleared here, so the MoveToStartPoint call below returns at once
                                // and drops 1 to 4 stay under the layer where they were released.
                                _draggableObject = null;
                                for (int i = 0; i < _cake.childCount; i++)
                                {
                                    var child = _cake.GetChild(i);
                                    if (child.name.ToLower().Contains("corn"))
                                        localDraggableObject.parent = child;
                                }
                                // The fifth drop finishes the layer. The piece's own sprite is
                                // replaced by its child sprite at the same sorting order, centred
                                // at (0, 0.125). Every layer child from index 1 is hidden, leaving
                                // the cream layer at index 0 and the fifth piece's child sprite
                                // visible.
                                if (_ingredientsCount >= 5)
                                {
                                    SpriteRenderer longSpriteRenderer = localDraggableObject.GetComponent<SpriteRenderer>();
                                    longSpriteRenderer.enabled = false; //убираем пельмешку
                                    ((SpriteRenderer)localDraggableObject.GetChild(0).GetComponent<SpriteRenderer>()).sortingOrder = longSpriteRenderer.sortingOrder; //Делаем тот же сортинг ордер чтобы не было пересечений
                                    localDraggableObject.GetChild(0).gameObject.SetActive(true); //Меняем спрайт на нормальный
                                    localDraggableObject.localPosition = new Vector3(0, 0.125f, 0);
                                    print(localDraggableObject.position);
                                    for (int i = 1; i < localDraggableObject.parent.childCount; i++)
                                        localDraggableObject.parent.GetChild(i).GetComponent<SpriteRenderer>().enabled = false;
                                    // After the third finished layer, the ingredient entry is left
                                    // in _order and the game goes to the injector instead of
                                    // another layer.
                                    if (_cornCount >= 3)
                                    {
                                        State = FairCookingSceneStates.STATE_CREAM_INJECTOR;
                                        return;
                                    }
                                    _order.RemoveAt(0);
                                    _ingredientsCount = 0;
                                    // Disables the finished layer's collider and re-enables the
                                    // cake, so the next layer can be dropped.
                                    collider.enabled = false;
                                    _cake.GetComponent<Collider2D>().enabled = true;
                                    State = FairCookingSceneStates.STATE_CHOICE_CORN;

                                    //Если мы остановились на стэйте ingredient то мы следующим идем в State_choice_corn
                                    return;
                                }
                            }
                        MoveToStartPoint();
                    }
                break;
            case FairCookingSceneStates.STATE_PICKING_TOP_IMAGE:
                // Advances only when the tapped screen collider's name equals the print type's
                // enum name.
                var screenCollider = TouchedColliderScreen();
                if(screenCollider.name == _printType.ToString())
                {
                    ShowPrints(false);
                    State = FairCookingSceneStates.STATE_DRAWING_TOP_IMAGE;
                }
                break;
            case FairCookingSceneStates.STATE_DRAWING_TOP_IMAGE:
                break;
            case FairCookingSceneStates.STATE_CREAM_INJECTOR:
                if (mouseDown)
                {
                    // Each press on a placed layer sends the injector to the pointer, detaches its
                    // first child onto the cake and brings that child to the front, then returns
                    // the injector to (2, 2).
                    var collider = TouchedColliderWorld();
                    if (collider)
                        if (collider.name.ToLower().Contains("_on_cake"))
                        {
                            _startPosition = _creamInjector.position;
                            Vector3 mousePosition = new Vector3(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y, 0);
                            _creamInjector.DOMove(mousePosition, 0.2f).OnComplete(() =>
                            {
                                if (_creamInjector.childCount > 0)
                                {
                                    var child = _creamInjector.GetChild(0);
                                    child.parent = _cake;
                                    child.gameObject.SetActive(true);
                                    SetSortingOrder(child.GetComponent<SpriteRenderer>());
                                    _creamInjector.DOMove(new Vector2(2, 2), 0.3f);
                                    // The scene changes only when the injector has no children
                                    // left, and NONE makes the remaining frames ignore input.
                                    if (_creamInjector.childCount == 0)
                                    {
                                        State = FairCookingSceneStates.NONE;
                                        SceneLoader.Instance.SwitchToScene(Scenes.FairSorter);
                                    }
                                }
                            });
                        }
                }
                break;
            case FairCookingSceneStates.NONE:
                break;
            default:
                break;
        }
        if (mouseDrag)
        {
            // Keeps the object's own z and closes half the remaining gap each frame. Example: from
            // x 0 toward a pointer at x 4, the object goes to 2, then 3, then 3.5.
            if (_draggableObject)
            {
                Vector3 mouseWorldPoint = Camera.main.ScreenToWorldPoint(currMouseScreenPos.Value);
                mouseWorldPoint.z = _draggableObject.transform.position.z;
                _draggableObject.transform.position = Vector3.Lerp(_draggableObject.transform.position, mouseWorldPoint, 0.5f);
            }
        }
    }

    /// <summary>
    /// The duration is distance divided by speed, so movement speed stays constant. Example: 4
    /// units at speed 8 takes 0.5 seconds.
    /// </summary>
    private Tween MoveToPoint(Transform transformObject, Vector3 toPoint, float speed)
    {
        float time = Vector3.Distance(transformObject.position, toPoint) / speed;
        return transformObject.DOMove(toPoint, time);
    }
}
