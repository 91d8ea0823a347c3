/// <summary>The popcorn colours of the circus bar.</summary>
public enum CircusFeedingPopCorn
{
    POPCORN_BLUE,
    POPCORN_GREEN,
    POPCORN_PINK
}

/// <summary>The sugar colours of the cotton candy; (CircusFeedingSugar)(-1) stands for none.</summary>
public enum CircusFeedingSugar
{
    SUGAR_BLUE,
    SUGAR_PINK,
    SUGAR_YELLOW
}
