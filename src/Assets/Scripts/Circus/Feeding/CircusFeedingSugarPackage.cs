/*
 * Animates one sugar box. PlaySpreadAnim carries it to the controller's sugar end point and tips
 * it while the drop animation and sound play, then straightens it and returns it home. Partway
 * through it sets controller.sugarReady and calls ShowDummy, and the collider stays off until the
 * box is back.
 */
using DG.Tweening;
using UnityEngine;

public class CircusFeedingSugarPackage
{
    private Vector2 _startPos;

    public CircusFeedingSugarPackage(CircusFeedingController controller, ParticleSystem sugarDropParticleSystem, Transform transform, CircusFeedingSugar packageColor, Collider2D collider2d, Animator animator, Color sugarParticlesColor)
    {
        this.sugarDropParticleSystem = sugarDropParticleSystem;
        this.transform = transform;
        this.packageColor = packageColor;
        this.collider2d = collider2d;
        this.animator = animator;
        this.controller = controller;
        this.sugarParticlesColor = sugarParticlesColor;

        // The home position is captured once, as a 2D world position.
        this._startPos = transform.position;

        // The box's sprite takes the same color given for its sugar particles.
        animator.GetComponent<SpriteRenderer>().color = sugarParticlesColor;
    }

    public ParticleSystem sugarDropParticleSystem { get; private set; }
    public Transform transform { get; private set; }
    public CircusFeedingSugar packageColor { get; private set; }
    public Collider2D collider2d { get; private set; }
    public Animator animator { get; private set; }
    public CircusFeedingController controller { get; private set; }
    public Color sugarParticlesColor { get; private set; }

    public void PlaySpreadAnim(TweenCallback onSpreadComplete)
    {
        collider2d.enabled = false;
        transform.DOMove(controller.SugarEndPosition.position, 1).OnComplete(() =>
        {
            // This delayed call and the tilt below both start on arrival, so the drop begins 0.3 s
            // in, during the 0.35 s tilt.
            DOVirtual.DelayedCall(0.3f, () =>
            {
                controller.ShowDummy(0.5f);

                controller.sugarReady = true;
                animator.Play("drop", 0, 0);
                AudioPlayer.Instance.Play("Saxar");
            });

            // After arrival, the box tilts for 0.35 s, holds for 0.25 s, straightens for 0.25 s
            // and returns for 1 s. The collider therefore comes back about 1.85 s after arrival,
            // or 2.85 s after the call.
            transform.DORotate(new Vector3(0, 0, -35), 0.35f).OnComplete(() =>
            {
                DOVirtual.DelayedCall(0.25f, () =>
                {
                    transform.DORotate(Vector3.zero, 0.25f).OnComplete(() =>
                    {
                        transform.DOMove(_startPos, 1).OnComplete(() =>
                        {
                            collider2d.enabled = true;
                        });
                    });
                });
            });
        });
    }
}
