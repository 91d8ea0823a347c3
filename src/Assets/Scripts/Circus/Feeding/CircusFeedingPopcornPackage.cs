/*
 * Animates one popcorn box. Fill opens the lid, runs the falling-corn particles and raises the
 * corn, then closes the lid, hands the box to the controller's current tray and reports its
 * popcorn type to the controller. isFilled blocks refills until Reset puts the corn back down.
 */
using DG.Tweening;
using UnityEngine;

public class CircusFeedingPopcornPackage
{
    private Vector3 _coverStartPos;
    private Vector3 _coverEndPos;
    private Vector3 _cornStartPos;
    private Vector3 _cornEndPos;

    /// <summary>
    /// How long the corn rises, in seconds. The particles stop one second before the rise ends, at
    /// 1.5 s of 2.5 s.
    /// </summary>
    private float _fillDuration = 2.5f;

    public CircusFeedingPopcornPackage(CircusFeedingController controller, ParticleSystem cornDropParticleSystem, Transform transform, Transform cover, Vector3 coverStartPos,
        Vector3 coverEndPos, Transform cornTransform, CircusFeedingPopCorn packageColor, Collider2D collider2d, Animator animator)
    {
        this.controller = controller;
        this.cornDropParticleSystem = cornDropParticleSystem;
        this.transform = transform;
        this.cover = cover;
        this.cornTransform = cornTransform;
        this.packageColor = packageColor;
        this.collider2d = collider2d;
        this.animator = animator;

        this._coverStartPos = coverStartPos;
        this._coverEndPos = coverEndPos;
        this._cornStartPos = cornTransform.localPosition;
        // The filled height is 1.2 local units above where the corn sits at construction.
        this._cornEndPos = this._cornStartPos + new Vector3(0, 1.2f);
        Reset();
    }

    public CircusFeedingController controller { get; private set; }
    public ParticleSystem cornDropParticleSystem { get; private set; }
    public Transform transform { get; private set; }
    public Transform cover { get; private set; }
    public Transform cornTransform { get; private set; }
    public CircusFeedingPopCorn packageColor { get; private set; }
    public Collider2D collider2d { get; private set; }
    public Animator animator { get; private set; }
    public bool isFilled { get; private set; }

    public void Fill()
    {
        // isFilled becomes true only when the animation ends; until then, the collider is disabled
        // instead.
        if (isFilled)
            return;

        AudioPlayer.Instance.Play("vubor nyjnux predmetov");
        AudioPlayer.Instance.Play("popkorm");
        collider2d.enabled = false;
        cover.DOLocalMove(_coverEndPos, 0.5f).OnComplete(() =>
        {
            cornDropParticleSystem.Play();
            DOVirtual.DelayedCall(_fillDuration-1f, () =>
            {
                this.cornDropParticleSystem.Stop();
            });
            cornTransform.DOLocalMove(_cornEndPos, _fillDuration).OnComplete(() =>
            {
                cover.DOLocalMove(_coverStartPos, 0.5f);
                collider2d.enabled = true;

                isFilled = true;

                // GetPopCorn runs whatever ReceivePopcorn returns.
                controller.currentTray.ReceivePopcorn(transform, this);

                controller.GetPopCorn(packageColor);
            });
        });
    }

    public void Reset()
    {
        // Only the flag, the collider and the corn height are restored; the cover and the box's
        // parent and position stay as they are.
        isFilled = false;
        this.collider2d.enabled = true;
        this.cornTransform.localPosition = _cornStartPos;
    }
}
