/// <summary>The three mini-games of every location; DataController saves them as ints.</summary>
public enum GameType
{
    GAME_FEEDER,
    GAME_FINDER,
    GAME_SORTER
}
