/// <summary>The five locations of the ferris wheel; their names prefix the progress keys in PlayerPrefs.</summary>
public enum LocationType
{
    LOCATION_CAFE,
    LOCATION_FOREST,
    LOCATION_FAIR,
    LOCATION_BEACH,
    LOCATION_CIRCUS
}
