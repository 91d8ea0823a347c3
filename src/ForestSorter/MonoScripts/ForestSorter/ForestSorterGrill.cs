using UnityEngine;
using System;
using DG.Tweening;

using System.Collections.Generic;
using System.Linq;
using Extensions;

/// <summary>
/// класс для работы с гриль-сценой.
/// </summary>
public partial class ForestSorterGrill : BaseSceneController
{
    #region Fields
    /// <summary>
    /// объект клиента, для заказа блюда
    /// </summary>
    private ForestSorterCustomer _customer;
    /// <summary>
    /// состояние гриль-автомата
    /// </summary>
    private ForestSorterGrillState _grillState;
    /// <summary>
    /// задник всех ингредиентов на палочке
    /// </summary>
    private GameObject _skewerPool;
    /// <summary>
    /// палочка
    /// </summary>
    private GameObject _skewer;
    /// <summary>
    /// крышка гриля
    /// </summary>
    private GameObject _grillCap;
    /// <summary>
    /// дым на палочке в конце
    /// </summary>
    private GameObject _smokeOnSkewer;
    /// <summary>
    /// дым на протяжении всех сцен шашлыка
    /// </summary>
    private GameObject _mainSmoke;
    /// <summary>
    /// пул всех соусов
    /// </summary>
    private GameObject _saucesPool;
    /// <summary>
    /// руки покупателя
    /// </summary>
    private GameObject _characterHand;
    /// <summary>
    /// нейтральный сосуд, не активный
    /// </summary>
    private GameObject _draggableObject;
    /// <summary>
    /// для того чтобы убрать за собой без лажи в копир-пасте, так как на момент написания, нет доки к DoTween
    /// </summary>
    private GameObject _temp;
    /// <summary>
    /// ингредиент для филтра, не активный
    /// </summary>
    private GameObject _sauceOnSkewer;
    /// <summary>
    /// объект подсветки для ингредиента при клике
    /// </summary>
    private GameObject skewerIlluminator;
    /// <summary>
    /// указывающий стикер внизу экрана
    /// </summary>
    private GameObject _helpSticker;
    /// <summary>
    /// аниматор крышки гриля
    /// </summary>
    private Animator _capAnimator;
    /// <summary>
    /// точка у выбора ингредиентов
    /// </summary>
    private Transform _selectionIngredientsPoint;
    /// <summary>
    /// точка у гриля для жарки мяса
    /// </summary>
    private Transform _grillRoastPoint;
    /// <summary>
    /// точки для готовки
    /// </summary>
    private Transform _cookingPoints;
    /// <summary>
    /// объект с едой для стикера внизу экрана
    /// </summary>
    private Transform _food;
    /// <summary>
    /// время после которого начнется обжарка шашлыка на гриле
    /// </summary>
    private float _startRoastTime;
    /// <summary>
    /// последнее время, когда игрок был активен
    /// </summary>
    private float _lastActivityTime;
    /// <summary>
    /// кликнули ли на ингредиент
    /// </summary>
    private bool _isIngredientInOrder;
    /// <summary>
    /// в данный момент ингредиент летит к шашлыку
    /// </summary>
    private bool _foodGoingToSkewer;
    /// <summary>
    /// список ингредиентов в заказе
    /// </summary>
    private List<String> _customerOrder = new List<String>();
    /// <summary>
    /// ингредиенты, которые уже лежат на шашлыке
    /// </summary>
    private List<string> _ingredientsOnSkewer = new List<string>();
    /// <summary>
    /// точки ингредиентов на шашлыке
    /// </summary>
    private List<GameObject> _availableSkewerPoints = new List<GameObject>();
    /// <summary>
    /// все ингредиенты на гриле
    /// </summary>
    private List<GameObject> _allingredients = new List<GameObject>();
    /// <summary>
    /// ингредиенты которые лежат на мини шашлыке внизу
    /// </summary>
    private List<GameObject> _helpSkewerIngredients = new List<GameObject>();
    /// <summary>
    /// помощь отображается ли сейчас
    /// </summary>
    private bool _helpIsDisplayed;
    /// <summary>
    /// скорость обжаривания шашлыка на гриле
    /// </summary>
    private float _roastSpeed = 4f;
    /// <summary>
    /// время без действий игрока, после которого включится обучение
    /// </summary>
    private int _deltaActiveTime = 7;
    /// <summary>
    /// позиция курсора в прошлом кадре
    /// </summary>
    private Vector2 _prevMousePos;
    /// <summary>
    /// позиция курсора в нынешнем кадре
    /// </summary>
    private Vector2 _currentMousePos;
    /// <summary>
    /// позиция курсора на клике для размазывания соуса
    /// </summary>
    private Vector2 _lastSpreadPos;
    /// <summary>
    /// контроллер миньон-игры forestSorter
    /// </summary>
    private ForestSorterController _fController;
    /// <summary>
    /// класс для помощи при разьяснении игры
    /// </summary>
    private OBTAVEL_Tutorials.FingerTutorial _finger;
    /// <summary>
    /// стэк удаляемых твинов
    /// </summary>
    private Stack<Tween> _destroyableTweens = new Stack<Tween>();
    #endregion Fields

    #region Methods

