/*
 * Runs a cake-building minigame: an order of cream layers and one print layer comes from
 * BufferController, or a built-in three-layer default when none is stored, and the player builds
 * it one layer at a time. _state drives everything. SUpdate routes input to the step for the
 * current state, and each handler moves _state on and calls ShowElement, which reveals the
 * matching part of the helper table's preview and sets the finger hint. For each cream layer the
 * steps are: take a corn, choose the cream, rub it on, add the ingredient. The print layer ends
 * with choosing and rubbing on a print. Then the order, customer and served count go back into the
 * buffer and the FairSorter scene loads after three seconds.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using static OBTAVEL_Prototype.SceneLoader;
using Random = UnityEngine.Random;


public class FairSorterCookingRemadeController : BaseSceneController
{
  #region Properties

  #region Exposed to inspector

  /// <summary>
  /// Dimmed backdrop behind the print choices; its colour and collider follow ShowPrints.
  /// </summary>
  public SpriteRenderer _printsBg;
  public Transform _printsHolder;

  /// <summary>
  /// Enabled only while the print panel is on screen.
  /// </summary>
  private Collider2D _printsBgCollider;

  private string _customerName;

  [SerializeField] private Transform            _helperTable;
  [SerializeField] private Sprite               _blackCornSprite;
  [SerializeField] private Sprite               _whiteCornSprite;
  private                  float                _itemFadeTime;
  [SerializeField] private Transform            _creamsParent;
  [SerializeField] private Transform            _ingridientsParent;
  [SerializeField] private Transform            _tableStarting;
  [SerializeField] private Transform            _whiteCornsParent;
  [SerializeField] private Transform            _blackCornsParent;
  public                   List<Sprite>         _prints;
  /// <summary>
  /// Current step of the layer flow; read by SUpdate and ShowElement, written only by the step
  /// handlers and Awake.
  /// </summary>
  private                  FairCookingState     _state;
  private                  PaintingAlpha        _paintingAlpha;
  /// <summary>
  /// Corns moved onto the table, one per layer, so index i is the corn for layer i; ShowElement,
  /// StartPainting and OnIngredientPlaced index it by _currentLayer.
  /// </summary>
  private                  List<Transform>      _takenCorns;
  private                  Transform            _pickedCreamTransform;
  private                  FairSorterOrder      _order;
  private                  int                  _startDraggableOrder;
  /// <summary>
  /// Running sorting order: each corn adds 10 and each cream, print or outline placed on it adds 1,
  /// so newer parts draw above older ones.
  /// </summary>
  private                  int                  _lastSpriteOrder;
  /// <summary>
  /// Index of the layer being built: 0 up to creamLayers.Count - 1 for cream layers, then
  /// creamLayers.Count for the print layer.
  /// </summary>
  private                  int                  _currentLayer;
  private                  int                  _customersServed         = 0;
  private                  bool                 _destroyedTimer          = false;
  private                  bool                 _timeIsOver              = false;
  private                  float                _dropTime                = 1.0f;
  private                  float                _dropFadeTime            = .7f;
  private                  Ease                 _dropEase                = Ease.OutElastic;
  private                  Color                _activeBgColor           = new Color(0f, 0f, 0f, .4f);
  private                  Vector2              _printsOnCamPos          = new Vector2(0, -0.57f);
  /// <summary>
  /// Sorting order given to an item while it is dragged so it draws over everything; the old order
  /// is put back on release.
  /// </summary>
  private readonly         int                  _draggableOverlayingOrder= 1000;
  private                  float                _jumpTime                = 0.7f;
  private                  float                _jumpFadeTime            = 1;
  private                  Ease                 _jumpEase                = Ease.InQuad;
  private                  Color                _inactiveBgColor         = new Color(0f, 0f, 0f, 0f);
  private                  Vector2              _printsOutPos            = new Vector2(0, 15);
  private                  Vector3              _helperOnCamPos          = new Vector3(0, 2.63f);
  private                  Vector3              _helperOutPos            = new Vector3(0, 7.5f);
  private                  Ease                 _dropHelperEase          = Ease.OutQuad;
  private                  Ease                 _jumpHelperEase          = Ease.InQuad;
  private                  float                _dropHelperTime          = 1;
  private                  float                _jumpHelperTime          = 1;
  /// <summary>
  /// Vertical step between stacked corns; CurrentLayerPosition multiplies it by the layer index.
  /// </summary>
  private                  Vector2              _layersOffset            = new Vector2(0, 0.45f);
  /// <summary>
  /// Tweens that must not outlive the scene (the delayed scene switch); OnDestroy kills them all.
  /// </summary>
  private                  Stack<Tween>         _destroyableTweens       = new Stack<Tween>();

  /// <summary>
  /// One customer's cake: cream layers in build order, bottom first, then a single print layer on
  /// top.
  /// </summary>
  public class FairSorterOrder
  {
    /// <summary>
    /// T is the topping picked for the layer, a FairSorterCream or a FairSorterPrint; the struct
    /// and IConvertible constraint admits enums. Values are set only by the constructor.
    /// </summary>
    public class CakeLayer<T> where T : struct, System.IConvertible
    {
      public CakeLayer(FairSorterCorn corn, FairSorterIngredient ingridient, int ingridientsCount, T creamChosen)
      {
        this.corn = corn;
        this.ingridient = ingridient;
        this.ingridientsCount = ingridientsCount;
        this.creamChosen = creamChosen;
      }
      
      public FairSorterCorn corn { get; private set; }
      public FairSorterIngredient ingridient { get; private set; }
      public int ingridientsCount { get; private set; }
      public T creamChosen { get; private set; }
    }
    
    public FairSorterOrder(List<CakeLayer<FairSorterCream>> creamLayers, CakeLayer<FairSorterPrint> printLayer)
    {
      this.creamLayers = creamLayers;
      this.printLayer = printLayer;
    }
    public List<CakeLayer<FairSorterCream>> creamLayers { get; private set; }
    public CakeLayer<FairSorterPrint> printLayer { get; private set; }
  }

  #endregion

  #endregion

  #region Methods

  #region Private

  /// <summary>
  /// Slides the helper table in from or out to local positions; the two directions use their own
  /// durations and easings.
  /// </summary>
  private void ShowHelper(bool show)
  {
    if (show)
      _helperTable.DOLocalMove(_helperOnCamPos, _dropHelperTime).SetEase(_dropHelperEase);
    else
      _helperTable.DOLocalMove(_helperOutPos, _jumpHelperTime).SetEase(_jumpHelperEase);
  }

  /// <summary>
  /// Updates the helper table's preview and the finger hint for the current _state. The preview is
  /// the child of "Images" at _currentLayer, so the helper needs one child per layer, print layer
  /// included. The sprite being revealed depends on the state: the corn, the ingredient, the cream
  /// tint, the print or the final outline. Each reveal fades or tints in over half a second.
  /// </summary>
  private void ShowElement()
  {
    SpriteRenderer foodSprite = null;
    // GetChild throws if the helper has fewer preview children than _currentLayer + 1.
    var foodTransform = _helperTable.Find("Images").GetChild(_currentLayer); 
    var isPrintLayer = IsPrintLayer();
    Transform cornTransform = null;
    // A corn exists for this layer only after OnCornPlaced has run, so cornTransform is null in
    // STATE_TAKING_CORN; only the drawing states read it.
    if (_currentLayer > -1 && _currentLayer < _takenCorns.Count) 
      cornTransform = _takenCorns[_currentLayer];
    // Top corn of the pile the current layer asks for, used as the start or the target of the
    // hint; it assumes that pile still holds a corn.
    var cornsParent = IsPrintLayer() ? _order.printLayer.corn == FairSorterCorn.CORN_BLACK? 
        _blackCornsParent.ChildrenToList().First() : _whiteCornsParent.ChildrenToList().First() :
        _order.creamLayers[_currentLayer].corn == FairSorterCorn.CORN_BLACK? _blackCornsParent.ChildrenToList().First() : 
        _whiteCornsParent.ChildrenToList().First();
    switch (_state)
    {
      case FairCookingState.STATE_TAKING_CORN:
        foodSprite = foodTransform.GetComponent<SpriteRenderer>();
        Sprite cornSprite = null;
        FairSorterCorn corn = isPrintLayer ? _order.printLayer.corn : _order.creamLayers[_currentLayer].corn;
        switch (corn)
        {
          case FairSorterCorn.CORN_WHITE:
            cornSprite = _whiteCornSprite;
            break;
          case FairSorterCorn.CORN_BLACK:
            cornSprite = _blackCornSprite; 
            break;
        }
        foodSprite.sprite = cornSprite;
        foodSprite.DOFade(1, .5f);
        // Players aged 5+ see a drag from the pile to the table; younger players see a tap,
        // matching how Carry takes input for each age.
        if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
          ShowFingerTutorial(new DragNDrop(cornsParent, _tableStarting, 2f, PathType.CatmullRom, PathMode.Full3D).SetLoops(-1, LoopType.Restart));
        else
          ShowFingerTutorial(new Tap(cornsParent).SetLoops(-1));
        break;
      case FairCookingState.STATE_TAKING_INGREDIENTS:
        var ingridient = isPrintLayer ? _order.printLayer.ingridient : _order.creamLayers[_currentLayer].ingridient;
        var ingredientTransform = _ingridientsParent.Find(ingridient.ToString());
        if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
          ShowFingerTutorial(new DragNDrop(ingredientTransform, cornsParent, 2f, PathType.CatmullRom, PathMode.Full3D).SetLoops(-1, LoopType.Restart));        
        else
          ShowFingerTutorial(new Tap(ingredientTransform).SetLoops(-1));
        // The enum name without its prefix, lowercased, is the part of the preview child's name to
        // look for: INGREDIENT_RASPBERRY gives "raspberry".
        var foodName = ingridient.ToString().Remove(0, "INGREDIENT_".Length).ToLower();
        var food = foodTransform.Find("Ingredients").FindByNamePartToLowerInChildren(foodName);
        foodSprite = food.GetComponent<SpriteRenderer>();
        foodSprite.DOFade(1, .5f);
        break;
      case FairCookingState.STATE_CHOOSING_CREAM_COLOR: 
        ShowFingerTutorial(new Tap(_creamsParent.Find(_order.creamLayers[_currentLayer].creamChosen.ToString())).SetLoops(-1));
        foodSprite = foodTransform.Find("Cream").GetComponent<SpriteRenderer>();
        foodSprite.DOColor(GetNeededCreamColor(), .5f);
        break;
      case FairCookingState.STATE_DRAWING_CREAM:
        AudioPlayer.Instance.StopSpeech(0);
        AudioPlayer.Instance.PlaySpeech("hp-123", 0);
        // Nine points alternating half a unit left and right of this layer's corn, traced linearly
        // over 3 seconds and looped, show the side-to-side rubbing motion.
        ShowFingerTutorial(new Drag(new[]
        {
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
        }, 3, PathType.Linear, PathMode.Full3D).SetLoops(-1, LoopType.Restart), null, 5f);
        break;
      case FairCookingState.STATE_DRAWING_ROSES:
        break;
      // The preview's Cream sprite is swapped for the ordered print before it fades in.
      case FairCookingState.STATE_CHOOSING_PRINT:
        foodSprite = foodTransform.Find("Cream").GetComponent<SpriteRenderer>();
        foodSprite.sprite = GetCreamPrint(_order.printLayer.creamChosen);
        foodSprite.DOFade(1, .5f);
        break;
      case FairCookingState.STATE_DRAWING_PRINT:
        AudioPlayer.Instance.StopSpeech(0);
        AudioPlayer.Instance.PlaySpeech("hp-124", 0);
        ShowFingerTutorial(new Drag(new[]
        {
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
          cornTransform.transform.position + Vector3.right * 0.5f,
          cornTransform.transform.position + Vector3.left * 0.5f,
        }, 3, PathType.Linear, PathMode.Full3D).SetLoops(-1, LoopType.Restart), null, 5f);
        break;
      // The preview's finished outline fades in and the hint is removed.
      case FairCookingState.STATE_ALL_DONE:
        HideFingerTutorial();
        foodSprite = foodTransform.Find("CreamOutline").GetComponent<SpriteRenderer>();
        foodSprite.DOFade(1, .5f);
        break;
    }
  }

  /// <summary>
  /// Builds the starting state in a fixed order. The order must be loaded before ShowElement reads
  /// it, and only the top corn of each pile may be touchable. The print panel starts hidden. The
  /// timer either resumes or starts fresh.
  /// </summary>
  private void Awake()
  {
    // The buffer keys written here are the same ones OnDrawingPrintFinishedHandler writes before
    // returning to FairSorter.
    _order = (FairSorterOrder) BufferController.GetTemporaryDataByKey(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER);
    _customerName = (string) BufferController.GetTemporaryDataByKey(BufferKey.KEY_FAIR_SORTER_CUSTOMER);
    var serveAmount =  BufferController.GetTemporaryDataByKey(BufferKey.KEY_CUSTOMERS_SERVED);
    _customersServed = serveAmount == null ? 0 : (int) serveAmount;
    // Fallback order: three cream layers and a white-corn print layer using Print_1.
    if (_order == null)
      _order = new FairSorterOrder( 
        new List<FairSorterOrder.CakeLayer<FairSorterCream>>(){
        new FairSorterOrder.CakeLayer<FairSorterCream>(FairSorterCorn.CORN_BLACK, FairSorterIngredient.INGREDIENT_RASPBERRY, 6, FairSorterCream.CREAM_BLACK),
        new FairSorterOrder.CakeLayer<FairSorterCream>(FairSorterCorn.CORN_WHITE, FairSorterIngredient.INGREDIENT_STRAWBERRY, 6, FairSorterCream.CREAM_WHITE),
        new FairSorterOrder.CakeLayer<FairSorterCream>(FairSorterCorn.CORN_BLACK, FairSorterIngredient.INGREDIENT_BLUEBERRY, 6, FairSorterCream.CREAM_PURPLE)}, 
        new FairSorterOrder.CakeLayer<FairSorterPrint>(FairSorterCorn.CORN_WHITE, FairSorterIngredient.INGREDIENT_PINEAPPLE, 6, FairSorterPrint.Print_1));
    
    _takenCorns = new List<Transform>();

    _state = FairCookingState.STATE_TAKING_CORN;
    AudioPlayer.Instance.StopSpeech(0);
    AudioPlayer.Instance.PlaySpeech("hp-105", 0);

    // Leaves one enabled collider per pile, on child 0, so only the top corn can be picked.
    UpdateCornColliders(_whiteCornsParent);
    UpdateCornColliders(_blackCornsParent);

    _printsBg.color = _inactiveBgColor;
    _printsBgCollider = _printsBg.GetComponent<Collider2D>();
    _printsBgCollider.enabled = false;
    _printsHolder.localPosition = _printsOutPos;
    
    // ShowElement needs _currentLayer and _state set first.
    _currentLayer = 0;
    ShowElement();
    PopUpController.Instance.ActivatePopUpMenu(null, new Vector3(-0.02f, -3.4f, 0f), Vector3.one * 5.3f, false);
    TimeController.Instance.ActivateTimer(new Vector2(350, 115));
    TimeController.Instance.ShowTimer(new Vector2(350, -10));
    // A stored customer name means a count is already running, so it resumes; with no name a fresh
    // 180-second count starts.
    if (_customerName != null)
    {
      TimeController.Instance.Continue();
    }
    else
    {
      TimeController.Instance.StartCount(180);
    }
    // Removed again in DestroyTimer.
    TimeController.Instance.TimeIsOverEvent += OnTimeEnded;
    MoneyController.Instance.SetActiveState(true);
    var tutorialCorn = _order.creamLayers[_currentLayer].corn == FairSorterCorn.CORN_BLACK ? _blackCornsParent.ChildrenToList().First() : _whiteCornsParent.ChildrenToList().First();
    if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
      ShowFingerTutorial(new DragNDrop(tutorialCorn, _tableStarting, 2f, PathType.CatmullRom, PathMode.Full3D).SetLoops(-1, LoopType.Restart));
    else 
      ShowFingerTutorial(new Tap(tutorialCorn).SetLoops(-1));
  }

  private void OnTimeEnded()
  {
    DestroyTimer();
    _timeIsOver = true;
  }

  private int CalculateStars()
  {
    return _customersServed.Normalize(minValue: 1, maxValue: 3);
  }

  /// <summary>
  /// The _destroyedTimer flag makes the hide, stop and unsubscribe run once, whether time ran out
  /// first or the scene closed first.
  /// </summary>
  private void DestroyTimer()
  {
    if (!_destroyedTimer)
    {
      _destroyedTimer = true;
      TimeController.Instance.HideTimer(new Vector2(343, 115));
      TimeController.Instance.StopCount();
      TimeController.Instance.TimeIsOverEvent -= OnTimeEnded;
    }
  }

  /// <summary>
  /// Kills pending tweens first, so the delayed scene switch cannot fire on a scene that is gone.
  /// </summary>
  private void OnDestroy()
  {
    HideFingerTutorial();
    MoneyController.Instance.SetActiveState(false);
    while (_destroyableTweens.Count != 0)
      _destroyableTweens.Pop().KillIfPlaying();
    TimeController.Instance.DeactivateTimer();
    DestroyTimer();
    PopUpController.Instance.DeactivatePopUpMenu();
  }

  /// <summary>
  /// The helper starts at the off-screen position and slides in with ShowHelper.
  /// </summary>
  private void Start()
  {
    _helperTable.position = _helperOutPos;
    ShowHelper(true);
  }

  /// <summary>
  /// Scales the picked cream button's "Image_Outline" child in from zero to (1.1, 1.15, 1) or back
  /// down over 0.4 s; _pickedCreamTransform must be set, so it runs before
  /// OnPaintingFinishedHandler clears it.
  /// </summary>
  private void DrawCreamOutline(bool state)
  {
    var secondCreamOutline = _pickedCreamTransform.transform.Find("Image_Outline");
    if (state)
    {
      secondCreamOutline.localScale = Vector3.zero;
      secondCreamOutline.DOScale(new Vector3(1.1f, 1.15f, 1f), 0.4f).SetEase(Ease.OutQuart);
    }
    else
    {
      secondCreamOutline.localScale = new Vector3(1.1f, 1.15f, 1f);
      secondCreamOutline.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InQuad);
    }
  }

  /// <summary>
  /// Disables every corn's collider in the pile and then enables only child 0. OnCornPlaced calls
  /// it again after taking a corn out, so the next child becomes touchable.
  /// </summary>
  private void UpdateCornColliders(Transform cornsParent)
  {
    foreach (Transform cornTr in cornsParent)
    {
      var col = cornTr.GetComponent<Collider2D>();
      if (col)
        col.enabled = false;
    }
    // An empty pile keeps all colliders off.
    if (cornsParent.childCount > 0)
    {
      var corn = cornsParent.GetChild(0);
      var col = corn.GetComponent<Collider2D>();
      if (col)
        col.enabled = true;
    }
  }

  private void LoadHelper()
  {
  }

  /// <summary>
  /// Maps the current cream layer's cream to the tint for both the preview and the painted cream.
  /// Any cream not listed keeps the default value. Only valid on a cream layer, since it indexes
  /// creamLayers.
  /// </summary>
  private Color GetNeededCreamColor()
  {
    var creamColorHex = "FFFFFFFF";
    switch (_order.creamLayers[_currentLayer].creamChosen)
    {
      case FairSorterCream.CREAM_GREEN:
        creamColorHex = "A8C385FF";
        break;
      case FairSorterCream.CREAM_PURPLE:
        creamColorHex = "BB99DDFF";
        break;
      case FairSorterCream.CREAM_WHITE:
        creamColorHex = "F8E8BEFF";
        break;
      case FairSorterCream.CREAM_BLACK:
        creamColorHex = "492817FF";
        break;
    }
    return creamColorHex.HexToColor();
  }

  /// <summary>
  /// With three cream layers, layers 0 to 2 are cream layers and layer 3 is the print layer.
  /// </summary>
  private bool IsPrintLayer()
  {
    return _currentLayer >= _order.creamLayers.Count;
  }

  /// <summary>
  /// Returns the first sprite in _prints whose lowercased name contains the lowercased enum name
  /// (Print_1 looks for "print_1"), or null when none matches.
  /// </summary>
  private Sprite GetCreamPrint(FairSorterPrint fairSorterPrint)
  {
    var count = _prints.Count;
    var chosenPrint = fairSorterPrint.ToString().ToLower();
    for (int i = 0; i < count; i++)
    {
      if (_prints[i].name.ToLower().Contains(chosenPrint))
        return _prints[i];
    }
    return null;
  }

  /// <summary>
  /// Runs when a cream layer's painting completes. It stops the looping squeeze sound, shrinks the
  /// cream button's outline, and locks and fills the painted cream. Then it moves on to adding the
  /// ingredient.
  /// </summary>
  private void OnPaintingFinishedHandler()
  {
    AudioPlayer.Instance.Stop("mayonez");
    DrawCreamOutline(false);
    _paintingAlpha.GetComponent<Collider2D>().enabled = false;
    _paintingAlpha.FillAllTexture();
    _state = FairCookingState.STATE_TAKING_INGREDIENTS;
    AudioPlayer.Instance.StopSpeech(0);
    AudioPlayer.Instance.PlaySpeech("hp-109", 0);
    ShowElement();
    _pickedCreamTransform = null;
  }

  /// <summary>
  /// Runs when the print is painted; this is the last step of the order.
  /// </summary>
  private void OnDrawingPrintFinishedHandler()
  {
    AudioPlayer.Instance.Stop("mayonez");
    _paintingAlpha.GetComponent<Collider2D>().enabled = false;
    _paintingAlpha.FillAllTexture();
    // The corn's outline gets the next sorting order so it draws over the print just painted.
    var secondCreamOutline = _takenCorns[_currentLayer].Find("CreamOutline").GetComponent<SpriteRenderer>();
    secondCreamOutline.sortingOrder = ++_lastSpriteOrder;
    secondCreamOutline.DOFade(1, .5f);
    // Stores the order, customer and unchanged served count for the FairSorter scene that loads
    // next.
    BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER, _customerName);
    BufferController.AddTemporaryData(BufferKey.KEY_FAIR_SORTER_CUSTOMER_ORDER, _order);
    BufferController.AddTemporaryData(BufferKey.KEY_CUSTOMERS_SERVED, _customersServed);
    AudioPlayer.Instance.StopSpeech(0);
    AudioPlayer.Instance.PlaySpeech("hp-45", 0);
    _state = FairCookingState.STATE_ALL_DONE;
    ShowElement();
    ShowHelper(false);
    // Waits 3 seconds, ignoring time scale, before switching scenes; kept in _destroyableTweens so
    // OnDestroy can kill it.
    var t = DOVirtual.DelayedCall(3, () => OBTAVEL_Prototype.SceneLoader.Instance.SwitchToScene(OBTAVEL_Prototype.Scenes.FairSorter, TransitionMethod.Default, -1f, LoadSceneMode.Single), true);
    _destroyableTweens.Push(t);
  }
  #endregion

  #region Input

  /// <summary>
  /// The kitchen, step by step as ShowElement's tutorials show: for each cream layer take the ordered corn to the
  /// table, choose the cream colour, paint the cream on and add the ingredient; then take the last corn, choose the
  /// print and paint it. 5+ players drag the corn and the ingredient, younger players tap them. A wrong choice is refused.
  /// </summary>
  protected override void SUpdate()
  {
    switch (_state)
    {
      case FairCookingState.STATE_TAKING_CORN:
        // A corn from either pile can be picked up, but only one from the pile of the current
        // layer's corn colour is accepted. It lands at the next stacking position.
        Carry(IsTopCorn, corn => corn.parent == CornsParent(CurrentCorn()), CurrentLayerPosition(), OnCornPlaced);
        break;
      // Only the current layer's ingredient is accepted, and it is brought onto that layer's corn.
      case FairCookingState.STATE_TAKING_INGREDIENTS:
        Carry(item => item.parent == _ingridientsParent, item => item.name == _order.creamLayers[_currentLayer].ingridient.ToString(),
          _takenCorns[_currentLayer].position, OnIngredientPlaced);
        break;
      case FairCookingState.STATE_CHOOSING_CREAM_COLOR:
        if (mouseDown)
          ChooseCream(TouchedColliderWorld());
        break;
      case FairCookingState.STATE_CHOOSING_PRINT:
        if (mouseDown)
          ChoosePrint(TouchedColliderWorld());
        break;
      // The squeeze sound loops while the pointer is held and stops on release; the painting
      // itself is done by the PaintingAlpha added in StartPainting.
      case FairCookingState.STATE_DRAWING_CREAM:
      case FairCookingState.STATE_DRAWING_PRINT:
        if (mouseDown)
          AudioPlayer.Instance.PlayIfNotPlaying("mayonez", 0f, 1f, true);
        if (mouseUp)
          AudioPlayer.Instance.Stop("mayonez");
        break;
    }
  }

  private FairSorterCorn CurrentCorn()
  {
    return IsPrintLayer() ? _order.printLayer.corn : _order.creamLayers[_currentLayer].corn;
  }

  private Transform CornsParent(FairSorterCorn corn)
  {
    return corn == FairSorterCorn.CORN_BLACK ? _blackCornsParent : _whiteCornsParent;
  }

  private bool IsTopCorn(Transform item)
  {
    return item.parent == _whiteCornsParent || item.parent == _blackCornsParent;
  }

  /// <summary>
  /// Stacks corns upward: layer 2 sits at the table start plus (0, 0.9).
  /// </summary>
  private Vector3 CurrentLayerPosition()
  {
    return _tableStarting.position + (Vector3)_layersOffset * _currentLayer;
  }

  /// <summary>
  /// Brings the touched item to the target. A 5+ player drags it there; a younger player taps it and it flies there.
  /// The item asked for is placed; any other is refused with a voice and goes back.
  /// </summary>
  private void Carry(System.Func<Transform, bool> isItem, System.Func<Transform, bool> isWanted, Vector3 target, System.Action<Transform> onPlaced)
  {
    if (AgeController.IsAge(Age.AGE_FIVE_PLUS))
    {
      // A new drag starts only when nothing is already held.
      if (mouseDown && draggableObject == null)
      {
        var touched = TouchedColliderWorld();
        if (touched && isItem(touched.transform))
        {
          draggableObject = touched.gameObject;
          draggableStartPosition = draggableObject.transform.position;
          var sprite = draggableObject.GetComponent<SpriteRenderer>();
          _startDraggableOrder = sprite.sortingOrder;
          // The sprite is drawn on top while dragged; its old order is saved in
          // _startDraggableOrder.
          sprite.sortingOrder = _draggableOverlayingOrder;
        }
      }

      if (mouseDrag && draggableObject != null)
      {
        var pointer = Camera.main.ScreenToWorldPoint(currMouseScreenPos ?? Vector2.zero);
        pointer.z = draggableObject.transform.position.z;
        // Moves halfway to the pointer each frame, so the item trails the finger smoothly.
        draggableObject.transform.position = Vector3.Lerp(draggableObject.transform.position, pointer, 0.5f);
      }

      if (mouseUp && draggableObject != null)
      {
        var item = draggableObject.transform;
        draggableObject = null;
        item.GetComponent<SpriteRenderer>().sortingOrder = _startDraggableOrder;
        // A drop counts as on target within 1.5 world units.
        bool onTarget = Vector2.Distance(item.position, target) < 1.5f;
        if (onTarget && isWanted(item))
        {
          onPlaced(item);
          return;
        }

        if (onTarget)
          Refuse(item);
        // Any drop that is not placed goes back to where the drag began over 0.5 s; a wrong item
        // dropped away from the target is not refused, it just returns.
        item.DOMove(draggableStartPosition, _dropTime / 2f);
      }

      return;
    }

    // In tap mode a non-null draggableObject means an item is still flying, so further taps are
    // ignored until it lands.
    if (!mouseDown || draggableObject != null)
      return;

    var tapped = TouchedColliderWorld();
    if (!tapped || !isItem(tapped.transform))
      return;

    if (!isWanted(tapped.transform))
    {
      Refuse(tapped.transform);
      return;
    }

    // draggableStartPosition is kept so onPlaced can read where the item came from;
    // OnIngredientPlaced sends the ingredient back there.
    draggableObject = tapped.gameObject;
    draggableStartPosition = tapped.transform.position;
    tapped.transform.DOMove(target, _jumpTime).SetEase(_jumpEase).OnComplete(() =>
    {
      draggableObject = null;
      onPlaced(tapped.transform);
    });
  }

  /// <summary>
  /// Wrong-choice feedback: the voice line plays only if it is not already playing, and the item
  /// punches by 15% of its own scale.
  /// </summary>
  private void Refuse(Transform item)
  {
    AudioPlayer.Instance.PlaySpeechIfNotPlaying("hp-108");
    item.DOPunchScale(item.localScale * 0.15f, 0.5f);
  }

  /// <summary>
  /// Moves an accepted corn onto the table stack and starts the choice step for its layer.
  /// </summary>
  private void OnCornPlaced(Transform corn)
  {
    // The pile is read before reparenting, so the collider update targets the pile the corn came
    // from.
    var pile = corn.parent;
    corn.GetComponent<Collider2D>().enabled = false;
    corn.SetParent(_tableStarting);
    corn.position = CurrentLayerPosition();
    // The step of 10 leaves room for the cream, print and outline orders taken with ++ on this
    // layer.
    _lastSpriteOrder += 10;
    corn.ChangeOrder(_lastSpriteOrder);
    // Adding one corn per layer keeps _takenCorns index equal to the layer index.
    _takenCorns.Add(corn);
    UpdateCornColliders(pile);
    HideFingerTutorial();
    if (IsPrintLayer())
    {
      _state = FairCookingState.STATE_CHOOSING_PRINT;
      ShowPrints(true);
    }
    else
    {
      _state = FairCookingState.STATE_CHOOSING_CREAM_COLOR;
    }

    ShowElement();
  }

  /// <summary>
  /// Accepts only a child of _creamsParent; the name must equal the ordered cream's enum name
  /// exactly, otherwise the choice is refused.
  /// </summary>
  private void ChooseCream(Collider2D touched)
  {
    if (!touched || touched.transform.parent != _creamsParent)
      return;

    // Enum names are compared exactly here, while ChoosePrint only requires the name to contain
    // the enum name.
    if (touched.name != _order.creamLayers[_currentLayer].creamChosen.ToString())
    {
      Refuse(touched.transform);
      return;
    }

    HideFingerTutorial();
    _pickedCreamTransform = touched.transform;
    DrawCreamOutline(true);
    StartPainting(null, GetNeededCreamColor(), OnPaintingFinishedHandler);
    _state = FairCookingState.STATE_DRAWING_CREAM;
    ShowElement();
  }

  /// <summary>
  /// Shows the ingredient on this layer's corn and moves to the next layer. The carried ingredient
  /// goes back to its shelf spot so it can be used again. With the last cream layer done,
  /// _currentLayer reaches the print layer and STATE_TAKING_CORN asks for its corn.
  /// </summary>
  private void OnIngredientPlaced(Transform ingredient)
  {
    // Same naming rule as in ShowElement: INGREDIENT_STRAWBERRY gives "strawberry".
    var ingredientName = _order.creamLayers[_currentLayer].ingridient.ToString().Remove(0, "INGREDIENT_".Length).ToLower();
    _takenCorns[_currentLayer].Find("Ingredients").FindByNamePartToLowerInChildren(ingredientName).gameObject.SetActive(true);
    ingredient.position = draggableStartPosition;
    AudioPlayer.Instance.Play("Zvyk zaleta");
    HideFingerTutorial();
    _currentLayer++;
    _state = FairCookingState.STATE_TAKING_CORN;
    ShowElement();
  }

  /// <summary>
  /// Accepts only a child of _printsHolder whose name contains the ordered print's enum name.
  /// </summary>
  private void ChoosePrint(Collider2D touched)
  {
    if (!touched || touched.transform.parent != _printsHolder)
      return;

    // Only a contains check is made, so a print object's name can hold more than the enum name.
    if (!touched.name.Contains(_order.printLayer.creamChosen.ToString()))
    {
      Refuse(touched.transform);
      return;
    }

    ShowPrints(false);
    StartPainting(GetCreamPrint(_order.printLayer.creamChosen), Color.white, OnDrawingPrintFinishedHandler);
    _state = FairCookingState.STATE_DRAWING_PRINT;
    ShowElement();
  }

  /// <summary>
  /// Slides the print panel on or off screen and fades the backdrop to match.
  /// </summary>
  private void ShowPrints(bool show)
  {
    _printsHolder.DOLocalMove(show ? _printsOnCamPos : _printsOutPos, _dropTime).SetEase(_dropEase);
    _printsBg.DOColor(show ? _activeBgColor : _inactiveBgColor, _dropFadeTime);
    _printsBgCollider.enabled = show;
  }

  /// <summary>Shows the cream (or print) of the current layer, to be rubbed on; onFinished runs when enough of it is painted.</summary>
  private void StartPainting(Sprite sprite, Color color, PaintingAlpha.OnElementsFound onFinished)
  {
    // Reuses the layer corn's "Cream" child: a null sprite keeps its current sprite and only tints
    // it. The print passes its sprite and white.
    var cream = _takenCorns[_currentLayer].Find("Cream");
    var creamSprite = cream.GetComponent<SpriteRenderer>();
    if (sprite != null)
      creamSprite.sprite = sprite;
    creamSprite.color = color;
    creamSprite.sortingOrder = ++_lastSpriteOrder;
    cream.gameObject.SetActive(true);
    // A new PaintingAlpha is added on each call. _paintingAlpha points at the latest one, and the
    // finish handlers use it to lock its collider and fill the texture.
    _paintingAlpha = cream.gameObject.AddComponent<PaintingAlpha>();
    _paintingAlpha.OnPaintingFinishedEvent += onFinished;
    cream.GetComponent<Collider2D>().enabled = true;
  }

  #endregion

  #endregion

}
