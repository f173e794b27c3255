namespace Evsarix
{
    /// <summary>
    /// Status codes of the Tapjoy device calls. Any other value, such as loading, means the answer
    /// is not in yet.
    /// </summary>
    public static class BannerAdStatus
    {
        public static int LOADING = 1;
        public static int OK = 2;
        public static int FAILED = 3;
    }

    public static class PointsStatus
    {
        public static int LOADING = 1;
        public static int READY = 2;
        public static int ERROR = 3;
    }

    public static class TakeoverStatus
    {
        public static int LOADING = 1;
        public static int OK = 2;
        public static int FAILED = 3;
        public static int FINISHED = 4;
    }
}
