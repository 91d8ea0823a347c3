/*
 * Drives the level-selection scene. It builds one Location per level transform, each with a Star
 * per game type, from child objects found by name. It applies saved progress from DataController
 * and then keeps the stars and logos in sync through DataController's static events. Static
 * helpers map between Scenes values and location/game pairs, and give the next scene on a fixed
 * route through the five locations. Awake has to run LoadNames before LoadLevels, and it
 * subscribes to events only after its own progress changes. Each update turns the wheel, keeps the
 * cabins upright and sends a touch to a star, the ball or the jukebox, while _isInTransition
 * blocks further scene switches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OBTAVEL_Prototype;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class LevelSelectionController : BaseSceneController
{
    /// <summary>
    /// When this is set in the Inspector, Awake marks every game in all five locations as opened
    /// and finished before anything is loaded.
    /// </summary>
    [SerializeField]
    private bool _isOnDebug;
    #region components
    /// <summary>
    /// Root transforms of the five levels. Each one needs children named Logo (holding Logo_wb and
    /// Logo_color), Locker and Stars (holding FeedingStar, FinderStar and SorterStar), because
    /// GetLevelInfo looks them up by these names.
    /// </summary>
    [SerializeField]
    private Transform _circusLevel;
    [SerializeField]
    private Transform _fairLevel;
    [SerializeField]
    private Transform _forestLevel;
    [SerializeField]
    private Transform _cafeLevel;
    [SerializeField]
    private Transform _beachLevel;
    /// <summary>
    /// Rotated in SUpdate. Its direct child Cabins holds the cabins that are kept upright.
    /// </summary>
    [SerializeField]
    private Transform _wheel;
    [SerializeField]
    private Sprite _activeStarSprite;
    [SerializeField]
    private Sprite _inactiveStarSprite;
    #endregion

    /// <summary>
    /// Static, so it survives reloads of this scene, and the intro speech in Start plays only once
    /// per run of the app.
    /// </summary>
    private static bool _saidIntro = false;

    #region fields
    /// <summary>
    /// Set in Awake from the wheel's Cabins child. SUpdate iterates over its direct children.
    /// </summary>
    private Transform _cabinsParent;
    /// <summary>
    /// Child names passed to Transform.Find in GetLevelInfo. A missing child returns null, and the
    /// .gameObject or Find call that follows then throws.
    /// </summary>
    private string _starsName = "Stars";
    private string _feedingStarName = "FeedingStar";
    private string _finderStarName = "FinderStar";
    private string _sorterStarName = "SorterStar";
    private string _lockerName = "Locker";
    private string _logoName = "Logo";
    private string _logoWbName = "Logo_wb";
    private string _logoColorName = "Logo_color";
    #endregion

    #region locations_stars
    /// <summary>
    /// Filled by LoadLevels in the order beach, cafe, circus, fair, forest. All lookups walk it
    /// linearly.
    /// </summary>
    private List<Location> _locations;
    #endregion

    #region key_with_locator_name
    /// <summary>
    /// Maps each game type to the name of its star object under Stars. GetLevelInfo indexes it for
    /// every GameType value, so each value needs an entry or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<GameType, string> _nameByGameType;
    #endregion

    /// <summary>
    /// Star sprites for each location and game, chosen by GetSpriteByGame. The Active sprite shows
    /// while the star's game is open or finished, and the Unactive sprite shows otherwise.
    /// </summary>
    [SerializeField]
    private Sprite _cafeFeedingActive;
    [SerializeField]
    private Sprite _cafeFeedingUnactive;

    [SerializeField]
    private Sprite _cafeFinderActive;
    [SerializeField]
    private Sprite _cafeFinderUnactive;

    [SerializeField]
    private Sprite _cafeSorterActive;
    [SerializeField]
    private Sprite _cafeSorterUnactive;

    [SerializeField]
    private Sprite _forestFeedingActive;
    [SerializeField]
    private Sprite _forestFeedingUnactive;

    [SerializeField]
    private Sprite _forestFinderActive;
    [SerializeField]
    private Sprite _forestFinderUnactive;

    [SerializeField]
    private Sprite _forestSorterActive;
    [SerializeField]
    private Sprite _forestSorterUnactive;

    [SerializeField]
    private Sprite _fairFeedingActive;
    [SerializeField]
    private Sprite _fairFeedingUnactive;

    [SerializeField]
    private Sprite _fairFinderActive;
    [SerializeField]
    private Sprite _fairFinderUnactive;

    [SerializeField]
    private Sprite _fairSorterActive;
    [SerializeField]
    private Sprite _fairSorterUnactive;

    [SerializeField]
    private Sprite _beachFeedingActive;
    [SerializeField]
    private Sprite _beachFeedingUnactive;

    [SerializeField]
    private Sprite _beachFinderActive;
    [SerializeField]
    private Sprite _beachFinderUnactive;

    [SerializeField]
    private Sprite _beachSorterActive;
    [SerializeField]
    private Sprite _beachSorterUnactive;

    [SerializeField]
    private Sprite _circusFeedingActive;
    [SerializeField]
    private Sprite _circusFeedingUnactive;

    [SerializeField]
    private Sprite _circusFinderActive;
    [SerializeField]
    private Sprite _circusFinderUnactive;

    [SerializeField]
    private Sprite _circusSorterActive;
    [SerializeField]
    private Sprite _circusSorterUnactive;

    /// <summary>
    /// Set once a star or the jukebox starts a scene switch, and never cleared in this class. A new
    /// instance of the scene starts with it false, so touches are ignored until the scene changes.
    /// </summary>
    private bool _isInTransition;

    /// <summary>
    /// Maps a location and game to its scene through nested switches, e.g. LOCATION_BEACH with
    /// GAME_FINDER gives Scenes.BeachFind. For an unmatched game, every location except the fair
    /// breaks out to (Scenes)(-100), while the fair's default case throws. An unmatched location
    /// also returns (Scenes)(-100).
    /// </summary>
    public static Scenes GetSceneByLocationAndGame(LocationType locationType, GameType gameType)
    {
        switch (locationType)
        {
            case LocationType.LOCATION_CAFE:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.CafeFeeding;
                            }
                        case GameType.GAME_FINDER:
                            {
                                return Scenes.CafeFind;
                            }
                        case GameType.GAME_SORTER:
                            {
                                return Scenes.CafeSorter;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_FOREST:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.ForestFeeding;
                            }
                        case GameType.GAME_FINDER:
                            {
                                return Scenes.ForestFind;
                            }
                        case GameType.GAME_SORTER:
                            {
                                return Scenes.ForestSorter;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_FAIR:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.FairFeeding;
                            }
                        case GameType.GAME_FINDER:
                            {
                                return Scenes.FairFind;
                            }
                        case GameType.GAME_SORTER:
                            {
                                return Scenes.FairSorter;
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
            case LocationType.LOCATION_BEACH:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.BeachFeeding;
                            }
                        case GameType.GAME_FINDER:
                            {
                                return Scenes.BeachFind;
                            }
                        case GameType.GAME_SORTER:
                            {
                                return Scenes.BeachSorter;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_CIRCUS:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.CircusFeeding;
                            }
                        case GameType.GAME_FINDER:
                            {
                                return Scenes.CircusFind;
                            }
                        case GameType.GAME_SORTER:
                            {
                                return Scenes.CircusSorter;
                            }
                    }
                    break;
                }
        }
        return ((Scenes)(-100));
    }

    /// <summary>
    /// Inverts GetSceneByLocationAndGame by trying every location and game pair. The refs are
    /// written only on a match, and a later match overwrites an earlier one. When nothing matches
    /// they keep what the caller passed in, which is why Awake seeds them before the call.
    /// </summary>
    public static void GetLocationAndGameByScene(Scenes scene,
                                           ref LocationType locationType,
                                           ref GameType gameType)
    {
        foreach (LocationType locType in Enum.GetValues(typeof(LocationType)))
        {
            foreach (GameType type in Enum.GetValues(typeof(GameType)))
            {
                if (scene == GetSceneByLocationAndGame(locType, type))
                {
                    locationType = locType;
                    gameType = type;
                }
            }
        }
    }

    /// <summary>
    /// Returns the serialized sprite for one state of one star. Unlike GetSceneByLocationAndGame,
    /// any unmatched game or location throws here.
    /// </summary>
    private Sprite GetSpriteByGame(bool active, GameType gameType, LocationType locationType)
    {
        switch (locationType)
        {
            case LocationType.LOCATION_CAFE:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return (active? _cafeFeedingActive : _cafeFeedingUnactive);
                            }
                        case GameType.GAME_FINDER:
                            {
                                return (active ? _cafeFinderActive : _cafeFinderUnactive);
                            }
                        case GameType.GAME_SORTER:
                            {
                                return (active ? _cafeSorterActive : _cafeSorterUnactive);
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
            case LocationType.LOCATION_FOREST:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return (active ? _forestFeedingActive : _forestFeedingUnactive);
                            }
                        case GameType.GAME_FINDER:
                            {
                                return (active ? _forestFinderActive : _forestFinderUnactive);
                            }
                        case GameType.GAME_SORTER:
                            {
                                return (active ? _forestSorterActive : _forestSorterUnactive);
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
            case LocationType.LOCATION_FAIR:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return (active ? _fairFeedingActive : _fairFeedingUnactive);
                            }
                        case GameType.GAME_FINDER:
                            {
                                return (active ? _fairFinderActive : _fairFinderUnactive);
                            }
                        case GameType.GAME_SORTER:
                            {
                                return (active ? _fairSorterActive : _fairSorterUnactive);
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
            case LocationType.LOCATION_BEACH:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return (active ? _beachFeedingActive : _beachFeedingUnactive);
                            }
                        case GameType.GAME_FINDER:
                            {
                                return (active ? _beachFinderActive : _beachFinderUnactive);
                            }
                        case GameType.GAME_SORTER:
                            {
                                return (active ? _beachSorterActive : _beachSorterUnactive);
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
            case LocationType.LOCATION_CIRCUS:
                {
                    switch (gameType)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return (active ? _circusFeedingActive : _circusFeedingUnactive);
                            }
                        case GameType.GAME_FINDER:
                            {
                                return (active ? _circusFinderActive : _circusFinderUnactive);
                            }
                        case GameType.GAME_SORTER:
                            {
                                return (active ? _circusSorterActive : _circusSorterUnactive);
                            }
                        default:
                            {
                                throw new System.Exception("Game type isn't recognized.");
                            }
                    }
                }
        }
        throw new System.Exception("Location type isn't recognized.");
    }

    /// <summary>
    /// Builds the Location for one level from its named children. The Location is created first,
    /// with an empty dictionary, because each Star needs it as its owner. The stars are then added
    /// to that same dictionary instance, which the Location holds, so it sees them.
    /// </summary>
    private Location GetLevelInfo(LocationType locationType, Transform transform)
    {
        Dictionary<GameType, Star> stars = new Dictionary<GameType, Star>();
        Transform logoTransform = transform.Find(_logoName);
        // Only the Locker's GameObject is kept, and Location.Load hides it.
        GameObject lockGameObject = transform.Find(_lockerName).gameObject;
        GameObject logoWhiteAndBlackGO = logoTransform.Find(_logoWbName).gameObject;
        GameObject logoColorGO = logoTransform.Find(_logoColorName).gameObject;
        Location location = new Location(locationType,
                                         lockGameObject,
                                         logoWhiteAndBlackGO,
                                         logoColorGO,
                                         stars);
        Transform starsTransform = transform.Find(_starsName);
        // One star per GameType value. A value with no entry in _nameByGameType makes the indexer
        // below throw.
        foreach (GameType type in (GameType[])(Enum.GetValues(typeof(GameType))))
        {
            // E.g. GAME_SORTER looks for Stars/SorterStar through the name stored in LoadNames.
            Transform starTransform = starsTransform.Find(_nameByGameType[type]);
            Sprite activeStarSprite = GetSpriteByGame(true, type, locationType);
            Sprite inactiveStarSprite = GetSpriteByGame(false, type, locationType);
            SpriteRenderer spriteRenderer = starTransform.GetComponent<SpriteRenderer>();
            Collider2D collider2d = starTransform.GetComponent<Collider2D>();
            // Every star gets the same bounce settings: a 0.19 punch in scale, a 0.1 upward punch
            // in position and 0.9 seconds per punch. Each starts active, and Location.Load then
            // sets its real state.
            stars.Add(type, new Star(location,
                                     GetSceneByLocationAndGame(locationType, type),
                                     type,
                                     starTransform,
                                     spriteRenderer,
                                     collider2d,
                                     activeStarSprite,
                                     inactiveStarSprite,
                                     Vector3.one * 0.19f,
                                     Vector3.up * 0.1f,
                                     0.9f,
                                     true));
        }
        return location;
    }

    /// <summary>
    /// Fills the game-to-star-name map. It must run before LoadLevels, which reads the map.
    /// </summary>
    private void LoadNames()
    {
        _nameByGameType = new Dictionary<GameType, string>();
        _nameByGameType.Add(GameType.GAME_FEEDER, _feedingStarName);
        _nameByGameType.Add(GameType.GAME_FINDER, _finderStarName);
        _nameByGameType.Add(GameType.GAME_SORTER, _sorterStarName);
    }

    /// <summary>
    /// Builds all five locations first, then calls Load on each one to apply saved progress to its
    /// logos, lock and stars.
    /// </summary>
    private void LoadLevels()
    {
        _locations = new List<Location>();
        _locations.Add(GetLevelInfo(LocationType.LOCATION_BEACH, _beachLevel));
        _locations.Add(GetLevelInfo(LocationType.LOCATION_CAFE, _cafeLevel));
        _locations.Add(GetLevelInfo(LocationType.LOCATION_CIRCUS, _circusLevel));
        _locations.Add(GetLevelInfo(LocationType.LOCATION_FAIR, _fairLevel));
        _locations.Add(GetLevelInfo(LocationType.LOCATION_FOREST, _forestLevel));
        foreach (Location info in _locations)
        {
            info.Load();
        }
    }

    /// <summary>
    /// Linear search that returns null for a location not in the list. Awake and the event handlers
    /// use the result without a null check, so every location they name must be loaded.
    /// </summary>
    public Location GetLocationByType(LocationType locationType)
    {
        foreach (Location location in _locations)
        {
            if (location.location == locationType)
            {
                return location;
            }
        }
        return null;
    }

    /// <summary>
    /// Asks each location for the star that owns this collider. The first hit is returned, and null
    /// means the touch did not land on a star.
    /// </summary>
    public Star GetStarByCollider2D(Collider2D collider2d)
    {
        foreach (Location location in _locations)
        {
            Star star = location.GetStarByCollider2D(collider2d);
            if (star != null &&
                star.collider2d == collider2d)
            {
                return star;
            }
        }
        return null;
    }

    #region UNITY_COMPONENT
    /// <summary>
    /// Order matters here: star names are loaded before the levels, and the progress changes are
    /// made before the event subscription.
    /// </summary>
    void Awake()
    {
        LoadNames();
        DataController.LocationInfo cafeLoc = DataController.GetLocationInfo(LocationType.LOCATION_CAFE);
        // Opens the cafe's feeding game on every Awake. It is also the default scene used for the
        // final-completion hint below.
        cafeLoc.OpenGameType(GameType.GAME_FEEDER);
        // Debug path: for each of the five locations, each of the three games is opened and then
        // finished, in that order.
        if (_isOnDebug)
        {
            cafeLoc.FinishGameType(GameType.GAME_FEEDER, true);
            cafeLoc.OpenGameType(GameType.GAME_FINDER);
            cafeLoc.FinishGameType(GameType.GAME_FINDER, true);
            cafeLoc.OpenGameType(GameType.GAME_SORTER);
            cafeLoc.FinishGameType(GameType.GAME_SORTER, true);
            DataController.LocationInfo circusLoc = DataController.GetLocationInfo(LocationType.LOCATION_CIRCUS);
            circusLoc.OpenGameType(GameType.GAME_FEEDER);
            circusLoc.FinishGameType(GameType.GAME_FEEDER, true);
            circusLoc.OpenGameType(GameType.GAME_FINDER);
            circusLoc.FinishGameType(GameType.GAME_FINDER, true);
            circusLoc.OpenGameType(GameType.GAME_SORTER);
            circusLoc.FinishGameType(GameType.GAME_SORTER, true);
            DataController.LocationInfo beachLoc = DataController.GetLocationInfo(LocationType.LOCATION_BEACH);
            beachLoc.OpenGameType(GameType.GAME_FEEDER);
            beachLoc.FinishGameType(GameType.GAME_FEEDER, true);
            beachLoc.OpenGameType(GameType.GAME_FINDER);
            beachLoc.FinishGameType(GameType.GAME_FINDER, true);
            beachLoc.OpenGameType(GameType.GAME_SORTER);
            beachLoc.FinishGameType(GameType.GAME_SORTER, true);
            DataController.LocationInfo fairLoc = DataController.GetLocationInfo(LocationType.LOCATION_FAIR);
            fairLoc.OpenGameType(GameType.GAME_FEEDER);
            fairLoc.FinishGameType(GameType.GAME_FEEDER, true);
            fairLoc.OpenGameType(GameType.GAME_FINDER);
            fairLoc.FinishGameType(GameType.GAME_FINDER, true);
            fairLoc.OpenGameType(GameType.GAME_SORTER);
            fairLoc.FinishGameType(GameType.GAME_SORTER, true);
            DataController.LocationInfo forestLoc = DataController.GetLocationInfo(LocationType.LOCATION_FOREST);
            forestLoc.OpenGameType(GameType.GAME_FEEDER);
            forestLoc.FinishGameType(GameType.GAME_FEEDER, true);
            forestLoc.OpenGameType(GameType.GAME_FINDER);
            forestLoc.FinishGameType(GameType.GAME_FINDER, true);
            forestLoc.OpenGameType(GameType.GAME_SORTER);
            forestLoc.FinishGameType(GameType.GAME_SORTER, true);
        }
        #region subscribe_delegates
        // Subscribed only after the progress calls above, so any events those calls raise reach no
        // handler here. The handlers need _locations, which LoadLevels builds. OnDestroy removes
        // these same three handlers, because the events are static and would otherwise keep a
        // reference to a destroyed controller.
        DataController.OnLocationOpened += OnLocationOpenedHandler;
        DataController.OnGameTypeOpened += OnGameTypeOpenedHandler;
        DataController.OnGameTypeFinished += OnGameTypeFinishedHandler;
        #endregion
        // Transform.Find matches a direct child named Cabins.
        _cabinsParent = _wheel.Find("Cabins");
        LoadLevels();
        // Finishing the forest's sorter game counts as completing the whole route. From then on,
        // the star after the last finished game bounces as a hint.
        bool forestLocationCompleted = DataController.
                                       GetLocationInfo(LocationType.LOCATION_FOREST).
                                       IsGameTypeFinished(GameType.GAME_SORTER);
        if (forestLocationCompleted)
        {
            #region final_completion
            // Enum.Parse throws if the stored string names no Scenes value. With no stored key,
            // the default is CafeFeeding.
            Scenes scene = (Scenes)System.Enum.Parse(typeof(Scenes), PlayerPrefs.GetString("lastFinishedLocation", Scenes.CafeFeeding.ToString()));
            LocationType lType = LocationType.LOCATION_CAFE;
            GameType gType = GameType.GAME_FEEDER;
            // Example: a stored CafeFeeding gives cafe and feeder, GetNextScene returns
            // BeachSorter, and that maps back to beach and sorter, so the beach sorter star
            // bounces.
            GetLocationAndGameByScene(scene, ref lType, ref gType);
            Scenes nextScene = GetNextScene(lType, gType);
            GetLocationAndGameByScene(nextScene, ref lType, ref gType);
            GetLocationByType(lType).GetStar(gType).StartBounce();
            #endregion
        }
        
    }

    /// <summary>
    /// Next scene on a fixed route: cafe, beach, fair, circus, forest, then back to cafe. Each game
    /// at one location maps to a permuted game at the next location. Example: LOCATION_FOREST with
    /// GAME_SORTER gives Scenes.CafeFeeding, and LOCATION_CAFE with GAME_FEEDER gives
    /// Scenes.BeachSorter. An unmatched pair returns (Scenes)(-100).
    /// </summary>
    public static Scenes GetNextScene(LocationType currentLocation, GameType currentGame)
    {
        switch (currentLocation)
        {
            case LocationType.LOCATION_CAFE:
                {
                    switch (currentGame)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.BeachSorter;
                            }

                        case GameType.GAME_FINDER:
                            {
                                return Scenes.BeachFind;
                            }

                        case GameType.GAME_SORTER:
                            {
                                return Scenes.BeachFeeding;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_FOREST:
                {
                    switch (currentGame)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.CafeSorter;
                            }

                        case GameType.GAME_FINDER:
                            {
                                return Scenes.CafeFind;
                            }

                        case GameType.GAME_SORTER:
                            {
                                return Scenes.CafeFeeding;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_FAIR:
                {
                    switch (currentGame)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.CircusFind;
                            }

                        case GameType.GAME_FINDER:
                            {
                                return Scenes.CircusSorter;
                            }

                        case GameType.GAME_SORTER:
                            {
                                return Scenes.CircusFeeding;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_BEACH:
                {
                    switch (currentGame)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.FairSorter;
                            }

                        case GameType.GAME_FINDER:
                            {
                                return Scenes.FairFeeding;
                            }

                        case GameType.GAME_SORTER:
                            {
                                return Scenes.FairFind;
                            }
                    }
                    break;
                }
            case LocationType.LOCATION_CIRCUS:
                {
                    switch (currentGame)
                    {
                        case GameType.GAME_FEEDER:
                            {
                                return Scenes.ForestFind;
                            }

                        case GameType.GAME_FINDER:
                            {
                                return Scenes.ForestSorter;
                            }

                        case GameType.GAME_SORTER:
                            {
                                return Scenes.ForestFeeding;
                            }
                    }
                    break;
                }
        }
        return (Scenes)(-100);
    }

    /// <summary>
    /// Plays the intro speech only on the first entry in an app run, guarded by the static flag,
    /// and starts the three other clips every time the scene starts.
    /// </summary>
    void Start()
    {
        if (!_saidIntro)
        {
            _saidIntro = true;
            AudioPlayer.Instance.PlaySpeech("hp-4");
        }
        AudioPlayer.Instance.Play("Zvyk morya", 1f, 1f, true);
        AudioPlayer.Instance.Play("Tolpa v menu", 1f, 0.05f, true);
        AudioPlayer.Instance.Play("Ptizu", 1f, 0.05f, true);
    }

    /// <summary>
    /// Removes exactly the handlers added in Awake, so the static events drop this instance.
    /// </summary>
    void OnDestroy()
    {
        DataController.OnLocationOpened -= OnLocationOpenedHandler;
        DataController.OnGameTypeOpened -= OnGameTypeOpenedHandler;
        DataController.OnGameTypeFinished -= OnGameTypeFinishedHandler;
    }

    /// <summary>
    /// Switches the location's logo from black-and-white to colour.
    /// </summary>
    void OnLocationOpenedHandler(LocationType locationType)
    {
        Location location = GetLocationByType(locationType);
        location.LoadLogo(true);
    }

    /// <summary>
    /// A newly opened game's star becomes clickable and starts bouncing.
    /// </summary>
    void OnGameTypeOpenedHandler(LocationType location, GameType gameType)
    {
        Star star = GetLocationByType(location).GetStar(gameType);
        star.SetActive(true);
        star.StartBounce();
    }

    /// <summary>
    /// Keeps the star clickable but only queues the stop. Star ends the bounce when the current
    /// punch loop completes.
    /// </summary>
    void OnGameTypeFinishedHandler(LocationType location, GameType gameType)
    {
        Star star = GetLocationByType(location).GetStar(gameType);
        star.SetActive(true);
        star.StopBounce();
    }
    protected override void SUpdate()
    {
        // Turns the wheel 10 degrees per second around z, scaled by frame time so the speed does
        // not depend on frame rate.
        _wheel.Rotate(new Vector3(0f, 0f, 10f) * Time.deltaTime);
        foreach (Transform trans in _cabinsParent)
        {
            // Resetting each cabin's world rotation after the parent turns keeps the cabins
            // upright on the moving wheel.
            trans.rotation = Quaternion.Euler(0f, 0f, 0f);
        }
        // A touch counts only while no scene switch is under way.
        if (mouseDown && !_isInTransition)
        {
            Collider2D collider = TouchedColliderWorld();
            // Unity's bool conversion is false for both a null and a destroyed collider.
            if (collider)
            {
                Star star = GetStarByCollider2D(collider);
                if (star != null)    
                {
                    // Set before OnClicked starts the switch, so later taps on any star are
                    // ignored.
                    _isInTransition = true;
                    AudioPlayer.Instance.Play("knopka");
                    star.OnClicked();
                }
                else
                {
                    // The ball replays its jump animation from time 0 on layer 0. It does not set
                    // _isInTransition, so it can be tapped again and again.
                    if (collider.name == "Ball")
                    {
                        AudioPlayer.Instance.Play("knopka");
                        collider.GetComponent<Animator>().Play("Beach_Ball_Jump", 0, 0f);
                    }
                    else
                    {
                        if (collider.name == "Jukebox")
                        {
                            _isInTransition = true;
                            AudioPlayer.Instance.Play("knopka");
                            // DOTween punch of 0.15 in scale over 1 second, with vibrato 10 and
                            // elasticity 1. It runs on the jukebox while the scene switch is
                            // requested.
                            collider.transform.DOPunchScale(Vector3.one * 0.15f, 1f, 10, 1f);
                            SceneLoader.Instance.SwitchToScene(Scenes.Jukebox);
                        }
                    }
                }
            }
        }
    }
    #endregion
}
