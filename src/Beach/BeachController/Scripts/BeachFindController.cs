/*
 * Runs a timed beach hidden-object round in which the player taps scene objects of seven kinds,
 * and each valid tap flies the object to its logo in a panel until every kind is done or the
 * 60-second timer ends. Awake wires the shared singletons and registers each kind through
 * base-class helpers, and Start slides the panel in before input is enabled. A press in Update
 * sets State, whose handler chains TouchController, FindingItemObject and OnObjectTaken through
 * tween callbacks. Winning and timing out share one end handler, which stops play and shows stars
 * based on the found count.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BeachFindController : BaseFinderController
{
	/// <summary>
	/// Signature of the event raised once every kind is complete while time remains.
	/// </summary>
	protected delegate void AllElementsFound();

	[SerializeField]
	private GameObject _ballPool;

	[SerializeField]
	private GameObject _bucketPool;

	[SerializeField]
	private GameObject _circlePool;

	[SerializeField]
	private GameObject _hatPool;

	[SerializeField]
	private GameObject _shellPool;

	[SerializeField]
	private GameObject _shipPool;

	[SerializeField]
	private GameObject _shovelPool;

	[SerializeField]
	private Transform _allObjectsToFind;

	[SerializeField]
	private Transform _ballLogo;

	[SerializeField]
	private Transform _bucketLogo;

	[SerializeField]
	private Transform _circleLogo;

	[SerializeField]
	private Transform _hatLogo;

	[SerializeField]
	private Transform _shellLogo;

	[SerializeField]
	private Transform _shipLogo;

	[SerializeField]
	private Transform _shovelLogo;

	/// <summary>
	/// World units per second for the flight to the logo; a 7-unit distance gives 7 / 14 = 0.5 s.
	/// </summary>
	private int _foundMovingSpeed = 14;

	/// <summary>
	/// Seconds without a press on any collider before Update shows a help hint.
	/// </summary>
	private int _timeWithoutFound = 8;

	/// <summary>
	/// Raised once per object that lands on its logo; it feeds the star count and the pop-up.
	/// </summary>
	private int _foundObjectsCount;

	private Text _ballTextCount;

	private Text _bucketTextCount;

	private Text _circleTextCount;

	private Text _hatTextCount;

	private Text _shellTextCount;

	private Text _shipTextCount;

	private Text _shovelTextCount;

	/// <summary>
	/// Stays false until the panel finishes sliding in, so taps and hints are ignored during that
	/// animation.
	/// </summary>
	private bool _isReadyToFind;

	/// <summary>
	/// Set by the end handler; stops the ambient sound and further hints.
	/// </summary>
	private bool _winThisGame;

	private bool _isFirstFound;

	/// <summary>
	/// Length of the punch before the flight, also used as the delay before the flight sound.
	/// </summary>
	private float _punchDuration = 1f;

	private List<FindItemObject> _objectsToFind = new List<FindItemObject>();

	/// <summary>
	/// Tweens killed in OnDestroy; only the delayed second speech from Start is pushed here.
	/// </summary>
	private Stack<Tween> _destroyableTweens = new Stack<Tween>();

	private float _lastFoundTime;

	/// <summary>
	/// Because _randomSoundDelta starts at 0, the first ambient sound plays after 5 s.
	/// </summary>
	private float _lastRandomSoundTime = 5f;

	private float _randomSoundDelta;

	private RandomList<int> _randomSpeech;

	/// <summary>
	/// Collider under the pointer at press time, cleared on release.
	/// </summary>
	private Collider2D _dragCollider;

	protected event AllElementsFound AllElementsFoundEvent;

	private void Awake()
	{
		PopUpController.Instance.ActivatePopUpMenu(null, Vector3.zero, Vector3.one * 0.99f, true);
		MoneyController.Instance.SetActiveState(true);
		TimeController.Instance.ActivateTimer(new Vector3(367f, 116f, 0f), false);
		OnStateChangedEvent += OnStateChangedHandler;
		AllElementsFoundEvent += AllElementsFoundHandler;
		// Looks up a child path such as "beach_ball_logo/count", built from the lowercased enum
		// name; a missing child makes this line fail.
		_ballTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_BALL.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_bucketTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_BUCKET.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_circleTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_CIRCLE.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_hatTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_HAT.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_shellTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_SHELL.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_shipTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_SHIP.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		_shovelTextCount = _allObjectsToFind.Find(ItemsToFind.BEACH_SHOVEL.ToString().ToLower() + "_logo/count").GetComponent<Text>();
		// Each kind is registered with its pool, logo and count text before InitFindTypeObjects
		// runs on the complete list.
		InitFindItemType(_objectsToFind, _ballPool, 1, 0, ItemsToFind.BEACH_BALL, _ballLogo, _ballTextCount);
		InitFindItemType(_objectsToFind, _bucketPool, 1, 0, ItemsToFind.BEACH_BUCKET, _bucketLogo, _bucketTextCount);
		InitFindItemType(_objectsToFind, _circlePool, 1, 0, ItemsToFind.BEACH_CIRCLE, _circleLogo, _circleTextCount);
		InitFindItemType(_objectsToFind, _hatPool, 1, 0, ItemsToFind.BEACH_HAT, _hatLogo, _hatTextCount);
		InitFindItemType(_objectsToFind, _shellPool, 1, 0, ItemsToFind.BEACH_SHELL, _shellLogo, _shellTextCount);
		InitFindItemType(_objectsToFind, _shipPool, 1, 0, ItemsToFind.BEACH_SHIP, _shipLogo, _shipTextCount);
		InitFindItemType(_objectsToFind, _shovelPool, 1, 0, ItemsToFind.BEACH_SHOVEL, _shovelLogo, _shovelTextCount);
		InitFindTypeObjects(_objectsToFind, 0.5f);
	}

	/// <summary>
	/// Called both by AllElementsFoundEvent and by the timer's TimeIsOverEvent, so it also ends a
	/// round lost on time.
	/// </summary>
	private void AllElementsFoundHandler()
	{
		_winThisGame = true;
		// Disabling every CircleCollider2D in the scene stops any further tap from matching.
		foreach (Collider2D collider2D in UnityEngine.Object.FindObjectsOfType<CircleCollider2D>())
		{
			collider2D.GetComponent<CircleCollider2D>().enabled = false;
		}
		_allObjectsToFind.GetComponent<RectTransform>().DOAnchorPos(new Vector3(153f, 70f, 0f), 1f);
		TimeController.Instance.StopCount();
		TimeController.Instance.HideTimer(new Vector3(367f, 116f, 0f), 1f);
		int count = SetStarsCount(_foundObjectsCount, _objectsToFind.Count);
		PopUpController.Instance.ShowPopUpMenu(count, _foundObjectsCount, 0f);
	}

	/// <summary>
	/// Kills pending tweens and removes the timeout subscription added in Start, then releases the
	/// shared UI.
	/// </summary>
	private void OnDestroy()
	{
		while (_destroyableTweens.Count != 0)
		{
			_destroyableTweens.Pop().KillIfPlaying();
		}
		MoneyController.Instance.SetActiveState(false);
		TimeController.Instance.DeactivateTimer();
		TimeController.Instance.TimeIsOverEvent -= AllElementsFoundHandler;
		PopUpController.Instance.DeactivatePopUpMenu();
	}

	private void Start()
	{
		AudioPlayer.Instance.Play("Zvyk morya", 0f, 0.4f, true);
		// The panel slides down to y = -5.2 over 1 s; only on completion do input and the hint
		// timer begin.
		_allObjectsToFind.GetComponent<RectTransform>().DOAnchorPos(new Vector3(153f, -5.2f, 0f), 1f).OnComplete(delegate
		{
			_lastFoundTime = Time.time;
			_isReadyToFind = true;
		});
		TimeController.Instance.ShowTimer(new Vector3(367f, -11f, 0f), 1f);
		TimeController.Instance.StartCount(60);
		TimeController.Instance.TimeIsOverEvent += AllElementsFoundHandler;
		// The second speech starts 0.3 s after the length returned for the first.
		float delay = AudioPlayer.Instance.PlaySpeech("hp-53") + 0.3f;
		_destroyableTweens.Push(DOVirtual.DelayedCall(delay, delegate
		{
			AudioPlayer.Instance.PlaySpeech("hp-54");
		}, false));
	}

	private void OnStateChangedHandler(FinderStates state)
	{
		if (state == FinderStates.STATE_TOUCH_ON_FIND_OBJECT)
		{
			TouchController(_dragCollider, _objectsToFind).OnComplete(delegate
			{
				FindingItemObject(_foundMovingSpeed).OnComplete(delegate
				{
					// The second condition requires TimeToArrowAngle above 0.001, so the win event
					// is not raised once the timer arrow has reached zero.
					if (IsAllObjectsFound(_objectsToFind) && TimeController.Instance.TimeToArrowAngle > 0.001f)
					{
						AllElementsFoundEvent();
					}
				});
			});
		}
	}

	protected override Tween FindingItemObject(float itemMovingspeed)
	{
		// Copies the shared fields into locals so the closures below keep this object even if a
		// later tap overwrites them.
		FindItemObject currentObjectType = _currentTypeFindingObject;
		GameObject currentObject = _currentFindingObject;
		// Counting the object as in flight now makes TouchController reject extra taps beyond the
		// kind's target before the flight ends.
		currentObjectType.incrementCurrentCount();
		currentObject.GetComponent<CircleCollider2D>().enabled = false;
		Vector3 targetPosition = new Vector3(currentObjectType.itemLogoTarget.position.x, currentObjectType.itemLogoTarget.position.y, 0f);
		float distance = Vector3.Distance(currentObject.transform.position, targetPosition);
		// Example: distance 7 at speed 14 is 0.5 s, so the returned timer fires after 1 + 0.5 =
		// 1.5 s.
		float moveTime = distance / itemMovingspeed;
		SpriteRenderer spriteRenderer = currentObject.GetComponent<SpriteRenderer>();
		// A higher sorting order and the "Canvas" layer make the flying sprite draw above the
		// scene.
		spriteRenderer.sortingOrder += 15;
		Sequence sequence = DOTween.Sequence();
		Vector3 localScale = currentObject.transform.localScale;
		currentObject.GetComponent<SpriteRenderer>().sortingLayerName = "Canvas";
		List<int> nonExceptionalSpeech = new List<int>() { 44, 45, 46, 52 };
		_randomSpeech = new RandomList<int>(nonExceptionalSpeech);
		// The praise clip is skipped when another speech is already playing.
		if (!AudioPlayer.Instance.IsSpeechPlaying())
		{
			AudioPlayer.Instance.PlaySpeech("hp-" + _randomSpeech.Get());
		}
		if (!isShowingHelp)
		{
			DOVirtual.DelayedCall(_punchDuration, delegate
			{
				AudioPlayer.Instance.Play("Zvyk zaleta", 0f, 0.7f);
			}, true);
			sequence.Append(currentObject.transform.DOPunchScale(new Vector3(localScale.x + 0.15f, localScale.y + 0.15f, 1f), _punchDuration, 0, 0f)).SetEase(Ease.Linear).Append(currentObject.transform.DOMove(targetPosition, moveTime).SetEase(Ease.Linear)).OnComplete(delegate
			{
				OnObjectTaken(currentObjectType, currentObject);
			});
		}
		else
		{
			// When a hint is showing, its stop tween takes the place of the punch before the
			// flight.
			sequence.Append(StopShowingHelp(currentObject).OnComplete(delegate
			{
				AudioPlayer.Instance.Play("Zvyk zaleta", 0f, 0.7f);
			}))
				.Append(currentObject.transform.DOMove(targetPosition, moveTime).SetEase(Ease.Linear)).OnComplete(delegate
				{
					OnObjectTaken(currentObjectType, currentObject);
				});
		}
		// An empty delayed call acts as a timer for the caller's OnComplete; it is separate from
		// the sequence above.
		return DOVirtual.DelayedCall(_punchDuration + moveTime, delegate
		{
		}, true);
	}

	protected override void OnObjectTaken(FindItemObject currentObjectType, GameObject currentObject, Transform startObject = null, bool moveUp = true)
	{
		_foundObjectsCount++;
		// The logo's second child is the found mark, so each logo needs at least two children.
		Transform foundMark = currentObjectType.itemLogoTarget.transform.GetChild(1);
		currentObject.SetActive(false);
		// Both counts drop: the current count was raised at tap time, so the net effect is one
		// fewer object remaining.
		currentObjectType.decrementTargetCount();
		currentObjectType.decrementCurrentCount();
		if (currentObjectType.targetFindingCount <= 0)
		{
			AudioPlayer.Instance.Play("galochka");
			currentObjectType.ItemIsFound = true;
			currentObjectType.itemLogoTarget.GetComponent<Image>().enabled = false;
			foundMark.gameObject.SetActive(true);
			currentObjectType.TextCount.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Matches in three steps: the collider name must contain the first four letters of the scene
	/// name (scene "BeachFind" gives "beac"), then a kind's type name, then exactly one pool
	/// object's name. It returns an immediate tween for a valid find and null otherwise.
	/// </summary>
	protected override Tween TouchController(Collider2D _touchedCollider, List<FindItemObject> ItemsToFindList, bool canvasToParent = false)
	{
		string touchedName = _touchedCollider.name.ToLower();
		string sceneName = SceneManager.GetActiveScene().name;
		if (touchedName.Contains(sceneName.ToLower().Substring(0, 4)))
		{
			AudioPlayer.Instance.Play("sand_tap");
			foreach (FindItemObject itemsToFind in ItemsToFindList)
			{
				if (!_touchedCollider.name.ToLower().Contains(itemsToFind.typeOfItem.ToString().ToLower()))
				{
					continue;
				}
				foreach (GameObject allItemObject in itemsToFind.AllItemObjects)
				{
					if (_touchedCollider.name.ToLower() != allItemObject.name.ToLower())
					{
						continue;
					}
					// Valid only while the kind still has more targets than objects already in
					// flight.
					if (itemsToFind.targetFindingCount > 0 && itemsToFind.targetFindingCount > itemsToFind.currentFindingCount)
					{
						_currentTypeFindingObject = itemsToFind;
						_currentFindingObject = _touchedCollider.gameObject;
						return DOVirtual.DelayedCall(0f, delegate
						{
						}, true);
					}
					// A tap on an exhausted kind punches the object at 30% scale with its collider
					// off, then re-enables it.
					_touchedCollider.GetComponent<CircleCollider2D>().enabled = false;
					_touchedCollider.transform.DOPunchScale(new Vector3(_touchedCollider.transform.localScale.x * 0.3f, _touchedCollider.transform.localScale.y * 0.3f, 1f), _punchDuration, 0, 0f).SetEase(Ease.Linear).OnComplete(delegate
					{
						_touchedCollider.GetComponent<CircleCollider2D>().enabled = true;
					});
					_randomSpeech = new RandomList<int>(new List<int>() { 47, 117 });
					if (!AudioPlayer.Instance.IsSpeechPlaying())
					{
						AudioPlayer.Instance.PlaySpeech("hp-" + _randomSpeech.Get());
					}
				}
			}
		}
		return null;
	}

	private void Update()
	{
		if (Time.time > _lastRandomSoundTime + _randomSoundDelta && !_winThisGame)
		{
			_lastRandomSoundTime = Time.time;
			// The integer Range excludes its maximum, so the next ambient sound comes after 8 or 9
			// s.
			_randomSoundDelta = UnityEngine.Random.Range(8, 10);
			AudioPlayer.Instance.Play("Ptizu", 0f, 0.3f);
		}
		if (_isReadyToFind)
		{
			if (Input.GetMouseButtonDown(0))
			{
				Vector2 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				// Any 2D collider counts here; TouchController filters it by name.
				_dragCollider = Physics2D.OverlapPoint(worldPoint);
				if (_dragCollider)
				{
					_lastFoundTime = Time.time;
					State = FinderStates.STATE_TOUCH_ON_FIND_OBJECT;
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				_dragCollider = null;
			}
			// Any press that hits a collider resets this timer, not only a correct find.
			if (!_winThisGame && _lastFoundTime != 0f && Time.time > _lastFoundTime + _timeWithoutFound)
			{
				_lastFoundTime = Time.time;
				ShowHelpObject(FindHelpObject(_objectsToFind));
			}
		}
	}

	private int SetStarsCount(int foundObjectsCount, int targetObjectsCount)
	{
		// Cast to float before dividing. Example: 5 of 7 gives 0.714 / 0.3 = 2.38, which rounds to
		// 2 before Normalize(1, 3).
		return Mathf.RoundToInt((float)foundObjectsCount / targetObjectsCount / 0.3f).Normalize(1, 3);
	}
}
