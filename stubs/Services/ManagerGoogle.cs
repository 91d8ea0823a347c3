// Stand-in for the Google ads service: ads stay on, since nothing here can buy them off.
public class ManagerGoogle
{
    static ManagerGoogle _instance;
    public static ManagerGoogle Instance => _instance ??= new ManagerGoogle();

    /// <summary>Ads are on unless the ad-free product was bought through BillingManager.</summary>
    public bool IsAdmobEnabled() => !BillingManager.Instance.IsPurchased(BillingManager.Products.SKU_ADMOB);
}
