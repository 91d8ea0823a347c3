/*
 * Runs the barbecue grill's touch input, one call per frame, as a state machine over _grillState.
 * The handlers here that finish a step set the state to NONE before their tween, so taps are
 * ignored until a completion callback moves the grill on. Press detection and the world-space drag
 * delta rest on _currentMousePos and _prevMousePos, which ForestGrillUpdate refreshes before any
 * handler reads them. CarrySkewer serves both skewer moves, onto the grill and to the customer,
 * each with its own target test and action. GiveSkewer records _servedAt, and ForestGrillUpdate
 * watches it to call Scene4 once the customer moves away.
 */
using DG.Tweening;
using UnityEngine;

public partial class ForestSorterGrill
{
    /// <summary>
    /// Set once the skewer moves more than 0.01 world units in any frame of the current drag, and
    /// kept true by the |= until the next grab; false at release means the release counts as a
    /// plain tap.
    /// </summary>
    private bool _skewerDragged;
    /// <summary>
    /// The customer's position at hand-over; null while no served customer is being watched.
    /// </summary>
    private Vector3? _servedAt;

    /// <summary>
    /// The grill, each frame, by its state: take a skewer from the pool; tap the ordered pieces (a hint shows the
    /// next one after a while); drag the skewer onto the grill; tap the ordered sauce and rub it along the skewer;
    /// then give the skewer to the customer (a tap, or a drag onto the customer).
    /// </summary>
    public void ForestGrillUpdate()
    {
        // A served customer is reset, and its skewer taken back, as soon as it leaves the bar: before it can be drawn again.
        if (_servedAt.HasValue && _customer.GetCustomerTransform().position != _servedAt.Value)
        {
            // Cleared first, so Scene4 runs once per serve.
            _servedAt = null;
            Scene4();
        }

        bool pressed = Input.GetMouseButtonDown(0);
        if (pressed)
        {
            // On the press frame both positions are set equal, so the first drag delta is zero and
            // the skewer does not jump by the distance moved since the last press.
            _currentMousePos = Input.mousePosition;
            _prevMousePos = _currentMousePos;
        }
        else if (Input.GetMouseButton(0))
        {
            _prevMousePos = _currentMousePos;
            _currentMousePos = Input.mousePosition;
        }

        // Hit-testing happens only on the press frame; on every other frame touched is null, so
        // taps, not holds, pick objects. Any hit counts as activity and puts off the hint.
        Collider2D touched = pressed ? Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition)) : null;
        if (touched)
            _lastActivityTime = Time.time;

        switch (_grillState)
        {
            case ForestSorterGrillState.STATE_GET_SKEWER:
                if (touched && touched.gameObject == _skewerPool)
                    TakeSkewer();
                break;
            case ForestSorterGrillState.STATE_INGREDIENTS_SELECTION:
                // Without a tap, the hint shows once idle time exceeds _deltaActiveTime, while no
                // piece is flying to the skewer, and only if _customerOrder holds more than one
                // entry; _helpIsDisplayed keeps it from showing again.
                if (touched)
                    IngredientsSelectionController(touched);
                else if (!_helpIsDisplayed && !_foodGoingToSkewer && _customerOrder.Count > 1 && Time.time - _lastActivityTime > _deltaActiveTime)
                    ShowSelectionHelp();
                break;
            case ForestSorterGrillState.STATE_SKEWER_TO_GRILL:
                // The release counts as on the grill if the finger is over the grill cap's
                // collider or the skewer lies within 1.5 world units of the roast point.
                CarrySkewer(touched, () => _grillCap.GetComponent<Collider2D>().OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition))
                    || Vector2.Distance(_skewer.transform.position, _grillRoastPoint.position) < 1.5f, PutSkewerOnGrill);
                break;
            case ForestSorterGrillState.STATE_CHOOSE_SAUCE:
                if (touched && touched.transform.parent == _saucesPool.transform)
                    ChooseSauce(touched.gameObject);
                break;
            case ForestSorterGrillState.STATE_SPREAD_SAUCE:
                if (Input.GetMouseButton(0))
                    SpreadSauce(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                break;
            case ForestSorterGrillState.STATE_GIVE_SKEWER:
                CarrySkewer(touched, () => _customer.GetCustomerTransform().GetComponent<Collider2D>().OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition)),
                    GiveSkewer);
                break;
        }
    }

    private void TakeSkewer()
    {
        SetForestGrillState(ForestSorterGrillState.NONE);
        _skewerPool.GetComponent<Collider2D>().enabled = false;
        // The pool's first child becomes the skewer.
        _skewer = _skewerPool.transform.GetChild(0).gameObject;
        _availableSkewerPoints.Clear();
        _ingredientsOnSkewer.Clear();
        foreach (Transform child in _skewer.transform)
        {
            if (child.name.StartsWith("slot"))
                _availableSkewerPoints.Add(child.gameObject);
        }
        // Slots are sorted by x so index 0 is the leftmost; slots at x 2, -1 and 0.5 end up in the
        // order -1, 0.5, 2.
        _availableSkewerPoints.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        _smokeOnSkewer = _skewer.transform.Find("smoke").gameObject;
        AudioPlayer.Instance.Play("Zvyk zaleta");
        // The state stays NONE during the flight; Scene9 runs on arrival.
        MoveObjectToPoint(_skewer.transform, _selectionIngredientsPoint.position, 6f).OnComplete(Scene9);
    }

    private void ShowSelectionHelp()
    {
        _helpIsDisplayed = true;
        skewerIlluminator.SetActive(true);
        _finger = new OBTAVEL_Tutorials.FingerTutorial(new Tap(FindFirstOrderIngredient().transform));
        _finger.Play();
    }

    /// <summary>Drags the skewer while the finger is down; on release over its target (or after a plain tap) it is used, elsewhere it goes back.</summary>
    private void CarrySkewer(Collider2D touched, System.Func<bool> overTarget, System.Action onPlaced)
    {
        if (touched && touched.gameObject == _skewer)
        {
            // Grabbing the skewer starts a drag; its start position is kept in a temporary object
            // so a failed drop can send it back.
            _draggableObject = _skewer;
            _skewerDragged = false;
            _temp = new GameObject("skewer_start");
            _temp.transform.position = _skewer.transform.position;
        }

        if (_draggableObject == null)
            return;

        if (Input.GetMouseButton(0))
        {
            Vector3 delta = GetCurrentMouseDeltaWorld();
            _skewerDragged |= delta.magnitude > 0.01f;
            _draggableObject.transform.position += delta;
        }

        if (!Input.GetMouseButtonUp(0))
            return;

        var start = _temp.transform.position;
        Object.Destroy(_temp);
        _draggableObject = null;
        // A tap with no movement calls onPlaced at once, whatever the target test would say.
        if (!_skewerDragged || overTarget())
            onPlaced();
        else
            MoveObjectToPoint(_skewer.transform, start, 8f);
    }

    private void PutSkewerOnGrill()
    {
        SetForestGrillState(ForestSorterGrillState.NONE);
        skewerIlluminator.SetActive(false);
        _skewer.GetComponent<Collider2D>().enabled = false;
        _startRoastTime = Time.time;
        MoveObjectToPoint(_skewer.transform, _grillRoastPoint.position, 6f).OnComplete(Scene8);
    }

    private void ChooseSauce(GameObject sauce)
    {
        // The tapped sauce must appear by name inside the order's first entry; a wrong one plays
        // one of two phrases and leaves the state unchanged, so another tap can follow.
        if (!_customerOrder[0].Contains(sauce.name))
        {
            AudioPlayer.Instance.Play(GetRandomPhrase(new[] { "hp-72", "hp-47" }));
            return;
        }

        SetForestGrillState(ForestSorterGrillState.NONE);
        SetCollidersEnableState(_saucesPool, false);
        _sauceOnSkewer = _skewer.transform.Find(sauce.name).gameObject;
        // Vector2.zero marks that there is no earlier finger point, so SpreadSauce starts the
        // first stroke at the finger itself.
        _lastSpreadPos = Vector2.zero;
        AudioPlayer.Instance.Play("Zvyk zaleta");
        FocusOnSpreadPlace().OnComplete(Scene7);
    }

    /// <summary>The sauce appears on the skewer where the finger rubs; when it covers the skewer the skewer is ready.</summary>
    private void SpreadSauce(Vector2 finger)
    {
        if (_finger != null && _finger.IsPlaying)
            _finger.Hide();
        // A fresh press restarts the stroke, so lifting the finger and pressing elsewhere does not
        // paint the gap between.
        if (_lastSpreadPos == Vector2.zero || Input.GetMouseButtonDown(0))
            _lastSpreadPos = finger;

        foreach (Transform point in _sauceOnSkewer.transform)
        {
            var segment = finger - _lastSpreadPos;
            // Each point is tested against the segment from the last finger position to this one,
            // so a fast swipe paints every point it passed. Last (0,0), finger (1,0), point
            // (0.5,0.2): t is 0.5, the nearest point (0.5,0), distance 0.2 < 0.3, so it is lit; a
            // point at (1.5,0) clamps to t 1, distance 0.5, and stays as it was.
            var t = segment.sqrMagnitude < 1e-6f ? 0f : Mathf.Clamp01(Vector2.Dot((Vector2)point.position - _lastSpreadPos, segment) / segment.sqrMagnitude);
            if (Vector2.Distance(point.position, _lastSpreadPos + segment * t) < 0.3f)
            {
                var sprite = point.GetComponent<SpriteRenderer>();
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
            }
        }
        _lastSpreadPos = finger;

        if (!IsEmptySaucePoints(_sauceOnSkewer.transform))
            return;

        SetForestGrillState(ForestSorterGrillState.NONE);
        Scene6();
        // The customer's collider is enabled, and giving allowed, only after the focus tween back
        // has completed.
        SetDefaultFocus().OnComplete(() =>
        {
            _customer.GetCustomerTransform().GetComponent<Collider2D>().enabled = true;
            SetForestGrillState(ForestSorterGrillState.STATE_GIVE_SKEWER);
        });
    }

    private void GiveSkewer()
    {
        SetForestGrillState(ForestSorterGrillState.NONE);
        _customer.GetCustomerTransform().GetComponent<Collider2D>().enabled = false;
        SetOrderSkewerBeforeCustomer(_skewer);
        AudioPlayer.Instance.Play("Zvyk zaleta");
        MoveObjectToPoint(_skewer.transform, _characterHand.transform.position, 6f).OnComplete(() =>
        {
            // Parented to the hand, so the skewer goes with the customer as it walks off.
            _skewer.transform.SetParent(_characterHand.transform);
            Scene5();
            HideFood();
            _fController.SetSuccessfulBarbecuesCount(_fController.GetSuccessfulBarbecueCount() + 1);
            _customer.SetCustomerState(ForestSorterCustomerState.STATE_CUSTOMER_RECEIVE_ORDER);
            // Recording the position here starts the watch in ForestGrillUpdate.
            _servedAt = _customer.GetCustomerTransform().position;
        });
    }

    /// <summary>Shows the order on the help sticker: the ordered pieces wait there, see-through, to be lit as they go on the skewer.</summary>
    private void ShowFood()
    {
        _helpSticker.GetComponent<UnityEngine.UI.Image>().DOFade(1f, 0.35f);
        // Cleared before refilling, so pieces of an earlier order are not kept.
        _helpSkewerIngredients.Clear();
        for (int i = 0; i < _food.childCount; i++)
        {
            Transform group = _food.GetChild(i);
            for (int j = 0; j < group.childCount; j++)
            {
                Transform piece = group.GetChild(j);
                if (!_customerOrder.Contains(piece.name))
                    continue;

                var sprite = piece.GetComponent<SpriteRenderer>();
                sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f);
                piece.gameObject.SetActive(true);
                _helpSkewerIngredients.Add(piece.gameObject);
            }
        }
    }
}
