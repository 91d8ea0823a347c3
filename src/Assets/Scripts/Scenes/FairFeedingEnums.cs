/// <summary>The fair feeding scene: idle, choosing the order from the shelves, or carrying the tray to the client.</summary>
public enum FairFeedingState
{
    NONE,
    STATE_CHOISE_ORDER,
    STATE_MOVE_TRAY_TO_CLIENT
}

/// <summary>The candies a client can wish for; the part after "CANDIES_" names the shelf cup and the cloud icon.</summary>
public enum FairFeedingCandies
{
    CANDIES_CHOCOLATE,
    CANDIES_STRAWBERRY,
    CANDIES_MINT
}

/// <summary>The lollipops a client can wish for; the part after "LOLLIPOP_" names the shelf lollipop and the cloud icon.</summary>
public enum FairFeedingLollipop
{
    LOLLIPOP_RED,
    LOLLIPOP_GREEN,
    LOLLIPOP_YELLOW
}
