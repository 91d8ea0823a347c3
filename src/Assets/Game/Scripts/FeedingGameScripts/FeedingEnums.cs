/// <summary>A feeding customer's life: waiting to start (also read as STATE_WAITING), walking to a chair, waiting for the order, leaving.</summary>
public enum CustomerState
{
    NONE,
    STATE_CUSTOMER_IS_READY_TO_START,
    /// <summary>
    /// STATE_WAITING has the same value as STATE_CUSTOMER_IS_READY_TO_START, so a switch cannot
    /// give them separate cases and either name compares equal to the other.
    /// </summary>
    STATE_WAITING = STATE_CUSTOMER_IS_READY_TO_START,
    STATE_MOVING_TO_FINAL_POINT,
    STATE_WAITING_ORDER,
    STATE_CUSTOMER_DONT_RECEIVE_ORDER,
    STATE_RESET_CUSTOMER
}

/// <summary>The feeding scene's state: it runs from the start.</summary>
public enum FeedingState
{
    FEEDING_SCENE_RUNNING
}

/// <summary>The beach bar's drinks and fruit; each name is the name of the object tapped to take it and of its order icon.</summary>
public enum BeachFood
{
    FOOD_DRINK_GREEN,
    FOOD_DRINK_ORANGE,
    FOOD_DRINK_RED,
    FOOD_DRINK_YELLOW,
    FOOD_FRUIT_BROWN,
    FOOD_FRUIT_DARKBLUE,
    FOOD_FRUIT_GREEN,
    FOOD_FRUIT_ORANGE,
    FOOD_FRUIT_PINK,
    FOOD_FRUIT_STRANGE
}