    #region Constructor
    /// <summary>
    /// конструктор гриль-автомата
    /// </summary>
    /// <param name="customer">объект гостя</param>
    /// <param name="points">объект с точками для готовки</param>
    /// <param name="grill">объект с гриль-аппаратом</param>
    /// <param name="sticker">объект из внижнего стикера</param>
    /// <param name="fController">объект контроллера</param>
    public ForestSorterGrill(ForestSorterCustomer customer, Transform points, Transform grill, Transform sticker,
        ForestSorterController fController)
    {
        _fController = fController;
        _saucesPool = grill.Find("ingredients/sauces").gameObject;
        _food = sticker.Find("Barbecue");
        _helpSticker = sticker.gameObject;
        _grillCap = grill.Find("grillcap").gameObject;
        _mainSmoke = grill.Find("main_smoke").gameObject;
        _capAnimator = _grillCap.GetComponent<Animator>();
        _customer = customer;
        _cookingPoints = points;
        _customerOrder = _customer.GetOrder();
        _characterHand = _customer.GetCustomerTransform().Find("character/Telo/Ruka_1/stuff_ctrlr").gameObject;
        _selectionIngredientsPoint = _cookingPoints.Find("select_ingredient_point");
        _grillRoastPoint = _cookingPoints.transform.Find("grillpoint");
        _skewerPool = grill.Find("skewer/skewerpool").gameObject;
        skewerIlluminator = grill.Find("skewer/illuminate").gameObject;
        // The idle timer starts at construction, so help timing counts from scene creation.
        _lastActivityTime = Time.time;

        // Every child of "ingredients" is collected here, including the sauces object, which later
        // loops skip by name.
        var grillIngredients = grill.Find("ingredients").transform;
        for (int i = 0; i < grillIngredients.childCount; i++)
        {
            _allingredients.Add(grillIngredients.GetChild(i).gameObject);
        }
    }
    #endregion Constructor

    /// <summary>
    /// метод проверки пустых точек сосуда с соусом
    /// </summary>
    /// <param name="sauce">сосуд с точками для соуса</param>
    /// <returns>флаг указывающий пуста ли точка или нет</returns>
    private bool IsEmptySaucePoints(Transform sauce)
    {
        var countofvisiblepoints = 0;
        // This returns true only when every child point has alpha exactly 1; a partly faded point
        // counts as not done. With no children it returns true.
        for (var i = 0; i < sauce.transform.childCount; i++)
        {
            if (sauce.transform.GetChild(i).GetComponent<SpriteRenderer>().color.a == 1)
                countofvisiblepoints++;
        }
        if (countofvisiblepoints == sauce.transform.childCount)
            return true;
        return false;
    }

    /// <summary>
    ///  Двигает объект к точке по оси Х
    /// </summary>
    /// <param name="transformObject">объект для перемещения</param>
    /// <param name="point">требуемая точка перемещения</param>
    /// <param name="speed">скорость перемещения</param>
    /// <returns>твин движения</returns>
    private Tween MoveObjectToPointX(Transform transformObject, Vector3 point, float speed)
    {
        
        // The duration is distance over speed, so the motion keeps a constant pace. A distance of
        // 3 at speed 6 takes 0.5 s, and speed must be positive.
        var distance = Mathf.Abs(transformObject.position.x - point.x);
        var delta = distance / speed;
        return transformObject.DOMoveX(point.x, delta);
    }
    /// <summary>
    ///  передвигает объект к точке
    /// </summary>
    /// <param name="transformObject">объект для передвижения</param>
    /// <param name="point">точка для передвижения</param>
    /// <param name="speed">скорость передвижения</param>
    /// <returns>твин движения</returns>
    private Tween MoveObjectToPoint(Transform transformObject, Vector3 point, float speed)
    {
        
        // Same pace rule as the X-only move, but using the full 3D distance.
        var distance = Vector3.Distance(transformObject.position, point);
        var delta = distance / speed;
        return transformObject.DOMove(point, delta);
    }

