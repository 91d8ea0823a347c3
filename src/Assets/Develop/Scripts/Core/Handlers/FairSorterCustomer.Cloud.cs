using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public partial class FairSorterCustomer
{
    private List<Vector3> _cloudScales;

    /// <summary>After the delay, shows the thought cloud: its parts pop in from the smallest at their full size and colour.</summary>
    public void ShowCloud(float delay)
    {
        if (_cloudScales == null)
        {
            _cloudScales = new List<Vector3>();
            for (int i = 0; i < _cloud.childCount; i++)
                _cloudScales.Add(_cloud.GetChild(i).localScale);
        }

        _cloudSequence.KillIfPlaying();
        _cloud.gameObject.SetActive(true);
        _cloudSequence = DOTween.Sequence().AppendInterval(delay);
        for (int i = _cloud.childCount - 1; i >= 0; i--)
        {
            Transform part = _cloud.GetChild(i);
            SpriteRenderer partSprite = part.GetComponent<SpriteRenderer>();
            partSprite.color = new Color(partSprite.color.r, partSprite.color.g, partSprite.color.b, 1f);
            part.localScale = Vector3.zero;
            _cloudSequence.Append(part.DOScale(_cloudScales[i], 0.2f).SetEase(Ease.OutBack));
        }
    }
}
