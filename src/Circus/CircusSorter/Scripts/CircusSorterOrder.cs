/*
 * Holds one food order: the food type, bun colour, ingredient list and sauce, all set once through
 * the constructor and read by the sorter controller.
 */
using System.Collections.Generic;
using UnityEngine;
using OBTAVEL_Prototype;

public class CircusSorterOrder
{
    /// <summary>
    /// Copies the given ingredients into a new list, so later changes to the caller's list do not
    /// alter the order.
    /// </summary>
    public CircusSorterOrder(CircusSorterFoodType foodType, CircusSorterBunsColor bunsColor, List<CircusSorterIngridient> ingridients, CircusSorterSauce sauce)
    {
        this.ingridients = new List<CircusSorterIngridient>();
        this.ingridients.AddRange(ingridients);
        this.foodType = foodType;
        this.sauce = sauce;
        this.bunsColor = bunsColor;
    }

    public CircusSorterBunsColor bunsColor
    {
        get;
        private set;
    }

    public List<CircusSorterIngridient> ingridients
    {
        get;
        private set;
    }

    public CircusSorterFoodType foodType
    {
        get;
        private set;
    }

    public CircusSorterSauce sauce
    {
        get;
        private set;
    }
}
