/// <summary>The corn (cake base) of a layer: the white or the black pile.</summary>
public enum FairSorterCorn
{
    CORN_WHITE,
    CORN_BLACK
}

/// <summary>The fruit put on a layer; the part after "INGREDIENT_" names its object.</summary>
public enum FairSorterIngredient
{
    INGREDIENT_RASPBERRY,
    INGREDIENT_STRAWBERRY,
    INGREDIENT_BLUEBERRY,
    INGREDIENT_PINEAPPLE
}

/// <summary>The cream colour of a layer.</summary>
public enum FairSorterCream
{
    CREAM_GREEN,
    CREAM_PURPLE,
    CREAM_WHITE,
    CREAM_BLACK
}

/// <summary>The print drawn on top of the cake.</summary>
public enum FairSorterPrint
{
    Print_1,
    Print_2,
    Print_3,
    Print_4,
    Print_5
}

/// <summary>The steps of the fair kitchen.</summary>
public enum FairCookingState
{
    STATE_TAKING_CORN,
    STATE_CHOOSING_CREAM_COLOR,
    STATE_DRAWING_CREAM,
    STATE_TAKING_INGREDIENTS,
    STATE_DRAWING_ROSES,
    STATE_CHOOSING_PRINT,
    STATE_DRAWING_PRINT,
    STATE_ALL_DONE
}