    /// <summary>
    ///  двигает камеру к точке, фокусируя на выбор соусов
    /// </summary>
    /// <returns></returns>
    private Sequence FocusOnSpreadPlace()
    {
        var seq = DOTween.Sequence();
        // The move and the zoom run in parallel over 1.5 s. Z stays at -10 so the camera stays in
        // front of the sprites.
        seq.Append(Camera.main.transform.DOMove(new Vector3(-1.24f, -2.7f, -10f), 1.5f));
        seq.Join(Camera.main.DOOrthoSize(1.45f, 1.5f));
        return seq;
    }
    /// <summary>
    /// двигает камеру к точке, фокусируя на выбор ингредиентов
    /// </summary>
    /// <returns></returns>
    private Sequence FocusOnSelectPlace()
    {
        var seq = DOTween.Sequence();
        seq.Append(Camera.main.transform.DOMove(new Vector3(-1.38f, -2.2f, -10f), 1.5f));
        seq.Join(Camera.main.DOOrthoSize(2.53f, 1.5f));
        return seq;
    }
    /// <summary>
    /// возвращает камеру на изначальное положение
    /// </summary>
    /// <returns></returns>
    private Sequence SetDefaultFocus()
    {
        var seq = DOTween.Sequence();
        // Position (0, 0) with orthographic size 5 is the camera's home view that the other focus
        // sequences leave.
        seq.Append(Camera.main.transform.DOMove(new Vector3(0f, 0f, -10f), 1.5f));
        seq.Join(Camera.main.DOOrthoSize(5f, 1.5f));
        return seq;
    }
    /// <summary>
    /// контроллер ингредиентов которые кликнули, отслеживает что кликнули и делает то что нужно.
    /// </summary>
    /// <param name="colliderTouched">триггер который задели</param>
    private void IngredientsSelectionController(Collider2D colliderTouched)
    {
        // A null collider means nothing was hit, and the click is ignored.
        if (colliderTouched)
        {
            // Names are matched by substring against order entries, so a collider name that is
            // part of an entry counts as ordered.
            if (IsTouchedComponentInOrder(colliderTouched.name) /*- должен сработать для тех ингредиентов что в заказе*/)
            {
                if (!_foodGoingToSkewer)
                {
                    HelperController.Hide();
                    AudioPlayer.Instance.Play("Zvyk zaleta");
                    if (_finger != null && _finger.IsPlaying)
                    {
                        _finger.Hide();
                    }
                    // FindIndex cannot return -1 here, because the same substring test has just
                    // passed.
                    GetNecessaryIngredient(colliderTouched.gameObject, _customerOrder.FindIndex(order => order.Contains(colliderTouched.name)));
                }
            }
            else if (!IsTouchedComponentInOrder(colliderTouched.name) & IsTouchedComponentOnSkewer(colliderTouched.name))
            {
                if (GetRandomPlaying( 1, 4))
                {
                    var phrases = new[] {"hp-73","hp-47"};
                    AudioPlayer.Instance.Stop();
                    AudioPlayer.Instance.Play(GetRandomPhrase(phrases));
                }
            }
            else
            {
                if(GetRandomPlaying(1, 4))
                {
                    var phrases = new[] {"hp-72", "hp-47", "hp-48", "hp-49" };
                    AudioPlayer.Instance.Stop();
                    AudioPlayer.Instance.Play(GetRandomPhrase(phrases));
                }
            }
        }
    }

    /// <summary>
    /// метод для получения ингредиента на ручном шашлыке
    /// </summary>
    /// <param name="caughtIngredient">кликнутый ингредиент</param>
    /// <returns>ингредиент на ручном шашлыке, который был на момент клика</returns>
    private GameObject GetIngredientOnHelpSkewer(GameObject caughtIngredient)
    {
        // This takes the first matching mini-skewer piece that is not fully opaque, so repeated
        // picks of the same ingredient fill the next slot. It throws if every match is already
        // shown.
        return _helpSkewerIngredients.First(ingred => ingred.name.Contains(caughtIngredient.name) && ingred.GetComponent<SpriteRenderer>().color.a != 1);
    }

    /// <summary>
    /// метод для того чтобы получить первый ингредиент находится в заказе
    /// </summary>
    /// <returns></returns>
    private GameObject FindFirstOrderIngredient()
    {
        // Index 1 is read, so the order must hold at least two entries. The first character of
        // that entry is dropped before it is matched against ingredient names, and First throws if
        // nothing matches.
        string rightIngred = _customerOrder[1];
        var ingredientToHelp = _allingredients.First(ingred => ingred.name.Contains(rightIngred.Remove(0, 1)));
        return ingredientToHelp;
    }

    /// <summary>
    /// определяет является ли название ингредиента в заказе покупателя
    /// </summary>
    /// <param name="touchedObjectName">объект с коллайдером</param>
    /// <returns>флаг указывающий если ингредиент в заказе, он правильный</returns>
    private bool IsTouchedComponentInOrder(string touchedObjectName)
    {
        foreach (var order in _customerOrder)
        {
            if (order.Contains(touchedObjectName))
                return true;
        }
        return false;
    }

    /// <summary>
    /// определяет лежит ли ингредиент уже на шашлыке
    /// </summary>
    /// <param name="touchedObjectName">объект с коллайдером</param>
    /// <returns>флаг указывающий лежит ли ингредиент уже на шашлыке</returns>
    private bool IsTouchedComponentOnSkewer(string touchedObjectName)
    {
        foreach (var ingredient in _ingredientsOnSkewer)
        {
            if (ingredient.Contains(touchedObjectName))
                return true;
        }
        return false;
    }

