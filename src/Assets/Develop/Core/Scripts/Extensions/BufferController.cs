using System.Collections.Generic;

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
/// Keeps data between two scenes. A value is read once: reading it takes it out, so a round started afresh
/// never resumes an old order.
/// </summary>
public static class BufferController
{
    private static readonly Dictionary<BufferKey, object> _data = new Dictionary<BufferKey, object>();

    public static void AddTemporaryData(BufferKey key, object value)
    {
        _data[key] = value;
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
