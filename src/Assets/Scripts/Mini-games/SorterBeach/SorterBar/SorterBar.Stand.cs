using DG.Tweening;
using UnityEngine;

/// <summary>The ice cream bar's steps: wafer, ice cream ball, jam, decor, then the hand-over.</summary>
public enum BeachSorterBarState
{
    STATE_CHOICE_WAFER,
    STATE_CHOICE_ICE_CREAM,
    STATE_CHOISE_JAM,
    STATE_CHOICE_DECOR,
    STATE_GIVE_ORDER,
    STATE_RESET_BAR
}

public partial class SorterBar
{
    /// <summary>Shows the chosen part on the stand's ice cream (its piece of the same name) fading in over the duration.</summary>
    private Tween DisplayComponentOnStand(Transform component, float duration)
    {
        for (int i = 0; i < _iceCream.childCount; i++)
        {
            Transform part = _iceCream.GetChild(i).Find(component.name);
            if (part == null)
                continue;

            SpriteRenderer partSprite = part.GetComponent<SpriteRenderer>();
            partSprite.color = new Color(partSprite.color.r, partSprite.color.g, partSprite.color.b, 0f);
            part.gameObject.SetActive(true);
            return partSprite.DOFade(1f, duration);
        }

        return DOVirtual.DelayedCall(duration, () => { }, false);
    }
}
