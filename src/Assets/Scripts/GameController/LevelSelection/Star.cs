/*
 * One clickable game star. Its sprite and collider follow the active flag, and a click plays a
 * punch and switches to the star's scene. Bouncing is a pair of endlessly looping punch tweens on
 * the same transform. StopBounce only raises a flag, the loops then kill themselves at the end of
 * their current cycle, and StartBounce rebuilds them once they have stopped.
 */
using UnityEngine;
using DG.Tweening;
using OBTAVEL_Prototype;

public class Star
{
    /// <summary>
    /// Both loop forever once built. The references stay set after the tweens are killed.
    /// </summary>
    private Tween _scalingTween;
    private Tween _movingTween;
    /// <summary>
    /// Read by the step callbacks to end bouncing at a loop boundary. StartBounce clears it, which
    /// cancels a stop that has not yet been reached.
    /// </summary>
    private bool _isInStopBounceQueue;

    public Star(Location locationController,
                Scenes scene,
                GameType gameType,
                Transform transform,
                SpriteRenderer spriteRenderer,
                Collider2D collider2d,
                Sprite activeSprite,
                Sprite inActiveSprite,
                Vector3 punchScaleAmount,
                Vector3 punchPositionAmount,
                float punchTime,
                bool isActive)
    {
        this.scene = scene;
        this.gameType = gameType;
        this.locationController = locationController;
        this.transform = transform;
        this.spriteRenderer = spriteRenderer;
        this.collider2d = collider2d;
        this.activeSprite = activeSprite;
        this.inActiveSprite = inActiveSprite;
        this.punchPositionAmount = punchPositionAmount;
        this.punchScaleAmount = punchScaleAmount;
        this.punchTime = punchTime;
        // Called after collider2d, spriteRenderer and both sprites are assigned, because SetActive
        // uses all of them.
        SetActive(isActive);
        _scalingTween = null;
        _movingTween = null;
        _isInStopBounceQueue = false;
    }

    public Scenes scene { get; private set; }
    public Location locationController { get; private set; }
    public Transform transform { get; private set; }
    public SpriteRenderer spriteRenderer { get; private set; }
    public Collider2D collider2d { get; private set; }
    public Sprite activeSprite { get; private set; }
    public Sprite inActiveSprite { get; private set; }
    public Vector3 punchPositionAmount { get; private set; }
    public Vector3 punchScaleAmount { get; private set; }
    public float punchTime { get; private set; }
    public bool isActive { get; private set; }
    public GameType gameType { get; private set; }

    /// <summary>
    /// Kill(true) completes the tween before killing it, so the punch ends at its resting value and
    /// not mid-motion.
    /// </summary>
    private void AddStepListeners()
    {
        TweenSettingsExtensions.OnStepComplete(_scalingTween,
        () =>
        {
            if (_isInStopBounceQueue)
            {
                _scalingTween.Kill(true);
            }
        });
        TweenSettingsExtensions.OnStepComplete(_movingTween,
        () =>
        {
            if (_isInStopBounceQueue)
            {
                _movingTween.Kill(true);
            }
        });
    }

    public void OnClicked()
    {
        // Completes and kills every tween on this transform, including the bounce loops, so the
        // click punch starts from rest.
        transform.DOKill(true);
        transform.DOPunchScale(punchScaleAmount, punchTime, 10, 1f);
        SceneLoader.Instance.SwitchToScene(scene);
    }

    private void InitializeTweens()
    {
        _movingTween = TweenSettingsExtensions.
                  SetLoops(ShortcutExtensions.DOPunchPosition(transform, punchPositionAmount, punchTime),
                  -1);
        _scalingTween = TweenSettingsExtensions.
                  SetLoops(ShortcutExtensions.DOPunchScale(transform, punchScaleAmount, punchTime), -1);
        AddStepListeners();
    }

    public void SetActive(bool isActive)
    {
        this.isActive = isActive;
        collider2d.enabled = isActive;
        // An inactive star shows its inactive sprite and has its collider disabled.
        spriteRenderer.sprite = (isActive ? activeSprite : inActiveSprite);
    }

    public void StopBounce()
    {
        _isInStopBounceQueue = true;
    }

    public void StartBounce()
    {
        _isInStopBounceQueue = false;
        // New tweens are made only when none exist or when both have stopped, so a call while the
        // star is bouncing does not stack a second pair.
        if (_scalingTween == null && _movingTween == null)
        {
            InitializeTweens();
        }
        else
        {
            if (!_scalingTween.IsPlaying() && !_movingTween.IsPlaying())
            {
                InitializeTweens();
            }
        }
    }
}
