/*
 * Banner ad settings pairing a size with an orientation; the orientation is bottom whenever a
 * constructor leaves it unset.
 */
namespace Evsarix
{
    public class BannerAdOptions
    {
        public BannerAdsSize size;
        public BannerAdsOrientation orientation = BannerAdsOrientation.EVSARIX_BANNER_ADS_ORIENTATION_BOTTOM;

        public BannerAdOptions(BannerAdsOrientation orientation, BannerAdsSize size)
        {
            this.orientation = orientation;
            this.size = size;
        }

        /// <summary>
        /// Leaves size at its type's default value.
        /// </summary>
        public BannerAdOptions(BannerAdsOrientation orientation)
        {
            this.orientation = orientation;
        }

        public BannerAdOptions()
        {
        }
    }
}
