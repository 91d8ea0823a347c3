/*
 * Animates one background diner. Awake caches the animator and the hand sprite at
 * Telo/Ruka_2/dishes_11 and wraps five clip names in a RandomList. PlayRandomAnimation plays a
 * clip drawn from that list and schedules itself again after that clip's length, so once started
 * it keeps going. The tray methods hide the assigned food or drink and copy its sprite into the
 * hand, then show the tray item again. CheckScaleBeforePutOnMug turns the character to face the
 * way its seat point's name says.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;

public class SorterBgCustomer: MonoBehaviour
{
    [SerializeField]
    private Transform _characterTransform;
    
    [SerializeField]
    private Transform _foodToEat;
    
    [SerializeField]
    private Transform _juiceToDrink;

    private Animator _animator;

    private List<string> _animationsNames;

    private RandomList<string> _randomAnimations;

    private SpriteRenderer _stuffInHand;
    
    public Transform FoodToEat
    {
        get
        {
            return _foodToEat;
        }
        
        set
        {
            _foodToEat = value;
        }
    }
    
    public Transform JuiceToDrink
    {
        get
        {
            return _juiceToDrink;
        }
        
        set
        {
            _juiceToDrink = value;
        }
    }

    public Transform CharacterTransform
    {
        get
        {
            return _characterTransform;
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _stuffInHand = transform.Find("Telo/Ruka_2/dishes_11").GetComponent<SpriteRenderer>();
        _animationsNames = new List<string>()
        {
            "idle_sit_talk",
            "forest_drinkin_put_back",
            "sit_on_chair_joy",
            "forest_eat_put_back",
            "rjet3"
        };
        _randomAnimations = new RandomList<string>(_animationsNames);
    }

    private void FlipCharacter()
    {
        var scale = _characterTransform.transform.localScale;
        scale.x *= -1;
        _characterTransform.transform.localScale = scale; 
    }

    /// <summary>
    /// A name containing "left" needs a positive x scale and one containing "right" a negative one;
    /// the character is flipped only when the sign is wrong, and a name with neither is left alone.
    /// </summary>
    public void CheckScaleBeforePutOnMug(string pointName)
    {
        if (pointName.Contains("left"))
        {
            if (_characterTransform.transform.localScale.x < 0)
            {
                FlipCharacter();
            }
        }

        if (pointName.Contains("right"))
        {
            if (_characterTransform.transform.localScale.x > 0)
            {
                FlipCharacter();
            }
        }
    }
    
    /// <summary>
    /// Hiding the tray item and giving its sprite to the hand makes it look picked up;
    /// PutFoodBackToTray only shows the tray item again and leaves the hand sprite as it is.
    /// </summary>
    public void TakeFoodFromTray()
    {
        _foodToEat.gameObject.SetActive(false);
        _stuffInHand.sprite = _foodToEat.GetComponent<SpriteRenderer>().sprite;
    }

    public void PutFoodBackToTray()
    {
        _foodToEat.gameObject.SetActive(true);
    }

    public void TakeDrinkFromTray()
    {
        _juiceToDrink.gameObject.SetActive(false);
        _stuffInHand.sprite = _juiceToDrink.GetComponent<SpriteRenderer>().sprite;
    }

    public void PutDrinkBackToTray()
    {
        _juiceToDrink.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// The clip length is read right after Play, and DOVirtual.DelayedCall uses it to start the
    /// next random clip, so clips follow one after another.
    /// </summary>
    public void PlayRandomAnimation()
    {
        var animationName = _randomAnimations.Get();
        _animator.Play(animationName);
        float animationLength = _animator.GetCurrentClipLength(animationName);
        DOVirtual.DelayedCall(animationLength, () =>
        {
            PlayRandomAnimation();
        });
    }
}
