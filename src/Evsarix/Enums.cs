namespace Evsarix
{
    public enum MediationType
    {
        MEDIATION_ADS,
        MEDIATION_TAKEOVER
    }

    /// <summary>
    /// Success has two names, one value.
    /// </summary>
    public enum PurchaseStatus
    {
        PURCHASE_SUCCEEDED,
        PURCHASE_FAILED,
        EVSARIX_PURCHASE_SUCCESSFUL = PURCHASE_SUCCEEDED
    }

    /// <summary>
    /// Sent to the device as an int alignment.
    /// </summary>
    public enum BannerAdsOrientation
    {
        EVSARIX_BANNER_ADS_ORIENTATION_TOP,
        EVSARIX_BANNER_ADS_ORIENTATION_BOTTOM
    }

    /// <summary>
    /// No size is read yet; BannerAdOptions keeps its default.
    /// </summary>
    public enum BannerAdsSize
    {
    }
}
