/*
 * Keeps the player's coin balance in a static field that is loaded from PlayerPrefs on first use.
 * Every change goes through SetCoins, which saves the value and raises OnCoinsCountChangedEvent.
 * _defaultCoins is never assigned, so a player with no saved value starts at 0.
 */
using UnityEngine;

public static class CoinsController
{
    public delegate void OnCoinsCountChanged(int countLeft);

    public static event OnCoinsCountChanged OnCoinsCountChangedEvent;

    public static readonly string SKU_COINS_50 = "coins_50";
    public static readonly string SKU_COINS_100 = "coins_100";
    public static readonly string SKU_COINS_500 = "coins_500";
    public static readonly string SKU_COINS_1000 = "coins_1000";

    public static readonly string PREFERENCES_COINS = "coins_count";

    private static int _coins;
    private static int _defaultCoins;

    static CoinsController()
    {
        // Runs once, on the first access to any member of the class.
        _coins = PlayerPrefs.GetInt(PREFERENCES_COINS, _defaultCoins);
    }

    public static int GetCoins()
    {
        return _coins;
    }

    /// <summary>
    /// Stores the value as given, saves it at once, and then notifies subscribers with the new
    /// total.
    /// </summary>
    public static void SetCoins(int coins)
    {
        _coins = coins;
        PlayerPrefs.SetInt(PREFERENCES_COINS, _coins);
        if (OnCoinsCountChangedEvent != null)
            OnCoinsCountChangedEvent(_coins);
    }

    public static void ReceiveCoins(int coinsReceived)
    {
        SetCoins(_coins + coinsReceived);
    }

    /// <summary>
    /// Does the same as ReceiveCoins; both add to the balance through SetCoins.
    /// </summary>
    public static void BuyCoins(int coinsPurchased)
    {
        SetCoins(_coins + coinsPurchased);
    }
}
