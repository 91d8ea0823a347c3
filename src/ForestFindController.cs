/*
 * Sets up and runs a forest search round. Awake picks a random target count for each of six items,
 * finds each item's logo and count Text under the _allFoodToFind panel, and shows the targets. It
 * then passes four of the item kinds to the base class's InitFindItemType before calling
 * InitFindTypeObjects. Start pans the main camera to x = 0 and then lowers the panel, and Update
 * only reacts to clicks once both tweens finish. Update stores the time of each click that lands
 * on a 2D collider, and after _timeWithoutFound seconds without one it shows a help object from
 * the base class.
 */
using System;
using System.Collections.Generic;
using OBTAVEL_Prototype;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ForestFindController : BaseFinderController
{
    [SerializeField] private GameObject _strawberryPool;
    [SerializeField] private GameObject _cranberryPool;
    [SerializeField] private GameObject _blueberryPool;
    [SerializeField] private GameObject _chanterellepool;
    [SerializeField] private GameObject _dubovikpool;
    [SerializeField] private GameObject _boletuspool;
    [SerializeField] private GameObject _allFoodToFind;

    private List<FindItemObject> _foodToFind = new List<FindItemObject>();

    private GameObject _strawberryLogo;
    private GameObject _cranberryLogo;
    private GameObject _blueberryLogo;
    private GameObject _chanterelleLogo;
    private GameObject _dubovikLogo;
    private GameObject _boletusLogo;

    private int _strawberryTargetCount;
    private int _cranberryTargetCount;
    private int _blueberryTargetCount;
    private int _chanterelleTargetCount;
    private int _dubovikTargetCount;
    private int _boletusTargetCount;
    
    private int _findingCranberryCount;
    private int _findingStrawberryCount;
    private int _findingBlueberryCount;
    private int _findingChanterelleCount;
    private int _findingDubovikCount;
    private int _findingBoletusCount;

    private Text _strawberryTextCount;
    private Text _cranberryTextCount;
    private Text _blueberryTextCount;
    private Text _chanterelleTextCount;
    private Text _dubovikTextCount;
    private Text _boletusTextCount;

    /// <summary>
    /// Stays zero until the intro tweens finish, and Update's hint check does nothing while it is
    /// zero.
    /// </summary>
    private float _lastFoundTime;
    private Collider2D _dragCollider;
    private bool _isReadyToFind;

    private int _foundmovingspeed = 5;
    /// <summary>
    /// Seconds allowed after the last hit, or the last hint, before Update shows another hint.
    /// </summary>
    private int _timeWithoutFound = 8;

    private void Awake()
    {
        // Unity's integer Random.Range excludes the maximum, so each target is between 1 and 4.
        _strawberryTargetCount = Random.Range(1, 5);
        _cranberryTargetCount = Random.Range(1, 5);
        _blueberryTargetCount = Random.Range(1, 5);
        _chanterelleTargetCount = Random.Range(1, 5);
        _dubovikTargetCount = Random.Range(1, 5);
        _boletusTargetCount = Random.Range(1, 5);

        // Child names are the enum name in lower case plus "logo", so FOREST_BOLETUS looks up
        // "forest_boletuslogo". Renaming an enum member means renaming the scene object as well.
        _blueberryLogo= _allFoodToFind.transform.Find(ItemsToFind.FOREST_BLUEBERRIES.ToString().ToLower() + "logo").gameObject;
        _chanterelleLogo = _allFoodToFind.transform.Find(ItemsToFind.FOREST_CHANTERELLE.ToString().ToLower() + "logo").gameObject;
        _dubovikLogo = _allFoodToFind.transform.Find(ItemsToFind.FOREST_DUBOVIK.ToString().ToLower() + "logo").gameObject;
        _boletusLogo = _allFoodToFind.transform.Find(ItemsToFind.FOREST_BOLETUS.ToString().ToLower() + "logo").gameObject;

        // The strawberry and cranberry counts use literal paths that follow the same naming
        // pattern as the enum-built ones.
        _strawberryTextCount = _allFoodToFind.transform.Find("forest_strawberrylogo/count").gameObject.GetComponent<Text>();
        _cranberryTextCount = _allFoodToFind.transform.Find("forest_cranberrylogo/count").gameObject.GetComponent<Text>();
        _blueberryTextCount = _allFoodToFind.transform.Find(ItemsToFind.FOREST_BLUEBERRIES.ToString().ToLower() + "logo/count").gameObject.GetComponent<Text>();
        _chanterelleTextCount = _allFoodToFind.transform.Find(ItemsToFind.FOREST_CHANTERELLE.ToString().ToLower() + "logo/count").gameObject.GetComponent<Text>();
        _dubovikTextCount = _allFoodToFind.transform.Find(ItemsToFind.FOREST_DUBOVIK.ToString().ToLower() + "logo/count").gameObject.GetComponent<Text>();
        _boletusTextCount = _allFoodToFind.transform.Find(ItemsToFind.FOREST_BOLETUS.ToString().ToLower() + "logo/count").gameObject.GetComponent<Text>();

        _strawberryTextCount.text =  _strawberryTargetCount.ToString();
        _cranberryTextCount.text = _cranberryTargetCount.ToString();
        _blueberryTextCount.text = _blueberryTargetCount.ToString();
        _chanterelleTextCount.text = _chanterelleTargetCount.ToString();
        _dubovikTextCount.text = _dubovikTargetCount.ToString();
        _boletusTextCount.text = _boletusTargetCount.ToString();
        // Only boletus, dubovik, blueberry and chanterelle are added to _foodToFind here.
        // Strawberry and cranberry only get their target shown.
        InitFindItemType(_foodToFind, _boletuspool, _boletusTargetCount, _findingBoletusCount, ItemsToFind.FOREST_BOLETUS, _boletusLogo.transform, _boletusTextCount);
        InitFindItemType(_foodToFind, _dubovikpool, _dubovikTargetCount, _findingDubovikCount, ItemsToFind.FOREST_DUBOVIK, _dubovikLogo.transform, _dubovikTextCount);
        InitFindItemType(_foodToFind, _blueberryPool, _blueberryTargetCount, _findingBlueberryCount, ItemsToFind.FOREST_BLUEBERRIES, _blueberryLogo.transform, _blueberryTextCount);
        InitFindItemType(_foodToFind, _chanterellepool, _chanterelleTargetCount, _findingChanterelleCount, ItemsToFind.FOREST_CHANTERELLE, _chanterelleLogo.transform, _chanterelleTextCount);
        // Runs after every InitFindItemType call, so it sees the full _foodToFind list.
        InitFindTypeObjects(_foodToFind, 0.75f);
    }

    private void Start()
    {
        // The camera waits one second, then moves linearly to x = 0 over four seconds. The panel
        // drops 1.5 units over two seconds only after that pan completes.
        Camera.main.transform.DOMoveX(0, 4f).SetDelay(1f).SetEase(Ease.Linear).OnComplete(() =>
        {
            _allFoodToFind.transform.DOMoveY(_allFoodToFind.transform.position.y - 1.5f, 2f).OnComplete(() =>
            {
                // Setting _lastFoundTime here starts the hint timer from the moment searching
                // opens.
                _isReadyToFind = true;
                _lastFoundTime = Time.time;
            });
        });
    }

    private void Update()
    {
        if (_isReadyToFind)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // The screen point is turned into world space, and OverlapPoint returns the
                // collider under it or null when nothing is there.
                Vector2 rayPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                _dragCollider = Physics2D.OverlapPoint(rayPos);
                if (_dragCollider)
                {
                    // A hit on any collider counts as activity and restarts the hint timer.
                    _lastFoundTime = Time.time;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _dragCollider = null;
            }
        }

        // This check runs even before searching opens, but the zero test holds it off. If the last
        // hit was at t = 20, a hint appears just after t = 28 and the timer restarts from that
        // moment.
        if (_lastFoundTime != 0 && Time.time > _lastFoundTime + _timeWithoutFound)
        {
            _lastFoundTime = Time.time;
            ShowHelpObject(FindHelpObject(_foodToFind));
        }
    }
}
