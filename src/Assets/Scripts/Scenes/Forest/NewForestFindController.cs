/*
 * Runs a side-scrolling forest hidden-object round. Awake builds per-type lookup tables for
 * sprites, scales and collider radii, lays out the first two forest parts and picks seven types to
 * find. Start waits one second, then pans and zooms the camera while speech plays; only after that
 * does Update accept taps and start the 60-second timer. While the round runs, the camera drifts
 * right and parts that leave the screen on the left are moved to the right end. A tap on a find
 * item goes through TouchController, which stores the tapped item in shared fields;
 * FindingItemObject reads those fields to fly the item to its logo, and OnObjectTaken updates the
 * counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class NewForestFindController : BaseFinderController
{
  /// <summary>
  /// Only moved from outside, through SetColliderPosition.
  /// </summary>
  [SerializeField]
  private Transform _fallingCollider;

  /// <summary>
  /// Each entry is initialised once in Awake, after the lookup tables below exist.
  /// </summary>
  [SerializeField]
  private List<ForestFindItem> _allFindContainers;

  
  /// <summary>
  /// UI parent holding one child per type named "&lt;lowercase type&gt;logo", each with a "count"
  /// Text child; GetFindingTypes looks these up and MoveToStartPos slides this panel into view.
  /// </summary>
  [SerializeField]
  private GameObject _allFoodToFind;

  [SerializeField]
  private GameObject _startForestPart;

  /// <summary>
  /// Pool of parts free to be placed: parts leave it when activated and return to it when scrolled
  /// off screen.
  /// </summary>
  [SerializeField] 
  private List<GameObject> ForestParts = new List<GameObject>();
  /// <summary>
  /// Parts currently laid out left to right; PartsMover scans them every frame.
  /// </summary>
  private List<GameObject> _currentActiveParts = new List<GameObject>();

  public string mushroomName;
  public float scaleSize;

  /// <summary>
  /// The getters below index these tables directly, so a missing key throws KeyNotFoundException;
  /// for example, GetBushSprite on a mushroom type throws because only berry types have bush
  /// sprites.
  /// </summary>
  private Dictionary<ItemsToFind, Sprite> _bushSprites;
  private Dictionary<ItemsToFind, Sprite> _itemSprite;
  private Dictionary<ItemsToFind, Vector3> _itemsScale;
  private Dictionary<ItemsToFind, float> _itemColliderRadius;

  public List<GameObject> exempleList;
  public List<GameObject> renameList;

  public List<Transform> allBarries;

  /// <summary>
  /// The seven target types chosen by GetFindingTypes; TouchController and IsAllObjectsFound check
  /// taps and progress against this list.
  /// </summary>
  private List<BaseFinderController.FindItemObject> _foodToFind = new List<BaseFinderController.FindItemObject>();

  /// <summary>
  /// Rebuilt on every GetRandomForestPart call from the current pool.
  /// </summary>
  private RandomList<GameObject> _randForestParts;

  /// <summary>
  /// Length of every punch-scale tween, and also the delay before the fly sound in
  /// FindingItemObject.
  /// </summary>
  private float _punchDuration = 0.5f;
  private Collider2D _dragCollider;

  private Stack<Tween> _destroyableTweens = new Stack<Tween>();

  /// <summary>
  /// Set when a find object is tapped and when the timer starts.
  /// </summary>
  private float _lastFoundTime = 0f;
  private float _lastRandomSoundTime = 5f;
  /// <summary>
  /// Starts at zero, so the first bird sound plays as soon as Time.time moves past the value Start
  /// stores.
  /// </summary>
  private float _randomSoundDelta;
  private int _foundObjectsCount = 0;
  private bool _isReadyToFind = false;
  private bool _winThisGame = false;
  private bool _isFirstFound = false;
  /// <summary>
  /// Rebuilt before each use with the speech clip numbers for that situation; the picked number is
  /// appended to "hp-".
  /// </summary>
  private RandomList<int> _randomSpeech;

  /// <summary>
  /// Flight speed in world units per second: a distance of 14 units gives a 2-second flight.
  /// </summary>
  private int _foundmovingspeed = 7;
  private int _timeWithoutFound = 8;

  /// <summary>
  /// The item sprite table picks from this array by position, so it needs at least 19 sprites in
  /// LoadAll's order; index 8 is not mapped.
  /// </summary>
  private Sprite[] _resourcesBerrySprites;
  private List<ItemsToFind> _berryBushes;
  private List<ItemsToFind> _mushroomTypes;

  /// <summary>
  /// Raised only from OnStateChangedHandler, once every target is found while the timer still has
  /// time.
  /// </summary>
  protected event AllElementsFound AllElementsFoundEvent;

  private void Awake()
  {
    #region BushSprites

    _resourcesBerrySprites = Resources.LoadAll<Sprite>("Game/ForestFindSprites/ff_objects 1");

    // Nine mushroom types; FOREST_PLEUROTUS has a sprite, scale and radius but is not in this list
    // and is never picked as a target.
    _mushroomTypes = new List<ItemsToFind>()
    {
      ItemsToFind.FOREST_DUBOVIK,
      ItemsToFind.FOREST_CHANTERELLE,
      ItemsToFind.FOREST_BOLETUS,
      ItemsToFind.FOREST_BADIUS,
      ItemsToFind.FOREST_GYROPORUS,
      ItemsToFind.FOREST_EDULIS,
      ItemsToFind.FOREST_LYCOPERDON,
      ItemsToFind.FOREST_CIBARIUS,
      ItemsToFind.FOREST_ARMILLARIA,
    };

    _berryBushes = new List<ItemsToFind>()
    {
      ItemsToFind.FOREST_BLUEBERRIES,
      ItemsToFind.FOREST_RUBUS,
      ItemsToFind.FOREST_RIBES,
      ItemsToFind.FOREST_CHAMAEMORUS,
      ItemsToFind.FOREST_BLACKBERRY,
      ItemsToFind.FOREST_RASPBERRY,
      ItemsToFind.FOREST_HIPPOPHAE,
      ItemsToFind.FOREST_CRATAEGUS,
    };

    // Only berry types have bush sprites, and two sprite files are each shared by a pair of types.
    _bushSprites = new Dictionary<ItemsToFind, Sprite>()
    {
      {ItemsToFind.FOREST_BLUEBERRIES, Resources.Load<Sprite>("Game/ForestFindSprites/blueberries_bush")},
      {ItemsToFind.FOREST_RUBUS, Resources.Load<Sprite>("Game/ForestFindSprites/rubus_crataegus_bush")},
      {ItemsToFind.FOREST_RIBES, Resources.Load<Sprite>("Game/ForestFindSprites/ribes_bush")},
      {ItemsToFind.FOREST_CHAMAEMORUS, Resources.Load<Sprite>("Game/ForestFindSprites/chamaemorus_hippophae_bush")},
      {ItemsToFind.FOREST_BLACKBERRY, Resources.Load<Sprite>("Game/ForestFindSprites/blackberry_bush")},
      {ItemsToFind.FOREST_RASPBERRY, Resources.Load<Sprite>("Game/ForestFindSprites/cranberry_raspberry_bush")},
      {ItemsToFind.FOREST_HIPPOPHAE, Resources.Load<Sprite>("Game/ForestFindSprites/chamaemorus_hippophae_bush")},
      {ItemsToFind.FOREST_CRATAEGUS, Resources.Load<Sprite>("Game/ForestFindSprites/rubus_crataegus_bush")},
    };

    #endregion

    #region Item Sprites

    _itemSprite = new Dictionary<ItemsToFind, Sprite>()
    {
      {ItemsToFind.FOREST_ARMILLARIA, _resourcesBerrySprites[0]},
      {ItemsToFind.FOREST_BADIUS, _resourcesBerrySprites[1]},
      {ItemsToFind.FOREST_BLACKBERRY, _resourcesBerrySprites[2]},
      {ItemsToFind.FOREST_BLUEBERRIES, _resourcesBerrySprites[3]},
      {ItemsToFind.FOREST_BOLETUS, _resourcesBerrySprites[4]},
      {ItemsToFind.FOREST_CHAMAEMORUS, _resourcesBerrySprites[5]},
      {ItemsToFind.FOREST_CHANTERELLE, _resourcesBerrySprites[6]},
      {ItemsToFind.FOREST_CIBARIUS, _resourcesBerrySprites[7]},
      {ItemsToFind.FOREST_CRATAEGUS, _resourcesBerrySprites[9]},
      {ItemsToFind.FOREST_DUBOVIK, _resourcesBerrySprites[10]},
      {ItemsToFind.FOREST_EDULIS, _resourcesBerrySprites[11]},
      {ItemsToFind.FOREST_GYROPORUS, _resourcesBerrySprites[12]},
      {ItemsToFind.FOREST_HIPPOPHAE, _resourcesBerrySprites[13]},
      {ItemsToFind.FOREST_LYCOPERDON, _resourcesBerrySprites[14]},
      {ItemsToFind.FOREST_PLEUROTUS, _resourcesBerrySprites[15]},
      {ItemsToFind.FOREST_RASPBERRY, _resourcesBerrySprites[16]},
      {ItemsToFind.FOREST_RIBES, _resourcesBerrySprites[17]},
      {ItemsToFind.FOREST_RUBUS, _resourcesBerrySprites[18]},
    };

    #endregion

    #region Item Scales

    // Uniform scale per type, returned by GetItemScale.
    _itemsScale = new Dictionary<ItemsToFind, Vector3>()
    {
      {ItemsToFind.FOREST_BLUEBERRIES, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_RUBUS, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_RIBES, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_CHAMAEMORUS, Vector3.one * 0.52f},
      {ItemsToFind.FOREST_BLACKBERRY, Vector3.one * 0.52f},
      {ItemsToFind.FOREST_RASPBERRY, Vector3.one * 0.52f},
      {ItemsToFind.FOREST_HIPPOPHAE, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_CRATAEGUS, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_DUBOVIK, Vector3.one * 0.49f},
      {ItemsToFind.FOREST_CHANTERELLE, Vector3.one * 0.29f},
      {ItemsToFind.FOREST_BOLETUS, Vector3.one * 0.29f},
      {ItemsToFind.FOREST_BADIUS, Vector3.one * 0.27f},
      {ItemsToFind.FOREST_GYROPORUS, Vector3.one * 0.32f},
      {ItemsToFind.FOREST_EDULIS, Vector3.one * 0.38f},
      {ItemsToFind.FOREST_LYCOPERDON, Vector3.one * 0.4f},
      {ItemsToFind.FOREST_CIBARIUS, Vector3.one * 0.39f},
      {ItemsToFind.FOREST_ARMILLARIA, Vector3.one * 0.55f},
      {ItemsToFind.FOREST_PLEUROTUS, Vector3.one * 0.48f},
    };

    #endregion


    #region Collider scales

    // Per-type circle collider radius, returned by GetItemColliderRadius.
    _itemColliderRadius = new Dictionary<ItemsToFind, float>()
    {
      {ItemsToFind.FOREST_BLUEBERRIES, .68f},
      {ItemsToFind.FOREST_RUBUS, .68f},
      {ItemsToFind.FOREST_RIBES, .68f},
      {ItemsToFind.FOREST_CHAMAEMORUS, .49f},
      {ItemsToFind.FOREST_BLACKBERRY, .49f},
      {ItemsToFind.FOREST_RASPBERRY, .49f},
      {ItemsToFind.FOREST_HIPPOPHAE, .68f},
      {ItemsToFind.FOREST_CRATAEGUS, .68f},
      {ItemsToFind.FOREST_DUBOVIK, .64f},
      {ItemsToFind.FOREST_CHANTERELLE, 1.08f},
      {ItemsToFind.FOREST_BOLETUS, 1.05f},
      {ItemsToFind.FOREST_BADIUS, 1.13f},
      {ItemsToFind.FOREST_GYROPORUS, .98f},
      {ItemsToFind.FOREST_EDULIS, .91f},
      {ItemsToFind.FOREST_LYCOPERDON, .83f},
      {ItemsToFind.FOREST_CIBARIUS, .85f},
      {ItemsToFind.FOREST_ARMILLARIA, .61f},
      {ItemsToFind.FOREST_PLEUROTUS, .71f},
    };

    #endregion

    foreach (ForestFindItem component in _allFindContainers)
    {
      component.InitItemObject();
    }

    // The timer is set up here, but counting starts only when FocusOnFindingPlace finishes.
    TimeController.Instance.ActivateTimer(new Vector3(345, 120));
    MoneyController.Instance.SetActiveState(true);
    
    PopUpController.Instance.ActivatePopUpMenu(null, new
        Vector3(-1.4f, 2f, 0f), Vector3.one * 8.5f);
    // AllElementsFoundEvent and the timer's time-over event share one handler; the timer
    // subscription is added later, in FocusOnFindingPlace.
    AllElementsFoundEvent += AllElementsFoundHandler;
    // OnStateChangedHandler acts only on STATE_TOUCH_ON_FIND_OBJECT, which Update sets when a find
    // object is tapped.
    OnStateChangedEvent += OnStateChangedHandler;

    // Parts are laid out before targets are chosen; both run before Start.
    CreateStartingForestParts();
    GetFindingTypes();
  }

  public List<ItemsToFind> GetBarriesTypes()
  {
    return _berryBushes;
  }
  
  public List<ItemsToFind> GetMushroomTypes()
  {
    return _mushroomTypes;
  }

  public Vector3 GetItemScale(ItemsToFind type)
  {
    return _itemsScale[type];
  }

  public float GetItemColliderRadius(ItemsToFind type)
  {
    return _itemColliderRadius[type];
  }

  public Sprite GetItemSprite(ItemsToFind type)
  {
    return _itemSprite[type];
  }

  public Sprite GetBushSprite(ItemsToFind type)
  {
    return _bushSprites[type];
  }

  /// <summary>
  /// Reverses the singleton setup from Awake; removing the time-over handler is harmless even if
  /// FocusOnFindingPlace never added it.
  /// </summary>
  private void OnDestroy()
  {
    MoneyController.Instance.SetActiveState(false);
    PopUpController.Instance.DeactivatePopUpMenu();
    TimeController.Instance.DeactivateTimer();
    TimeController.Instance.TimeIsOverEvent -= AllElementsFoundHandler;
  }

  private void Start()
  {
    _lastRandomSoundTime = Time.time;
    // After a one-second pause, the intro camera move runs; Update ignores taps until it finishes.
    DOVirtual.DelayedCall(1f, () =>
    {
      FocusOnFindingPlace();
    });
  }

  private void Update()
  {
    // Bird sounds repeat every 8 or 9 seconds (the int overload of Random.Range excludes its upper
    // bound) and stop once _winThisGame is set.
    if (Time.time > _lastRandomSoundTime + _randomSoundDelta && !_winThisGame)
    {
      _lastRandomSoundTime = Time.time;
      _randomSoundDelta = Random.Range(8, 10);
      var birdsounds = Random.Range(0, 2);
      switch (birdsounds)
      {
        case 0:
          AudioPlayer.Instance.Play("Ptizu", 0f, .3f);
          break;
        case 1:
          AudioPlayer.Instance.Play("datel", 0f, .3f);
          break;
      }
    }
    
    // Camera drift, part recycling and taps all wait for _isReadyToFind, which only the end of the
    // intro camera move sets.
    if (_isReadyToFind)
    {
      if (!_winThisGame)
      {
        MoveCamera();

        PartsMover();

        if (Input.GetMouseButtonDown(0))
        {
          var worldPoint = (Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition);
          // Only one collider under the tap point is returned, so overlapping items cannot both be
          // hit by one tap.
          _dragCollider = Physics2D.OverlapPoint(worldPoint);

          if (_dragCollider)
          {
            // Taps are dispatched by case-sensitive name checks. "FOREST" is checked first, so a
            // name containing both "FOREST" and "bush" takes the find path.
            if (_dragCollider.name.Contains("FOREST"))
            {
              _lastFoundTime = Time.time;
              State = FinderStates.STATE_TOUCH_ON_FIND_OBJECT;
            }
            else if (_dragCollider.name.Contains("bush"))
            {
              var t = _dragCollider.transform;
              t.GetComponent<Bush>().TouchBush();
            }
            else if (_dragCollider.name.Contains("owl"))
            {
              // The owl's collider is turned off for the length of the touched clip so repeat taps
              // cannot restart it; the captured locals keep the callback tied to this owl even
              // after _dragCollider changes.
              var owlAnimator = _dragCollider.GetComponent<Animator>();
              var owlCollider = _dragCollider;
              var touchedClipLength = owlAnimator.GetCurrentClipLength("touched_owl");

              owlAnimator.Play("touched_owl");
              AudioPlayer.Instance.Play("owl", 0f, 1f);
              _dragCollider.enabled = false;

              DOVirtual.DelayedCall(touchedClipLength, () =>
              {
                owlCollider.enabled = true;
                owlAnimator.Play("owl_idle");
              });
            }
          }

          if (Input.GetMouseButtonUp(0))
          {
            _dragCollider = null;
          }
        }
      }
    }
  }


  private void OnStateChangedHandler(FinderStates state)
  {
    switch (state)
    {
      case FinderStates.STATE_TOUCH_ON_FIND_OBJECT:
        // The chain depends on TouchController returning a tween, which it does only for a
        // still-needed item; the flight then runs, and after it the all-found check.
        TouchController(_dragCollider, _foodToFind)
          .OnComplete(() =>
            FindingItemObject(_foundmovingspeed)
              .OnComplete(() =>
              {
                // The event fires only while TimeController.TimeToArrowAngle is above 0.001.
                if (IsAllObjectsFound(_foodToFind))
                  if (TimeController.Instance.TimeToArrowAngle > 0.001f)
                    AllElementsFoundEvent();
              }));
        break;
    }
  }

  /// <summary>
  /// The start part goes first, with one random other part directly to its right. Assuming centre
  /// pivots, the gap between centres is the sum of half-widths: a start part at x 0 and 20 wide,
  /// next to a part 18 wide, puts the new part at x 19. The start part is then taken out of the
  /// pool.
  /// </summary>
  private void CreateStartingForestParts()
  {
    _startForestPart.SetActive(true);
    var startPartPos = _startForestPart.transform.position;
    var startSpriteRenderer = _startForestPart.GetComponent<SpriteRenderer>();

    var forestPart = GetRandomForestPart(_startForestPart);

    forestPart.SetActive(true);
    var forestPartRender = forestPart.GetComponent<SpriteRenderer>();

    forestPart.transform.position = new Vector3(
      startPartPos.x + startSpriteRenderer.bounds.size.x / 2 + forestPartRender.bounds.size.x / 2,
      startPartPos.y,
      startPartPos.z);

    _currentActiveParts.Add(_startForestPart);
    _currentActiveParts.Add(forestPart);

    ForestParts.Remove(_startForestPart);

    foreach (GameObject part in _currentActiveParts)
    {
      part.GetComponent<NewForestPart>().ActivateObjects();
    }
  }

  /// <summary>
  /// Returns the part with the largest x. It throws on an empty list and recomputes Max for each
  /// candidate, which is fine for a few parts.
  /// </summary>
  private GameObject GetRightPart()
  {
    return _currentActiveParts.First(part =>
      part.transform.position.x == _currentActiveParts.Max(fpart => fpart.transform.position.x));
  }

  /// <summary>
  /// A part is recycled once its right edge is more than 3 units left of GetScreen.left. It is
  /// cleared, removed from the active list, returned to the pool and hidden. A different random
  /// part is then placed against the rightmost remaining part: rightmost at x 40 and 20 wide, new
  /// part 18 wide, gives x 40 + 9 + 10 = 59.
  /// </summary>
  private void PartsMover()
  {
    for (var i = 0; i < _currentActiveParts.Count; i++)
    {
      var part = _currentActiveParts[i];
      var sprite = part.GetComponent<SpriteRenderer>();

      if (sprite.bounds.max.x + 3 < GetScreen.left)
      {
        part.GetComponent<NewForestPart>().ClearPart();
        _currentActiveParts.Remove(part);
        ForestParts.Add(part);
        part.SetActive(false);

        var rightest = GetRightPart();
        // Passing the recycled part excludes it, so it cannot reappear straight away.
        var forestPart = GetRandomForestPart(part);

        _currentActiveParts.Add(forestPart);

        forestPart.SetActive(true);
        forestPart.GetComponent<NewForestPart>().ActivateObjects();
        var rightestPos = rightest.transform.position;
        var rightSprite = rightest.GetComponent<SpriteRenderer>();

        forestPart.transform.position =
          new Vector3(
            rightestPos.x + forestPart.GetComponent<SpriteRenderer>().bounds.size.x / 2 +
            rightSprite.bounds.size.x / 2,
            rightestPos.y,
            rightestPos.z);
      }
    }
  }

  /// <summary>
  /// Uses the item and type that TouchController stored and copies them to locals, because the next
  /// accepted tap overwrites the fields before these callbacks run.
  /// </summary>
  protected override Tween FindingItemObject(float itemMovingspeed)
  {
    var currentObjectType = _currentTypeFindingObject;
    var currentObject = _currentFindingObject;
    var startLocalPos = currentObject.transform.localPosition;

    // Counting the item as in flight makes TouchController's target > current check reject further
    // taps of this type until OnObjectTaken decrements it.
    currentObjectType.incrementCurrentCount();

    currentObject.GetComponent<CircleCollider2D>().enabled = false;

    var positionOnLogo =
      new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0);
    var distance = Vector3.Distance(currentObject.transform.position, positionOnLogo);
    // Flight time grows with distance at a fixed speed, so near and far items move equally fast.
    var time = distance / itemMovingspeed;
    var sr = currentObject.GetComponent<SpriteRenderer>();

    // Raising the sorting order and switching to the "Canvas" layer draw the item above the scene;
    // OnObjectTaken undoes both.
    sr.sortingOrder += 15;

    var startParent = currentObject.transform.parent;

    // SetParent keeps the world position by default, so the item starts where it was and
    // DOLocalMove(Vector3.zero) carries it onto the logo.
    currentObject.transform.SetParent(currentObjectType.itemLogoTarget.transform);

    var startScale = currentObject.transform.localScale;

    var flyToParentTween = DOTween.Sequence();

    currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Canvas";
    
    _randomSpeech = new RandomList<int>(new List<int>()
    {
      44, 45, 46, 52
    });
    
    if (!AudioPlayer.Instance.IsSpeechPlaying())
      AudioPlayer.Instance.PlaySpeech("hp-" + _randomSpeech.Get());
    DOVirtual.DelayedCall(_punchDuration, () =>
    {
      AudioPlayer.Instance.Play("Zvyk zaleta", 0f, .7f);
    });
    flyToParentTween.Append(currentObject.transform.DOPunchScale(
        new Vector3(startScale.x * 1.2f, startScale.y * 1.2f, 1),
        _punchDuration)
      .SetEase(Ease.Linear))
      .Append(currentObject.transform.DOLocalMove(Vector3.zero, time)
        .SetEase(Ease.Linear))
      .OnComplete(() => { OnObjectTaken(currentObjectType, currentObject, startParent, startLocalPos); });

    // Returns a plain delay matching the sequence's punch plus flight, so callers can chain on it
    // without holding the sequence.
    return DOVirtual.DelayedCall(_punchDuration + time, () => { });
  }

  protected override Tween TouchController(Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList,
    bool canvasToParent = false)
  {

    // Acts only if the lowercased collider name contains the first four letters of the active
    // scene name; Substring throws if the scene name has fewer than four characters.
    var lowerNameTouchedCollider = _touchedCollider.name.ToLower();

    if (lowerNameTouchedCollider.Contains(
      SceneManager.GetActiveScene().name.ToLower().Substring(0, 4)))
    {
      AudioPlayer.Instance.Play("barry_tap", 0f, .5f);
      if (IsObjectOfSomeFindType(_touchedCollider.name.ToLower(), ItemsToFindList))
      {
        var foundType = GetFindTypeByEnum(_touchedCollider.name, ItemsToFindList);

        // An item is accepted only while its type still needs more than are in flight: with target
        // 1 and current 0 the tap is accepted; a second tap during the flight sees 1 > 1 fail and
        // gets the wobble below.
        if (foundType.targetFindingCount > 0 && foundType.targetFindingCount > foundType.currentFindingCount)
        {
          _currentTypeFindingObject = foundType;
          _currentFindingObject = _touchedCollider.gameObject;

          // This zero-delay tween signals acceptance; every other path returns null.
          return DOVirtual.DelayedCall(0, () => { });
        }

        // The collider stays off while the rejection punch plays, so taps cannot stack punches on
        // the same item.
        _touchedCollider.GetComponent<CircleCollider2D>().enabled = false;

        var t = _touchedCollider.transform;
        var startScale = _touchedCollider.transform.localScale;
        t.DOPunchScale(
            new Vector3(startScale.x * 1.2f, _touchedCollider.transform.localScale.y * 1.2f, 1),
            _punchDuration)
          .SetEase(Ease.Linear)
          .OnComplete(() => { _touchedCollider.GetComponent<CircleCollider2D>().enabled = true; });
        _randomSpeech = new RandomList<int>(new List<int>()
        {
          47, 117
        });
        if (!AudioPlayer.Instance.IsSpeechPlaying())
          AudioPlayer.Instance.PlaySpeech("hp-" + _randomSpeech.Get());
        
      }
      else
      {
        // Items not in the target list get the same wobble with a different speech set.
        _touchedCollider.GetComponent<CircleCollider2D>().enabled = false;

        _touchedCollider.transform.DOPunchScale(
            new Vector3(_touchedCollider.transform.localScale.x * 1.2f,
              _touchedCollider.transform.localScale.y * 1.2f, 1), _punchDuration)
          .SetEase(Ease.Linear)
          .OnComplete(() => { _touchedCollider.GetComponent<CircleCollider2D>().enabled = true; });
        _randomSpeech = new RandomList<int>(new List<int>()
        {
          47, 48, 49
        });
        if (!AudioPlayer.Instance.IsSpeechPlaying())
          AudioPlayer.Instance.PlaySpeech("hp-" + _randomSpeech.Get());
      }
    }

    return null;
  }

  /// <summary>
  /// Runs when the flight finishes. Decrementing both target and current closes the in-flight count
  /// from FindingItemObject and records one more found. The item is hidden and returned to its
  /// original parent, position and sorting.
  /// </summary>
  private void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject,
    Vector3 startLocalPosition)
  {
    _foundObjectsCount++;
    var donetexture = currentObjectType.itemLogoTarget.transform.GetChild(1);
    var startColor = currentObjectType.itemLogoTarget.GetComponent<Image>().color;

    currentObject.SetActive(false);
    currentObjectType.decrementTargetCount();
    currentObjectType.decrementCurrentCount();
    currentObjectType.UpdateObjectsCount();

    currentObject.transform.SetParent(startObject);
    currentObject.transform.localPosition = startLocalPosition;

    var sr = currentObject.GetComponent<SpriteRenderer>();
    sr.sortingOrder -= 15;

    currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
    
    // With a target of 1, one find brings it to 0, which marks the type found, fades the logo to
    // zero alpha, shows its second child and hides the count text.
    if (currentObjectType.targetFindingCount <= 0)
    {
      AudioPlayer.Instance.Play("galochka", 0f, 1f);
      
      currentObjectType.ItemIsFound = true;

      currentObjectType.itemLogoTarget.GetComponent<Image>().color = new Color(startColor.r, startColor.g, startColor.b, 0);
      donetexture.gameObject.SetActive(true);
      currentObjectType.TextCount.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Picks at random from the pool, excluding previousPart, and removes the pick so it cannot be
  /// placed twice while active.
  /// </summary>
  private GameObject GetRandomForestPart(GameObject previousPart)
  {
    _randForestParts = new RandomList<GameObject>(ForestParts.Where(part => part != previousPart).ToList());

    var part = _randForestParts.Get();

    ForestParts.Remove(part);

    return part;
  }

  private void GetFindingTypes()
  {
    // Casting random ints to the enum assumes its values run from 0 to count-1 without gaps.
    var typeCount = Enum.GetValues(typeof(ItemsToFind)).GetLength(0);

    // Keeps drawing until seven distinct types with "FOREST" in the name (other than
    // FOREST_PLEUROTUS) are chosen; with fewer than seven such types the loop never ends.
    while (_foodToFind.Count < 7)
    {
      var randomType = (ItemsToFind) Random.Range(0, typeCount);
      if (randomType.ToString().Contains("FOREST") && !randomType.ToString().Contains("FOREST_PLEUROTUS") &&
          !_foodToFind.Any(type => type.itemTypeName.Contains(randomType.ToString())))
      {
        // Each chosen type needs a matching "<lowercase name>logo" child with a "count" child, or
        // Find returns null and the next line throws.
        var logoUI = _allFoodToFind.transform.Find(randomType.ToString().ToLower() + "logo");
        var count = logoUI.transform.Find("count").gameObject.GetComponent<Text>();

        logoUI.gameObject.SetActive(true);

        _foodToFind.Add(new FindItemObject(1, 0, randomType, logoUI, count));
      }
      else
      {
        randomType = (ItemsToFind) Random.Range(0, typeCount);
      }
    }
  }

  private int SetStarsCount(int foundObjectsCount, int targetObjectsCount)
  {
    // The found ratio is divided by 0.3, rounded and passed to the Normalize extension with 1 and
    // 3: 5 of 7 gives 0.714 / 0.3 = 2.38, so 2; 7 of 7 gives 3.33, so 3.
    return Mathf.RoundToInt(((float) foundObjectsCount / targetObjectsCount) / 0.3f).Normalize(1, 3);
  }

  public void SetColliderPosition(Vector3 value)
  {
    _fallingCollider.transform.position = value;
  }

  private void MoveCamera()
  {
    var pos = Camera.main.transform.position;

    // Moves the camera right at 0.4 units per second, independent of frame rate.
    pos.x += .4f * Time.deltaTime;
    Camera.main.transform.position = pos;
  }

  private float GetFindingFocusSize(float aspect)
  {
    // Aspect is rounded to one decimal before comparing: 1.17 becomes 1.2 and gets 3.4; 16:9
    // (1.78) becomes 1.8 and gets 3.6.
    var roundAspect = System.Math.Round(aspect, 1);

    if (roundAspect <= 1.2f)
    {
      return 3.4f;
    }

    return 3.6f;
  }

  private Vector3 GetFindingCameraPosition(float aspect)
  {
    // Uses the same rounding and threshold as GetFindingFocusSize, so size and position always
    // come from the same case.
    var roundAspect = System.Math.Round(aspect, 1);

    if (roundAspect <= 1.2f)
    {
      return new Vector3(-8.4f, -1.3f, -10);
    }

    return new Vector3(-7f, -1.1f, -10);
  }

  /// <summary>
  /// First, MoveToStartPos pans during speech "hp-55". Next, speech "hp-56" plays while the camera
  /// zooms and moves, in parallel, over half of that speech's returned length. When the move
  /// completes, taps are enabled, the timer is shown and starts counting 60, and time-over is wired
  /// to the same handler as AllElementsFoundEvent.
  /// </summary>
  private void FocusOnFindingPlace()
  {
    var focusCamSize = GetFindingFocusSize(Camera.main.aspect);
    var focusCamPos = GetFindingCameraPosition(Camera.main.aspect);
    var focusOnFinding = DOTween.Sequence();

    MoveToStartPos(focusCamPos)
      .OnComplete(() =>
      {
        var focusMovingTime = AudioPlayer.Instance.PlaySpeech("hp-56");

        focusOnFinding.Append(Camera.main.DOOrthoSize(focusCamSize, focusMovingTime / 2).SetEase(Ease.Linear))
          .Join(Camera.main.transform.DOMove(focusCamPos, focusMovingTime / 2).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
              _isReadyToFind = true;

              TimeController.Instance.ShowTimer(new Vector3(345f, 0f, 0f), 1f);
              TimeController.Instance.TimeIsOverEvent += AllElementsFoundHandler;

              TimeController.Instance.StartCount(60);
              _lastFoundTime = Time.time;
            }));
      });
  }

  /// <summary>
  /// Pans the camera to 3 units left of the focus x over the length PlaySpeech returns for "hp-55";
  /// after that time, the find panel slides to anchored position (-56, 0) over 1.5 seconds.
  /// </summary>
  private Tween MoveToStartPos(Vector3 startPos)
  {
    var speechTime = AudioPlayer.Instance.PlaySpeech("hp-55");
    DOVirtual.DelayedCall(speechTime, () =>
    {
      _allFoodToFind.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-56f, 0f), 1.5f);
    });
    
    return Camera.main.transform.DOMoveX(startPos.x - 3, speechTime).SetEase(Ease.Linear);
  }

  protected delegate void AllElementsFound();
}
