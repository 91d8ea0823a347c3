/// <summary>What a circus customer orders; the part after "FOOD_" names the buns and packages.</summary>
public enum CircusSorterFoodType
{
    FOOD_HOTDOG,
    FOOD_BURGER
}

/// <summary>The bun colour of an order; the part after "COLOR_" names the buns.</summary>
public enum CircusSorterBunsColor
{
    COLOR_BLACK,
    COLOR_WHITE
}

/// <summary>The fillings of a hot dog or burger; (CircusSorterIngridient)(-1) stands for none.</summary>
public enum CircusSorterIngridient
{
    INGRIDIENT_SAUSAGE,
    INGRIDIENT_CABBAGE,
    INGRIDIENT_TOMATOES,
    INGRIDIENT_CHEESE,
    INGRIDIENT_ONION,
    INGRIDIENT_MUSHROOMS,
    INGRIDIENT_MEAT
}

/// <summary>The sauces; their names are written with a Cyrillic "С" in SAUСE, as the scripts spell them.</summary>
public enum CircusSorterSauce
{
    SAU\u0421E_KETCHUP,
    SAU\u0421E_MAYONNAISE,
    SAU\u0421E_MUSTARD
}

/// <summary>The circus kitchen's steps.</summary>
public enum CircusSorterCookingState
{
    STATE_TAKE_BUN_BOTTOM,
    STATE_TAKE_INGRIDIENTS,
    STATE_TAKE_BUN_TOP,
    STATE_ALL_DONE
}
