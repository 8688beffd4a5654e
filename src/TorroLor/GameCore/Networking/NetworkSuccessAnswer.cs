namespace TorroLor.GameCore.Networking
{
    /// <summary>
    /// The outcome of a yes/no request. A class, not an enum, so a converter can start from null.
    /// </summary>
    public sealed class NetworkSuccessAnswer
    {
        public static readonly NetworkSuccessAnswer Success = new NetworkSuccessAnswer(true);
        public static readonly NetworkSuccessAnswer NotSuccess = new NetworkSuccessAnswer(false);

        private NetworkSuccessAnswer(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; private set; }
    }
}
