// Stand-in for the billing service: every purchase is refused, so paid content stays locked.
// Only a test's own call to MarkPaidForTest may mark a product paid; no start, setting or date does.
using System.Collections.Generic;
using UnityEngine;

public class BillingManager
{
    public enum Products { SKU_ADMOB }

    static BillingManager _instance;
    public static BillingManager Instance => _instance ??= new BillingManager();

    readonly HashSet<Products> _paid = new HashSet<Products>();

    public void Purchase(Products product)
    {
        Engine.Print($"billing: purchase of {product} refused");
    }

    public bool IsPurchased(Products product) => _paid.Contains(product);

    /// <summary>For tests only: marks a product paid, as a completed store purchase would.</summary>
    public void MarkPaidForTest(Products product) => _paid.Add(product);
}