    /// <summary>
    /// метод для выбора нужного ингредиента и его перемещения к шашлыку
    /// </summary>
    /// <param name="caughtIngredient">кликнутый объект для перемещения</param>
    /// <param name="orderCount">индекс ингредиента в заказе</param>
    private void GetNecessaryIngredient(GameObject caughtIngredient, int orderCount)
    {
        HelperController.Hide();
        _lastActivityTime = Time.time;
        _helpIsDisplayed = false;
        // This flag makes further clicks on order ingredients be ignored until the flight tween
        // below completes.
        _foodGoingToSkewer = true;
        var ingredientsPool = caughtIngredient.transform.Find(caughtIngredient.name + "pool").gameObject;
        var currentIngredient = ingredientsPool.transform.GetChild(0).gameObject;
        var _helpingSkewerPoint = _skewer.transform.Find("skewerpoint").transform.position;
        currentIngredient.SetActive(true);
        float movingSpeed = 4.5f;
        // The duration is measured to the first free point before any point is removed, and it is
        // used for both kinds. At a distance of 9 and speed 4.5 the flight takes 2 s.
        float distanceTo = Vector3.Distance(currentIngredient.transform.position, _availableSkewerPoints[0].transform.position);
        // The name is read from the grandchild before the ingredient is reparented to the skewer.
        // Later raw/fried switching and sort order choices look it up in this list by exact name.
        _ingredientsOnSkewer.Add(caughtIngredient.transform.GetChild(0).GetChild(0).name);
        // Remove drops the first entry equal to the one at orderCount. It runs before the check
        // below, so the check sees only what is still left to pick.
        _customerOrder.Remove(_customerOrder[orderCount]);
        // If no more of this ingredient is left in the order, its collider is switched off for 1.5
        // s so a quick second click cannot start another pick.
        if (!IsTouchedComponentInOrder(caughtIngredient.name))
        {
            caughtIngredient.GetComponent<Collider2D>().enabled = false;
            DOVirtual.DelayedCall(1.5f, () =>
                {
                    caughtIngredient.GetComponent<Collider2D>().enabled = true;
                });
        }
        currentIngredient.transform.SetParent(_skewer.transform);
        if (_customerOrder.Count > 1 && GetRandomPlaying(1, 3))
        {
            var phrase = new[] { "hp-44", "hp-45", "hp-23", "hp-52" };
            AudioPlayer.Instance.Play(GetRandomPhrase(phrase));
        }
        // A name containing "1" takes one skewer point and wins over "2" if both appear.
        if (currentIngredient.name.Contains("1"))
        {
            var path = new Vector3[] { _helpingSkewerPoint, _availableSkewerPoints[0].transform.position };
            _availableSkewerPoints.Remove(_availableSkewerPoints[0]);
            currentIngredient.transform.DOPath(path, distanceTo / movingSpeed, PathType.Linear, PathMode.Sidescroller2D)
                .SetEase(Ease.Linear)
                .OnStart(() =>
                {
                    // A sorting order of 200 draws the flying ingredient above the scene. On
                    // arrival it drops to just above the skewer sprite.
                    SetOrder(currentIngredient.transform, 200);
                })
                .OnComplete(() =>
                {
                    _foodGoingToSkewer = false;
                    SetOrder(currentIngredient.transform, _skewer.GetComponent<SpriteRenderer>().sortingOrder + 1);
                    ShowIngredient(GetIngredientOnHelpSkewer(caughtIngredient));
                    // The order counts as finished once fewer than two entries remain, not when it
                    // is empty.
                    if (_customerOrder.Count < 2)
                    {
                        // hp-126 starts after the delay returned by playing hp-99.
                        DOVirtual.DelayedCall(AudioPlayer.Instance.Play("hp-99"), () =>
                        {
                            AudioPlayer.Instance.Play("hp-126");
                        });
                        SetDefaultFocus().OnComplete(() =>
                        {
                            HelperController.Hide();
                            _lastActivityTime = Time.time;
                            _helpIsDisplayed = false;
                            _capAnimator.Play("Grill_open");
                            _mainSmoke.SetActive(true);
                            float delay = _capAnimator.GetCurrentClipLength("Grill_open");
                            AudioPlayer.Instance.Play("dyxovka", 0f, 0.5f);
                            AudioPlayer.Instance.Play("par v dyxovke", 0f, 0.3f, true);

                            // The grill cap colliders and the next state are enabled only after
                            // the open animation's length, so the skewer cannot be moved onto the
                            // grill mid-animation.
                            DOVirtual.DelayedCall(delay, () =>
                            {
                                SetCollidersEnableState(_grillCap, true);
                                SetForestGrillState(ForestSorterGrillState.STATE_SKEWER_TO_GRILL);
                                _lastActivityTime = Time.time;
                            });

                            // _allingredients also holds the sauces object, so it is skipped here.
                            // Only the ingredient pickers are disabled once the order is complete.
                            foreach (var ingred in _allingredients)
                            {
                                if (!ingred.name.Contains("sauces"))
                                {
                                    ingred.GetComponent<PolygonCollider2D>().enabled = false;
                                }
                            }
                        });
                    }
                });
        }
        else if (currentIngredient.name.Contains("2"))
        {
            // A two-point ingredient lands halfway between the next two free points. For points at
            // x = 0 and x = 0.4 it lands at x = 0.2, and both points are used up.
            Vector3 oldpoint = _availableSkewerPoints[0].transform.position;
            var newpoint = oldpoint + ((_availableSkewerPoints[1].transform.position - oldpoint) / 2);
            _availableSkewerPoints.RemoveRange(0, 2);
            var path = new Vector3[] { _helpingSkewerPoint, newpoint };
            currentIngredient.transform.DOPath(path, distanceTo / movingSpeed, PathType.Linear, PathMode.Sidescroller2D)
                .SetEase(Ease.Linear)
                .OnStart(() =>
                {
                    SetOrder(currentIngredient.transform, 200);
                })
                .OnComplete(() =>
                {
                    _foodGoingToSkewer = false;
                    SetOrder(currentIngredient.transform, _skewer.GetComponent<SpriteRenderer>().sortingOrder + 1);
                    ShowIngredient(GetIngredientOnHelpSkewer(caughtIngredient));
                    if (_customerOrder.Count < 2)
                    {
                        AudioPlayer.Instance.Play("hp-99");

                        SetDefaultFocus().OnComplete(() =>
                        {
                            HelperController.Hide();
                            _lastActivityTime = Time.time;
                            _helpIsDisplayed = false;
                            _capAnimator.Play("Grill_open");
                            // The steam loop starts only after the delay returned by the lid
                            // sound, and the tween is kept in _destroyableTweens.
                            _destroyableTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.Play("dyxovka", 0f,1f), () =>
                            {
                                AudioPlayer.Instance.Play("par v dyxovke", 0f, 0.5f, true);
                            }));
                            _mainSmoke.SetActive(true);
                            float delay = _capAnimator.GetCurrentClipLength("Grill_open");

                            DOVirtual.DelayedCall(delay, () =>
                            {
                                SetCollidersEnableState(_grillCap, true);
                                SetForestGrillState(ForestSorterGrillState.STATE_SKEWER_TO_GRILL);
                                _lastActivityTime = Time.time;
                            });

                            foreach (var ingred in _allingredients)
                            {
                                if (!ingred.name.Contains("sauces"))
                                {
                                    ingred.GetComponent<PolygonCollider2D>().enabled = false;
                                }
                            }
                        });
                    }
                });
        }
            
    }

    /// <summary>
    /// метод для плавного отображения ингредиента
    /// </summary>
    /// <param name="ingredient">ингредиент для отображения</param>
    private void ShowIngredient(GameObject ingredient)
    {
        ingredient.GetComponent<SpriteRenderer>().DOFade(1f, 0.35f);
    }
    /// <summary>
    /// устанавливает состояние коллайдера рекурсивно в детях
    /// </summary>
    /// <param name="parent">объект родитель</param>
    /// <param name="enabledState">состояние коллайдера</param>
    private void SetCollidersEnableState(GameObject parent, bool enabledState)
    {
        if (parent.GetComponent<Collider2D>() != null)
            parent.GetComponent<Collider2D>().enabled = enabledState;
        for (var i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).GetComponent<Collider2D>() != null)
                SetCollidersEnableState(parent.transform.GetChild(i).gameObject, enabledState);
            
        }
    }

    /// <summary>
    /// возвращает смещения курсора мышки 
    /// </summary>
    /// <returns></returns>
    private Vector2 GetCurrentMouseDeltaWorld()
    {
        // Both screen points go through the current camera, so the delta is in world units and
        // shrinks as the camera zooms in.
        return Camera.main.ScreenToWorldPoint(_currentMousePos) - Camera.main.ScreenToWorldPoint(_prevMousePos);
    }

    /// <summary>
    /// возвращает текущее состояние класса
    /// </summary>
    /// <returns>состояние</returns>
    public ForestSorterGrillState GetForestGrillState()
    {
        return _grillState;
    }

    /// <summary>
    /// Устанавливает состояние гриля
    /// </summary>
    /// <param name="stateValue">Состояние</param>
    public void SetForestGrillState(ForestSorterGrillState stateValue)
    {
        _grillState = stateValue;
    }
    /// <summary>
    /// Поднимает сету спрайта
    /// </summary>
    /// <param name="objectTransform">объект спрайта</param>
    /// <param name="raiseDelta">сколько поднять</param>
    private void RaiseOrder(Transform objectTransform, int raiseDelta)
    {
        var currentspriterenderer = objectTransform.GetComponent<SpriteRenderer>();
        if (currentspriterenderer != null)
        {
            currentspriterenderer.sortingOrder += raiseDelta;
        }
        for (int i = 0; i < objectTransform.childCount; i++)
        {
            // This adds the same delta to every sprite in the hierarchy, keeping their relative
            // layering.
            RaiseOrder(objectTransform.GetChild(i), raiseDelta);
        }
    }
    /// <summary>
    /// Устанавливает значение сету спрайта
    /// </summary>
    /// <param name="objectTransform">объект спрайта</param>
    /// <param name="ordercount">значение</param>
    private void SetOrder(Transform objectTransform, int ordercount)
    {
        var currentspriterenderer = objectTransform.GetComponent<SpriteRenderer>();
        if (currentspriterenderer != null)
        {
            currentspriterenderer.sortingOrder = ordercount;
        }
        // The recursion only descends into children that have their own Collider2D, so a collider
        // under a child without one is never reached.
        for (int i = 0; i < objectTransform.childCount; i++)
        {
            SetOrder(objectTransform.GetChild(i), ordercount);
        }
    }
    /// <summary>
    /// Устанавливает сеты для шашлыка, чтобы в конце он пролетел за клиента
    /// </summary>
    /// <param name="currentskewer">объект шашлыка</param>
    private void SetOrderSkewerAfterCustomer(GameObject currentskewer)
    {
        var skewer = currentskewer;
        // Orders are set relative to the customer's hand sprite. For a hand at 50 the skewer gets
        // 47, picked ingredients 48 and the rest 49, all below the hand.
        var startorder = _customer.GetCustomerTransform().Find("character/Telo/Ruka_1/a_0012").GetComponent<SpriteRenderer>().sortingOrder;
        skewer.GetComponent<SpriteRenderer>().sortingOrder = startorder - 3;
        for (var i = 0; i < skewer.transform.childCount; i++)
        {
            var currentingredient = skewer.transform.GetChild(i);
            if (_ingredientsOnSkewer.Contains(currentingredient.name))
            {
                SetOrder(currentingredient, startorder - 2);
            }
            else
            {
                SetOrder(currentingredient, startorder - 1);
            }
        }
    }
    /// <summary>
    /// Устанавливает сеты шашлыка, чтобы он был позади покупателя
    /// </summary>
    /// <param name="currentskewer">объект шашлыка</param>
    private void SetOrderSkewerBeforeCustomer(GameObject currentskewer)
    {
        var skewer = currentskewer;
        var startorder = _customer.GetCustomerTransform().Find("character/Telo/Ruka_1/a_0012").GetComponent<SpriteRenderer>().sortingOrder;
        // Fixed orders from 120 to 122 put the skewer in front of the customer. Ingredients on the
        // skewer sit one below the other children.
        skewer.GetComponent<SpriteRenderer>().sortingOrder = 120;
        for (var i = 0; i < skewer.transform.childCount; i++)
        {
            var currentingredient = skewer.transform.GetChild(i);
            if (_ingredientsOnSkewer.Contains(currentingredient.name))
            {
                SetOrder(currentingredient, 121);
            }
            else
            {
                SetOrder(currentingredient, 122);
            }
        }
    }
    /// <summary>
    /// убирает шашлык с зоны готовки
    /// </summary>
    private void ClearSkewer()
    {
        _skewer.transform.localScale = new Vector3(_skewer.transform.localScale.x * -1, _skewer.transform.localScale.y, _skewer.transform.localScale.z);
        _skewer.transform.SetParent(_skewerPool.transform);
        _skewer.transform.localScale = new Vector3(1, 1, 1);
        _skewer.transform.localPosition = Vector3.zero;
        _skewer.transform.rotation = Quaternion.identity;
        // This restores the skewer's starting sort order and leaves only the pool collider active,
        // so a new skewer is taken from the pool.
        _skewer.GetComponent<SpriteRenderer>().sortingOrder = 109;
        _skewer.GetComponent<PolygonCollider2D>().enabled = false;
        var temp = new List<GameObject>();
        _skewerPool.GetComponent<PolygonCollider2D>().enabled = true;
        // Children are copied to a list first because reparenting them inside the loop would shift
        // the child indices.
        for (int i = 0; i < _skewer.transform.childCount; i++)
        {
            temp.Add(_skewer.transform.GetChild(i).gameObject);
        }
        foreach (var ingred in temp)
        {
            foreach (var pool in _allingredients)
            {
                // Ingredients go back to their pool raw and hidden. Sauce pieces stay on the
                // skewer but are made transparent, with colliders off, ready for the next order.
                if (ingred.name.Contains(pool.name))
                {
                    ChangeRawToFried(ingred, false);
                    ingred.transform.SetParent(pool.transform.GetChild(0).transform);
                    ingred.transform.localPosition = Vector3.zero;
                    ingred.SetActive(false);
                }
                else if (ingred.name.Contains("mayo") || ingred.name.Contains("mustard") || ingred.name.Contains("ketchup"))
                {
                    SetCollidersEnableState(ingred, false);
                    for (int i = 0; i < ingred.transform.childCount; i++)
                    {
                        var sauceshader = ingred.transform.GetChild(i).GetComponent<SpriteRenderer>();
                        sauceshader.color = new Color(sauceshader.color.r, sauceshader.color.g, sauceshader.color.b, 0f);
                        sauceshader.sortingOrder = 112;
                    }
                }
            }
        }
    }
    /// <summary>
    /// прячет ингредиенты в нижнем правом углу экрана
    /// </summary>
    public void HideFood()
    {
        // The sticker background fades at once. Active food pieces wait 1 s, fade over 0.35 s,
        // then are deactivated.
        _helpSticker.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.35f);

        for (int i = 0; i < _food.childCount; i++)
        {
            var currentTypeIngredient = _food.GetChild(i);
            if (currentTypeIngredient.name.Contains("skewer"))
            {
                DOVirtual.DelayedCall(1f, () =>
                {
                    currentTypeIngredient.GetComponent<SpriteRenderer>().DOFade(0f, 0.35f).OnComplete(() =>
                        {
                            currentTypeIngredient.gameObject.SetActive(false);
                        });
                });
            }
            for (int j = 0; j < currentTypeIngredient.childCount; j++)
            {
                var currentIngredient = currentTypeIngredient.GetChild(j);
                // Only active pieces are faded, so pieces that were never shown stay as they are.
                if (currentIngredient.gameObject.activeSelf)
                {
                    var currentIngredientSprite = currentIngredient.GetComponent<SpriteRenderer>();
                    DOVirtual.DelayedCall(1f, () =>
                    {
                        currentIngredientSprite.DOFade(0f, 0.35f).OnComplete(() =>
                          {
                              currentIngredient.gameObject.SetActive(false);
                          });
                    });
                }
            }
        }
    }

    /// <summary>
    /// метод для изменения сырого ингредиента на жареный
    /// </summary>
    /// <param name="ingredient">описатель типа ингредиента</param>
    /// <param name="changeToFried">перезаписывает ли на жареный</param>
    private void ChangeRawToFried(GameObject ingredient, bool changeToFried)
    {
        
        // Only ingredients recorded on the skewer are switched. Each must have children whose
        // names contain "raw" and "fried", or First throws.
        if (_ingredientsOnSkewer.Contains(ingredient.name))
        {
            //найдем в гамыне ингредиенты сырого и жареного и будем управлять ими
            var temp = new List<GameObject>();
            for (int i = 0; i < ingredient.transform.childCount; i++)
            {
                temp.Add(ingredient.transform.GetChild(i).gameObject);
            }
            var raw = temp.First(child => child.name.Contains("raw"));
            var fried = temp.First(child => child.name.Contains("fried"));

            if (changeToFried)//включает только жареный
            {
                fried.SetActive(true);
                raw.SetActive(false);
            }
            else//включает только сырой
            {
                fried.SetActive(false);
                raw.SetActive(true);
            }
        }
        
    }

    /// <summary>
    /// метод для выбора случайного значения 
    /// </summary>
    /// <param name="min">минмиаль</param>
    /// <param name="max">максмиаль</param>
    /// <returns>флаг удовлетворяет ли число минимуму</returns>
    private bool GetRandomPlaying(int min, int max)
    {
        // Random.Range on ints excludes max. So (1, 4) yields 1 to 3 and returns true one time in
        // three, and (1, 3) returns true half the time.
        var rand = UnityEngine.Random.Range(min, max);
        if (rand == min)
            return true;
        return false;
    }
    /// <summary>
    /// метод для выбора случайной фразы
    /// </summary>
    /// <param name="phrasesNumbers">список фраз</param>
    /// <returns>фраза</returns>
    private string GetRandomPhrase(string[] phrasesNumbers)
    {
        // The upper bound is excluded, so every phrase can be chosen. An empty array throws.
        var phrasesCount = UnityEngine.Random.Range(0, phrasesNumbers.Length);
        return phrasesNumbers[phrasesCount];
    }
    /// <summary>
    /// девятая сцена
    /// </summary>
    private void Scene9()
    {
        _skewer.transform.SetParent(null);
        _skewer.GetComponent<PolygonCollider2D>().enabled = true;
        var skewerIngredient = _food.Find("skewer").gameObject;
        _customer.HideFood();
        _customer.HideCloud();
        ShowFood();
        ShowIngredient(skewerIngredient);
        FocusOnSelectPlace().OnComplete(() =>
        {
            ShowFood();
            _helpSticker.GetComponent<RectTransform>().DOAnchorPos(new Vector3(0, -20, 0), 0.5f);
        });
        AudioPlayer.Instance.Stop();
        // Ingredient colliders and the selection state are switched on only after hp-98's delay.
        // The tween is kept in _destroyableTweens.
        _destroyableTweens.Push(DOVirtual.DelayedCall((AudioPlayer.Instance.Play("hp-98")), () =>
                                        {
                                            SetForestGrillState(ForestSorterGrillState.STATE_INGREDIENTS_SELECTION);
                                            foreach (var ingredient in _allingredients)
                                            {
                                                if (ingredient.GetComponent<PolygonCollider2D>())
                                                    ingredient.GetComponent<PolygonCollider2D>().enabled = true;
                                            }
                                        }));
    }
    /// <summary>
    /// восьмая сцена
    /// </summary>
    private void Scene8()
    {
        var indicatorarrow = _grillCap.transform.Find("grillcapclosed/indicatorarrow").gameObject;
        var arrowRotation = indicatorarrow.transform.rotation;
        var littlesmoke = _grillCap.transform.Find("grillcapclosed/littlesmoke").gameObject;
        // Both clip lengths are read up front and used as delays for the later lid animations.
        float closetime = _capAnimator.GetCurrentClipLength("Grill_close");
        float opentime = _capAnimator.GetCurrentClipLength("Grill_open");
        // Looping is turned off so the particles can die out. After 2 s the object is hidden and
        // looping is restored for its next activation.
        _mainSmoke.GetComponent<ParticleSystem>().loop = false;
        _destroyableTweens.Push(DOVirtual.DelayedCall(2f, () =>
                                {
                                    _mainSmoke.SetActive(false);
                                    _mainSmoke.GetComponent<ParticleSystem>().loop = true;
                                }));
        _capAnimator.Play("Grill_close");
        SetCollidersEnableState(_grillCap, false);
        _destroyableTweens.Push(DOVirtual.DelayedCall(closetime, () =>
        {
            AudioPlayer.Instance.Stop("par v dyxovke");
            AudioPlayer.Instance.Play("par v dyxovke", 0f, 0.1f, true);
            for (int i = 0; i < _skewer.transform.childCount; i++)
            {
                ChangeRawToFried(_skewer.transform.GetChild(i).gameObject, true);
            }
            var seq = DOTween.Sequence();
            // The roast wait (_roastSpeed, 4 s) runs alongside the 4 s arrow turn. Changing either
            // one alone puts the arrow out of step with the lid opening.
            seq.Append(DOVirtual.DelayedCall(_roastSpeed, () =>
            {
                DOVirtual.DelayedCall(0.5f, () =>
                {
                    _smokeOnSkewer.SetActive(true);
                });
                DOVirtual.DelayedCall(8f, () =>
                {
                    _smokeOnSkewer.GetComponent<ParticleSystem>().loop = false;
                });
                AudioPlayer.Instance.Stop("par v dyxovke");
                AudioPlayer.Instance.Play("microwave");
                _capAnimator.Play("Grill_open");
                AudioPlayer.Instance.Play("dyxovka", 0f, 0.5f);
                AudioPlayer.Instance.Play("par v dyxovke", 0f, 0.3f, true);
                _mainSmoke.SetActive(true);
                _destroyableTweens.Push(DOVirtual.DelayedCall(opentime, () =>
                                {
                                    // The roasted skewer moves back at speed 6, is unparented from
                                    // the grill, and becomes draggable again before the sauce
                                    // prompts.
                                    MoveObjectToPoint(_skewer.transform, _selectionIngredientsPoint.position, 6f).OnComplete(() =>
                                    {
                                        _capAnimator.Play("Grill_close");
                                        _destroyableTweens.Push(DOVirtual.DelayedCall(closetime, () =>
                                                        {
                                                            AudioPlayer.Instance.Stop("par v dyxovke");
                                                        }));
                                        _mainSmoke.GetComponent<ParticleSystem>().loop = false;
                                        DOVirtual.DelayedCall(2f, () =>
                                        {
                                            _mainSmoke.SetActive(false);
                                            _mainSmoke.GetComponent<ParticleSystem>().loop = true;
                                        });
                                        _skewer.transform.SetParent(null);
                                        _skewer.GetComponent<PolygonCollider2D>().enabled = true;
                                        AudioPlayer.Instance.Stop();
                                        // The sauces get colliders and the state changes only
                                        // after both hp-100 and hp-101 have played through their
                                        // returned delays.
                                        _destroyableTweens.Push(DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-100"), () =>
                                        {
                                            DOVirtual.DelayedCall(AudioPlayer.Instance.PlaySpeech("hp-101"), () =>
                                            {
                                                SetCollidersEnableState(_saucesPool, true);
                                                // This sets the last activity time 3 s ahead, adding
                                                // that time before idle help can show in the sauce
                                                // stage.
                                                _lastActivityTime = Time.time + 3f;
                                                _helpIsDisplayed = false;
                                                SetForestGrillState(ForestSorterGrillState.STATE_CHOOSE_SAUCE);
                                            });
                                        }));

                                    });
                                }));
            }))
            .Join(indicatorarrow.transform.DORotate(new Vector3(0, 0, -110), 4f, RotateMode.FastBeyond360).SetEase(Ease.Linear))
            .OnComplete(() => indicatorarrow.transform.DORotate(arrowRotation.eulerAngles, 1f, RotateMode.FastBeyond360))
            .Join(DOVirtual.DelayedCall(0.5f, () => { littlesmoke.SetActive(true); }))
            .Join(DOVirtual.DelayedCall(4f, () => { littlesmoke.SetActive(false); }));
        }));
    }

    /// <summary>
    /// седьмая сцена
    /// </summary>
    private void Scene7()
    {
        AudioPlayer.Instance.Stop();
        AudioPlayer.Instance.PlaySpeech("hp-102");
        // The finger drag hint is shown only while the first customer has not been served.
        if (!ForestSorterController.Instance.IsFirstCustomerServed())
        {
            var points = new Vector3[] { _skewer.transform.Find("helperPoint1").position, _skewer.transform.Find("helperPoint2").position };
            _finger = new OBTAVEL_Tutorials.FingerTutorial(new Drag(points, 1f, PathType.Linear, PathMode.Full3D));
            _finger.FingerTransform.transform.localScale = Vector3.one * 0.3f;
            _finger.Play();
        }

        _helpIsDisplayed = false;
        SetForestGrillState(ForestSorterGrillState.STATE_SPREAD_SAUCE);
    }

    private static void Scene6()
    {
        AudioPlayer.Instance.PlaySpeech("hp-103");
    }

    /// <summary>
    /// пятая сцена
    /// </summary>
    private void Scene5()
    {
        SetOrderSkewerAfterCustomer(_skewer);

    }

    /// <summary>
    /// четвертая сцена
    /// </summary>
    private void Scene4()
    {
        // The skewer is cleared before the customer resets, so the next order starts from a skewer
        // back in its pool.
        ClearSkewer();
        _customer.SetCustomerState(ForestSorterCustomerState.STATE_RESET_CUSTOMER);

    }

    /// <summary>
    /// третья сцена
    /// </summary>
    private void Scene3()
    {
        SetOrderSkewerAfterCustomer(_skewer);

    }

    /// <summary>
    /// вторая сцена
    /// </summary>
    private void Scene2()
    {

        // The customer's collider is re-enabled before the reset so the customer can be clicked
        // again.
        ClearSkewer();
        _customer.GetCustomerTransform().GetComponent<Collider2D>().enabled = true;
        _customer.SetCustomerState(ForestSorterCustomerState.STATE_RESET_CUSTOMER);
    }

    #endregion Methods
}
