/// <summary>The age rating the player chose in the main menu; AgeController keeps it in PlayerPrefs as an int.</summary>
public enum Age
{
    AGE_NO_RATING,
    AGE_ONE_TWO,
    AGE_TWO_PLUS,
    AGE_FIVE_PLUS
}
