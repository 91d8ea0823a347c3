/// <summary>A barbecue customer's life.</summary>
public enum ForestSorterCustomerState
{
    NONE,
    STATE_CUSTOMER_IS_READY_TO_START,
    STATE_MOVING_TO_FINAL_POINT,
    STATE_CREATE_ORDER,
    STATE_WAITING_ORDER,
    STATE_CUSTOMER_RECEIVE_ORDER,
    STATE_RESET_CUSTOMER
}

/// <summary>The barbecue grill's steps: take a skewer, put the ordered pieces on, roast it, choose and spread the sauce, give it.</summary>
public enum ForestSorterGrillState
{
    NONE,
    STATE_GET_SKEWER,
    STATE_INGREDIENTS_SELECTION,
    STATE_SKEWER_TO_GRILL,
    STATE_CHOOSE_SAUCE,
    STATE_SPREAD_SAUCE,
    STATE_GIVE_SKEWER
}
