using System;
using UnityEngine;

/// <summary>One piece of food on a tray or in a hand: what it is and the object that shows it.</summary>
public class Food<EnumFood> where EnumFood : struct, IConvertible
{
    /// <summary>
    /// Both values are set only here; the private setters keep them fixed for the life of the Food.
    /// </summary>
    public Food(EnumFood ownEnum, Transform ownTransform)
    {
        this.ownEnum = ownEnum;
        this.ownTransform = ownTransform;
    }

    public EnumFood ownEnum { get; private set; }
    public Transform ownTransform { get; private set; }
}
