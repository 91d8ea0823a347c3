using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>What one scene hands on to the next (an order, a customer, a count).</summary>
public enum BufferKey
{
    KEY_FAIR_SORTER_CUSTOMER,
    KEY_FAIR_SORTER_CUSTOMER_ORDER,
    KEY_CUSTOMERS_SERVED,
    KEY_CIRCUS_SORTER_ORDER,
    KEY_CIRCUS_SORTER_CUSTOMER
}

/// <summary>
/// Keeps data between two scenes. A value is read once: reading it takes it out. The next scene reads what it is
/// handed in its Awake; what it leaves unread is forgotten when its load ends, so a round started afresh never
/// resumes an old order.
/// </summary>
public static class BufferController
{
    private static readonly Dictionary<BufferKey, object> _data = new Dictionary<BufferKey, object>();

    public static void AddTemporaryData(BufferKey key, object value)
    {
        SceneManager.sceneLoaded -= ForgetUnread;
        SceneManager.sceneLoaded += ForgetUnread;
        _data[key] = value;
    }

    private static void ForgetUnread(Scene scene, LoadSceneMode mode)
    {
        _data.Clear();
    }

    public static object GetTemporaryDataByKey(BufferKey key)
    {
        object value;
        if (!_data.TryGetValue(key, out value))
            return null;
        _data.Remove(key);
        return value;
    }
}
