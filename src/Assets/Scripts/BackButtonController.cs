/*
 * Shows one persistent back button over the scenes in _backableScenes and sends the player to a
 * fixed parent scene when it is pressed. Awake keeps a single instance, prepares the sprite
 * overrides and then sets up the button for the current scene. LoadButton repeats that setup on
 * every sceneLoaded: corner placement, sprite, restored look and visibility. Hide and Show fade
 * the image while blocking or restoring clicks, and a press raises OnBackPressed before switching
 * scenes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using VelbeLia.Settings;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BackButtonController : MonoBehaviour
{
    [SerializeField] private Button _backButton;

    private static readonly OBTAVEL_Prototype.Scenes _defaultBackScene;
    private OBTAVEL_Prototype.Scenes _currentbackableScene;
    
    [SerializeField] private Sprite _homeSprite;
    [SerializeField] private Sprite _backSprite;

    /// <summary>
    /// Each entry sets anchors and pivot to the same corner, so the offset moves the button 10
    /// units inward from that corner. For UpRight, anchor (1,1) and offset (-10,-10) put the
    /// button's top-right corner 10 left of and 10 below the screen's.
    /// </summary>
    private Dictionary<Position, AnchorPos> positions = new Dictionary<Position, AnchorPos>()
    {
        {Position.BottomLeft, new AnchorPos(new Vector2(0,0), new Vector2(10,10))},
        {Position.BottomRight, new AnchorPos(new Vector2(1,0), new Vector2(-10,10))},
        {Position.UpLeft, new AnchorPos(new Vector2(0,1), new Vector2(10, -10))},
        {Position.UpRight, new AnchorPos(new Vector2(1,1), new Vector2(-10,-10))},
    };
    
    /// <summary>
    /// Scenes not listed here use _defaultPosition, the top-right corner.
    /// </summary>
    private Dictionary<OBTAVEL_Prototype.Scenes, Position> overridedPositions = new Dictionary<OBTAVEL_Prototype.Scenes, Position>()
    {
        {OBTAVEL_Prototype.Scenes.CircusCooking, Position.BottomRight},
        {OBTAVEL_Prototype.Scenes.CafeCooking, Position.BottomRight},
    };

    private readonly Position _defaultPosition = Position.UpRight;

    private enum Position
    {
        UpLeft,
        UpRight,
        BottomLeft,
        BottomRight,
    }

    private static readonly List<OBTAVEL_Prototype.Scenes> _backableScenes = new List<OBTAVEL_Prototype.Scenes>()
    {
        OBTAVEL_Prototype.Scenes.LevelSelection,
        
        OBTAVEL_Prototype.Scenes.BeachFeeding,
        OBTAVEL_Prototype.Scenes.BeachFind,
        OBTAVEL_Prototype.Scenes.BeachSorter,
        
        OBTAVEL_Prototype.Scenes.CafeCooking,
        OBTAVEL_Prototype.Scenes.CafeFeeding,
        OBTAVEL_Prototype.Scenes.CafeFind,
        OBTAVEL_Prototype.Scenes.CafeSorter,
        
        OBTAVEL_Prototype.Scenes.CircusCooking,
        OBTAVEL_Prototype.Scenes.CircusFeeding,
        OBTAVEL_Prototype.Scenes.CircusFind,
        OBTAVEL_Prototype.Scenes.CircusSorter,
        
        OBTAVEL_Prototype.Scenes.FairCooking,
        OBTAVEL_Prototype.Scenes.FairFeeding,
        OBTAVEL_Prototype.Scenes.FairFind,
        OBTAVEL_Prototype.Scenes.FairSorter,
        
        OBTAVEL_Prototype.Scenes.ForestFeeding,
        OBTAVEL_Prototype.Scenes.ForestFind,
        OBTAVEL_Prototype.Scenes.ForestSorter,
        
        OBTAVEL_Prototype.Scenes.Jukebox

    };
    /// <summary>
    /// Every backable scene returns to LevelSelection except LevelSelection itself, which returns
    /// to MainMenu; for example, CafeFind goes back to LevelSelection.
    /// </summary>
    private Dictionary<OBTAVEL_Prototype.Scenes, OBTAVEL_Prototype.Scenes> _overrideBackableScene = new Dictionary<OBTAVEL_Prototype.Scenes, OBTAVEL_Prototype.Scenes>()
    {
        {OBTAVEL_Prototype.Scenes.LevelSelection, OBTAVEL_Prototype.Scenes.MainMenu}
    };
    private Dictionary<OBTAVEL_Prototype.Scenes, Sprite> _overrideBackableSprites;

    public delegate void OnEvent();
    public  event OnEvent OnBackPressed;
    public static BackButtonController Instance { get; private set; }
    static BackButtonController()
    {
        _defaultBackScene = OBTAVEL_Prototype.Scenes.LevelSelection;
    }

    private struct AnchorPos
    {
        public AnchorPos(Vector2 anchor, Vector2 pos)
        {
            this.anchor = anchor;
            this.pos = pos;
        }

        public Vector2 anchor { get; private set; }
        public Vector2 pos { get; private set; }
    }

    private void SetToCorrectPos(OBTAVEL_Prototype.Scenes currentScene)
    {
        Position corPos;

        if(!overridedPositions.TryGetValue(currentScene, out corPos))
            corPos = _defaultPosition;


        var rectTransform = this._backButton.GetComponent<RectTransform>();

        var anchorPos = positions[corPos];
        
        rectTransform.anchorMin = anchorPos.anchor;
        rectTransform.anchorMax = anchorPos.anchor;
        rectTransform.pivot = anchorPos.anchor;
        rectTransform.anchoredPosition = anchorPos.pos;

    }
    private OBTAVEL_Prototype.Scenes GetBackableScene()
    {
        var currentScene = GetCurrentScene();
        // TryGetValue overwrites backableScene with the enum default when the key is missing, so
        // the fallback comes from backScene and not from that variable's initial value.
        var backScene = _defaultBackScene;

        OBTAVEL_Prototype.Scenes backableScene = backScene;
        if (_overrideBackableScene.TryGetValue(currentScene, out backableScene))
            backScene = backableScene;

        return backScene;
    }

    private OBTAVEL_Prototype.Scenes GetCurrentScene()
    {
        var activeScene = SceneManager.GetActiveScene();
        var currentScene = (OBTAVEL_Prototype.Scenes) System.Enum.Parse(typeof(OBTAVEL_Prototype.Scenes), activeScene.name.ToString());
        
        return currentScene;
    }

    private Sprite GetSprite(OBTAVEL_Prototype.Scenes scene)
    {
        Sprite sprite = _backSprite;

        Sprite overridedSprite;
        // Needs LoadBackableSprites to have run first, since the dictionary is created there; only
        // LevelSelection swaps in the home sprite.
        if (_overrideBackableSprites.TryGetValue(scene, out overridedSprite))
            sprite = overridedSprite;

        return sprite;
    }
    
    /// <summary>
    /// Both parameters are ignored, and the button is set up from the active scene. Interactivity
    /// and full opacity are restored here because Hide may have left the button faded and disabled
    /// in the previous scene.
    /// </summary>
    private void LoadButton(Scene scene, LoadSceneMode loadMode)
    {
        var currentScene = GetCurrentScene();

        SetToCorrectPos(currentScene);
        
        _backButton.interactable = true;
        _backButton.GetComponent<Image>().color = Color.white;
        _backButton.GetComponent<Image>().sprite = GetSprite(currentScene);
        _backButton.gameObject.SetActive(_backableScenes.Contains(currentScene));
    }

    public void Hide()
    {
        _backButton.interactable = false;
        // Clicks are blocked at once while the image fades to transparent over half a second.
        _backButton.GetComponent<Image>().DOFade(0, 0.5f);
    }

    public void Show()
    {
        // Clicks come back only after the half-second fade-in completes.
        _backButton.GetComponent<Image>().DOFade(1, 0.5f).OnComplete(() => _backButton.interactable = true);;
    }
    
    private void OnPressBack()
    {
        AudioPlayer.Instance.Play("knopka");
        
        OnBackPressed?.Invoke();
        // Runs on every back press, not only from cafe scenes.
        CafeSettings.ReleaseCafeSorter();
        OBTAVEL_Prototype.SceneLoader.Instance.SwitchToScene(GetBackableScene());
    }

    private void LoadBackableSprites()
    {
        _overrideBackableSprites = new Dictionary<OBTAVEL_Prototype.Scenes, Sprite>();
        _overrideBackableSprites.Add(OBTAVEL_Prototype.Scenes.LevelSelection, _homeSprite);
    }

    private void Awake()
    {
        // A second controller destroys itself before subscribing; its OnDestroy then removes a
        // handler it never added, which has no effect.
        if (Instance)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;

        _backButton.onClick.AddListener(OnPressBack);
        
        DontDestroyOnLoad(this.gameObject);

        LoadBackableSprites();
        
        // Called directly because the current scene has already loaded and will raise no
        // sceneLoaded event for this subscriber.
        LoadButton(SceneManager.GetActiveScene(), LoadSceneMode.Additive);

        SceneManager.sceneLoaded += LoadButton;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= LoadButton;
    }
}
