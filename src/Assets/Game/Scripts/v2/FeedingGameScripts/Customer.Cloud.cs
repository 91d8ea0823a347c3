using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public partial class Customer<EnumFood> where EnumFood : struct, IConvertible
{
    private List<Vector3> _cloudScales;

    /// <summary>Shows the thought cloud, its three parts growing in at their full size, whatever size the last customer left them.</summary>
    public void ShowCloud()
    {
        if (_cloudScales == null)
        {
            _cloudScales = new List<Vector3>();
            for (int i = 0; i < cloud.childCount; i++)
                _cloudScales.Add(cloud.GetChild(i).localScale);
        }

        cloud.gameObject.SetActive(true);
        _cloudSequence.KillIfPlaying();
        _cloudSequence = DOTween.Sequence();
        for (int i = cloud.childCount - 1; i >= 0; i--)
        {
            Transform part = cloud.GetChild(i);
            SpriteRenderer partSprite = part.GetComponent<SpriteRenderer>();
            partSprite.color = new Color(partSprite.color.r, partSprite.color.g, partSprite.color.b, 1f);
            part.localScale = Vector3.zero;
            _cloudSequence.Append(part.DOScale(_cloudScales[i], 0.2f).SetEase(Ease.OutBack));
        }
    }
}
