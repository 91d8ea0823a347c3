namespace VelbeLia.Settings
{
    /// <summary>CafeFind's steps: choosing the client, then giving it the things.</summary>
    public enum AnimalCafeFindState
    {
        /// <summary>
        /// NONE comes first, so it is the zero value a field of this type holds before any step is
        /// set.
        /// </summary>
        NONE,
        STATE_CHOICE_CLIENT,
        STATE_MOVE_THING_TO_CLIENT
    }

    /// <summary>CafeFeeding's steps: choosing the client, the product from a menu, then putting it on the salver.</summary>
    public enum AnimalCafeFeedingState
    {
        NONE,
        STATE_CHOICE_CLIENT,
        STATE_CHOICE_PRODUCT,
        STATE_MOVE_TO_SALVER
    }

    /// <summary>CafeCooking's steps: moving the dough or an ingredient, rolling the dough.</summary>
    public enum CafeCookingState
    {
        NONE,
        MOVE_INGREDIENT_STATE,
        ROLL_DOUGH_STATE
    }

    /// <summary>What a CafeFeeding client is doing.</summary>
    public enum AnimalActivityState
    {
        NONE
    }
}
